/*
 * Sends requests whose body is the parameter's JSON placed in a URL-encoded form field named data,
 * and reads replies wrapped in a WebResponse envelope. SendAsync builds the full URL from the
 * inherited base url and the method's subUrl, registers an ApiMonitorContext and attaches the
 * handlers. MakeReply then adds headers, sends, polls each frame for progress, unwraps the
 * envelope, deserializes its Data into TResult and reports failures. Success or failure comes from
 * the envelope status, not from the HTTP status code.
 */
using PelraTro.ApiMonitor;
using PelraTro.SelteVelCore.API.Common;
using Settings;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using UniRx.Async;
using Wow.Common.WebRequests;

namespace FileExtension.SelteVelCore.ApiNew
{
    public class SenderImplV1 : SenderBase
    {
        private async Task<NetworkReply<TResult>> MakeReply<TResult>(UnityWebRequest unityWebRequest,
            ApiMonitorContext apiMonitorContext,
            Action<float> onProgress = null)
        {
            // Headers must be set before SendWebRequest, because UnityWebRequest rejects header
            // changes once the request has started.
            AddHeadersIfNeed(unityWebRequest);

            unityWebRequest.SendWebRequest();
            while (!unityWebRequest.isDone)
            {
                // Monitor progress is split into bands: upload maps to 0–0.4 and download to
                // 0.4–0.8. It then becomes 0.9 after completion and 1 at the end. For example,
                // uploadProgress 0.5 gives 0.2, and downloadProgress 0.5 after upload gives 0.4 +
                // 0.2 = 0.6.
                if (unityWebRequest.uploadProgress < 0.99f)
                {
                    var uploadProgress = 0.4f * unityWebRequest.uploadProgress;
                    apiMonitorContext.UpdateProgress(uploadProgress);
                }
                else
                {
                    var downloadProgress = 0.4f + 0.4f * unityWebRequest.downloadProgress;
                    apiMonitorContext.UpdateProgress(downloadProgress);
                }

                // The caller's callback receives the raw download fraction from 0 to 1, not the
                // banded monitor value.
                onProgress?.Invoke(unityWebRequest.downloadProgress);

                // Awaiting the next frame keeps the polling on Unity's update loop instead of
                // blocking the thread.
                await Awaiters.NextFrame;
            }

            apiMonitorContext.UpdateProgress(0.9f);

            WebResponse response = await GetResponseAsync(unityWebRequest);

            string responseString = response.Data;

            // TResult is deserialized from the envelope's Data before the status is checked, so
            // this also runs for failed replies.
            TResult result = await Deserializer.DeserializeThreadAsync<TResult>(responseString);

            apiMonitorContext.SetReplyData(response.Data);
            apiMonitorContext.SetErrorMessage(unityWebRequest.error);
            apiMonitorContext.UpdateProgress(1);
            apiMonitorContext.SetIsDone();


            // An envelope status of error maps to IsHttpError and warning maps to IsNetworkError.
            // The fallback envelope from GetResponseAsync is a warning, so an unreadable body
            // counts as a network error.
            NetworkReply<TResult> reply = new NetworkReply<TResult>
            {
                data = result,
                webResponseStatus = response.status,
                IsHttpError = response.status == WebResponseStatus.error,
                IsNetworkError = response.status == WebResponseStatus.warning,
                url = unityWebRequest.url,
            };

            if (response.status != WebResponseStatus.success)
            {
                // Replaces the web error recorded above with the raw body text for the monitor.
                apiMonitorContext.SetErrorMessage(unityWebRequest.downloadHandler.text);
                Debug.LogError("Error " +
                    $"method:{unityWebRequest.method}  " +
                    $"url:{unityWebRequest.url} {string.Format(", status: {0} ", response.status)}, " +
                    $"Server error: {response.serverError}, " +
                    $"Web error: {unityWebRequest.error}, " +
                    $"DownloadHandler Text: {unityWebRequest.downloadHandler.text}");

                reply.WebError = unityWebRequest.error;
                // The body is pretty-printed for ServerErrorJson, whereas SenderImplV2 stores it
                // raw.
                reply.ServerErrorJson = PrettyJson.FormatJson(unityWebRequest.downloadHandler.text);

                SendErrorToErrorHandler(reply);
            }
            else
            {
                Debug.Log(
                    $"Ok method:{unityWebRequest.method}  " +
                    $"url:{unityWebRequest.url} {string.Format(", status: {0} ", response.status)}, " +
                    $"Server error: {response.serverError}, " +
                    $"Web error: {unityWebRequest.error}, " +
                    $"Data: {response.Data}");
            }

            // Every read of downloadHandler happens above, and the request must not be touched
            // after this.
            unityWebRequest.Dispose();

            return reply;
        }

        /// <summary>
        /// Parses the whole body as a WebResponse. If there is no download handler or parsing
        /// yields null, it returns a warning envelope with "Response is null" and empty data
        /// instead, so callers never get null.
        /// </summary>
        private async Task<WebResponse> GetResponseAsync(UnityWebRequest request)
        {
            WebResponse response = null;

            if (request.downloadHandler != null)
            {
                response = await Deserializer.DeserializeThreadAsync<WebResponse>(
                    request.downloadHandler.text);
            }

            if (response == null)
            {
                response = new WebResponse
                {
                    status = WebResponseStatus.warning,
                    message = "Response is null",
                    serverError = "Response is null",
                    data = "",
                };
            }

            return response;
        }

        private static Dictionary<string, string> GetHeaders()
        {
            var result = new Dictionary<string, string>();

            // Matches the URL-encoded form body that SendAsync builds with WWWForm.
            result.Add("Content-Type", "application/x-www-form-urlencoded");
            result.Add("Accept", "application/json");

            return result;
        }

        private void AddHeadersIfNeed(UnityWebRequest unityWebRequest)
        {
            var headers = GetHeaders();

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    unityWebRequest.SetRequestHeader(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// Handles methods without URL parameters. When TParam is a value type its default is never
        /// null, so a body is always serialized. Because CreateRequest is not used, these requests
        /// get neither CertHandler nor a timeout.
        /// </summary>
        public async Task<NetworkReply<TResult>> SendAsync<TParam, TResult>(ApiMethod<TParam, TResult> apiMethod,
                                                                             TParam param = default,
                                                                             Action<float> onProgress = null)
        {
            var fullUrl = url + apiMethod.subUrl;
            UnityWebRequest unityWebRequest = new UnityWebRequest(fullUrl, apiMethod.Method);
            ApiMonitorContext apiMonitorContext = new ApiMonitorContext(apiMethod.Method, apiMethod.subUrl);
            apiMonitorContext.SetCompleteUrl(fullUrl);
            ApiMonitorConnector.UpdateApiQueryContext(apiMonitorContext);
            apiMonitorContext.UpdateProgress(0f);
            if (param != null)
            {
                string jsonResult = await Deserializer.SerializeThreadAsync(param);
                apiMonitorContext.SetSendJsonFields(jsonResult);
                // WWWForm.data is URL-encoded, so the server receives data= followed by the
                // escaped JSON.
                WWWForm form = new WWWForm();
                form.AddField("data", jsonResult);
                unityWebRequest.uploadHandler = new UploadHandlerRaw(form.data);
            }

            // MakeReply and GetResponseAsync read downloadHandler.text, which needs this buffer.
            unityWebRequest.downloadHandler = new DownloadHandlerBuffer();

            return await MakeReply<TResult>(unityWebRequest, apiMonitorContext, onProgress);
        }

        /// <summary>
        /// With a urlParam, subUrl becomes its pattern and CreateFinalString yields the path. With
        /// none, subUrl is used as it is.
        /// </summary>
        public async Task<NetworkReply<TResult>> SendAsync<TParam, TResult, TUrlParam>(ApiMethod<TParam, TResult, TUrlParam> apiMethod,
                                                                                  TUrlParam urlParam = null,
                                                                                  TParam param = default,
                                                                                  Action<float> onProgress = null)
            where TUrlParam : UrlParam
        {
            string fullUrl = "";

            if (urlParam != null)
            {
                urlParam.SetUrlPattern(apiMethod.subUrl);
                fullUrl = url + urlParam.CreateFinalString();
            }
            else
            {
                fullUrl = url + apiMethod.subUrl;
            }

            ApiMonitorContext apiMonitorContext = new ApiMonitorContext(apiMethod.Method, apiMethod.subUrl);
            apiMonitorContext.SetCompleteUrl(fullUrl);
            ApiMonitorConnector.UpdateApiQueryContext(apiMonitorContext);
            apiMonitorContext.UpdateProgress(0f);

            var unityWebRequest = new UnityWebRequest(fullUrl, apiMethod.Method);
            if (param != null)
            {
                string jsonResult = await Deserializer.SerializeThreadAsync(param);
                apiMonitorContext.SetSendJsonFields(jsonResult);
                WWWForm form = new WWWForm();
                form.AddField("data", jsonResult);
                unityWebRequest.uploadHandler = new UploadHandlerRaw(form.data);
                // The JSON also goes into a data request header, which the other overload does not
                // set.
                unityWebRequest.SetRequestHeader("data", jsonResult);
            }
            unityWebRequest.downloadHandler = new DownloadHandlerBuffer();

            return await MakeReply<TResult>(unityWebRequest, apiMonitorContext, onProgress);
        }
    }

}
