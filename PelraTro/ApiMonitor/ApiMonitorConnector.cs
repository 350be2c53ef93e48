/*
 * Forwards context updates to the static monitor field, skipping the call while it is null.
 */
namespace PelraTro.ApiMonitor
{
    public class ApiMonitorConnector
    {
        public static IApiMonitor apiMonitor;
        
        public static void UpdateApiQueryContext(ApiMonitorContext context)
        {
            apiMonitor?.UpdateApiQueryContext(context);
        }  
    }
}
