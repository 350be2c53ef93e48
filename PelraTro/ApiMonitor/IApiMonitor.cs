/*
 * Receives request context updates relayed through the connector's static field.
 */
namespace PelraTro.ApiMonitor
{
    public interface IApiMonitor
    {
        void UpdateApiQueryContext(ApiMonitorContext context);
    }
}
