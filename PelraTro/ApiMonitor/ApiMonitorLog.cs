/*
 * Logs each API query once, when it finishes, with its method, URL, error and download size.
 */
namespace PelraTro.ApiMonitor
{
    public class ApiMonitorLog : IApiMonitor
    {
        public void UpdateApiQueryContext(ApiMonitorContext context)
        {
            // The flag is captured per context, so change notifications that arrive after
            // completion are ignored.
            var logged = false;
            context.OnChangeValues += changed =>
            {
                if (!changed.IsDone || logged)
                {
                    return;
                }

                logged = true;
                UnityEngine.Debug.Log($"{changed.Method} {changed.UrlComplete} error: {changed.ErrorMessage ?? "none"}, downloaded {changed.DownloadSize} bytes");
            };
        }
    }
}
