// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient Client = new HttpClient();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET);
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(async () =>
            {
                await Send();
                isDone = true;
                operation.Complete();
            });
            return operation;
        }

        private async Task Send()
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                using (var response = await Client.SendAsync(request))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (responseCode >= 400)
                    {
                        isHttpError = true;
                        error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                isNetworkError = true;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
        }
    }
}
