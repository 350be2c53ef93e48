/*
 * Fetches a URL's body as text with a GET request and reports either that text or the error
 * message.
 */
using UniRx.Async;
using UnityEngine.Networking;

namespace CheckUpdate
{
    public static class DownloadTools
    {
        public class Config
        {
            public string url;
        }

        public class Result
        {
            public string errorString;
            public string downloadedString;
        }

        public static async UniTask<Result> DownloadFile(Config config)
        {
            using (var request = UnityWebRequest.Get(config.url))
            {
                await request.SendWebRequest();
                // Network and HTTP errors set only errorString, and success sets only
                // downloadedString, so exactly one of the two is filled.
                return request.isNetworkError || request.isHttpError
                    ? new Result { errorString = request.error }
                    : new Result { downloadedString = request.downloadHandler.text };
            }
        }
    }
}
