/*
 * Sends requests that carry protobuf messages as JSON and parses replies into protobuf types. Each
 * SendAsync overload builds the full URL and registers an ApiMonitorContext. It then creates the
 * request through ApiMethod.CreateRequest with the sender's timeout and passes it to
 * ConfigUnityWebRequest for the bearer header and body. MakeReply polls every 100 ms, classifies
 * the outcome as HTTP error, network error or success, deserializes the reply and hands failures
 * to SendErrorToErrorHandler. Unlike SenderImplV1, success comes from the HTTP result rather than
 * from a reply envelope.
 */
using PelraTro.ApiMonitor;
using PelraTro.SelteVelCore.API.Common;
using Google.Protobuf;
using Settings;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UniRx.Async;
using Enumerable = System.Linq.Enumerable;

namespace FileExtension.SelteVelCore.ApiNew
{
    public class SenderImplV2 : SenderBase
    {
        /// <summary>
        /// Copied into every request; at its default of 0, UnityWebRequest applies no timeout.
        /// </summary>
        private int timeout;

        private async UniTask<NetworkReply<TResult>> MakeReply<TResult>(UnityWebRequest unityWebRequest,
                                                                        ApiMonitorContext apiMonitorContext,
                                                                        System.Action<float> onProgressNoMainThread)
            where TResult : IMessage, new()
        {
            unityWebRequest.SendWebRequest();

            while (!unityWebRequest.isDone)
            {
                // During transfer the monitor sees only 0–0.5, taken from download progress; for
                // example, 0.6 downloaded shows 0.3. It jumps to 0.8 on completion and to 1 at the
                // end.
                apiMonitorContext.UpdateProgress(unityWebRequest.downloadProgress * 0.5f);
                apiMonitorContext.UpdateDownloadSize(unityWebRequest.downloadedBytes);
                // Receives the raw download fraction on each poll.
                onProgressNoMainThread?.Invoke(unityWebRequest.downloadProgress);

                await UniTask.Delay(100);
            }

            apiMonitorContext.SetReplyData(unityWebRequest.downloadHandler.text);
            apiMonitorContext.SetErrorMessage(unityWebRequest.error);
            apiMonitorContext.UpdateProgress(0.8f);
            apiMonitorContext.UpdateDownloadSize(unityWebRequest.downloadedBytes);
            apiMonitorContext.SetIsDone();

            NetworkReply<TResult> reply = new NetworkReply<TResult>
            {
                IsHttpError = unityWebRequest.isHttpError,
                IsNetworkError = unityWebRequest.isNetworkError,
                url = unityWebRequest.url,
            };

            bool isError = false;

            // HTTP errors are checked before network errors. A body that does not parse as
            // ServerError is only logged, and ErrorFromServer stays unset.
            if (unityWebRequest.isHttpError)
            {
                isError = true;

                reply.IsHttpError = true;
                try
                {
                    ServerError serverError = await Deserializer.DeserializeThreadAsync<ServerError>(unityWebRequest.downloadHandler.text);
                    reply.ErrorFromServer = serverError;
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            else if (unityWebRequest.isNetworkError)
            {
                isError = true;

                reply.IsNetworkError = true;
                reply.WebError = unityWebRequest.error;
                // With no usable body, a ServerError is built from the web error text and the
                // local date.
                reply.ErrorFromServer = new ServerError
                {
                    error = unityWebRequest.error,
                    timestamp = System.DateTime.Now.ToLongDateString(),
                };
            }
            else
            {
                try
                {
                    // For NoResponse the body is not parsed and data is left unset, so empty
                    // replies still count as success.
                    if (typeof(TResult) != typeof(Api_v2.NoResponse))
                    {
                        var result = await Deserializer.DeserializeGoogleProtoThreadAsync<TResult>(unityWebRequest.downloadHandler.text);
                        if (result == null)
                        {
                            // A null parse result is turned into an exception, so the catch below
                            // treats it like a malformed body.
                            throw new System.FormatException("Can't parse reply as " + typeof(TResult).Name);
                        }
                        reply.data = result;
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                    isError = true;
                    // A parse failure after a successful transfer is reported as a network error
                    // and also reaches the error handler.
                    reply.IsNetworkError = true;
                }
            }

            if (isError)
            {
                apiMonitorContext.SetReplyData(unityWebRequest.downloadHandler.text);
                Debug.LogError("Error method:" + unityWebRequest.method +
                               "  " +
                               "url:" + unityWebRequest.url + " , Web error: " + unityWebRequest.error);

                // The raw body is kept here without pretty-printing.
                reply.ServerErrorJson = unityWebRequest.downloadHandler.text;
                reply.WebError = unityWebRequest.error;
                SendErrorToErrorHandler(reply);
            }

            // Reached on success and failure alike, so the monitor ends at 1 and marked done.
            apiMonitorContext.UpdateProgress(1);
            apiMonitorContext.UpdateDownloadSize(unityWebRequest.downloadedBytes);
            apiMonitorContext.SetIsDone();

            unityWebRequest.Dispose();

            return reply;
        }

        public async UniTask<NetworkReply<TResult>> SendAsync<TParam, TResult>(SenderParam<TParam, TResult> senderParam)
            where TResult : IMessage, new()
        {
            var fullUrl = url + senderParam.apiMethod.subUrl;
            ApiMonitorContext apiMonitorContext = new ApiMonitorContext(senderParam.apiMethod.Method, senderParam.apiMethod.subUrl);
            apiMonitorContext.SetCompleteUrl(fullUrl);
            ApiMonitorConnector.UpdateApiQueryContext(apiMonitorContext);
            apiMonitorContext.UpdateProgress(0f);

            UnityWebRequest webRequest = senderParam.apiMethod.CreateRequest(fullUrl);
            webRequest.timeout = timeout;

            // param must implement IMessage or be null, otherwise this cast throws
            // InvalidCastException before anything is sent.
            await ConfigUnityWebRequest(webRequest, apiMonitorContext, (IMessage)senderParam.param, senderParam.multipartFormSections);

            return await MakeReply<TResult>(webRequest, apiMonitorContext, senderParam.onProgressNoMainThread);
        }

        public async UniTask<NetworkReply<TResult>> SendAsync<TParam, TResult, TUrlParam>(SenderParam<TParam, TResult, TUrlParam> senderParam)
            where TUrlParam : UrlParam
            where TResult : IMessage, new()
        {
            string fullUrl = "";

            // With a urlParam, subUrl becomes its pattern and CreateFinalString yields the path.
            // Otherwise subUrl is used as it is.
            if (senderParam.urlParam != null)
            {
                senderParam.urlParam.SetUrlPattern(senderParam.apiMethod.subUrl);
                fullUrl = url + senderParam.urlParam.CreateFinalString();
            }
            else
            {
                fullUrl = url + senderParam.apiMethod.subUrl;
            }

            ApiMonitorContext apiMonitorContext = new ApiMonitorContext(senderParam.apiMethod.Method, senderParam.apiMethod.subUrl);
            apiMonitorContext.SetCompleteUrl(fullUrl);
            ApiMonitorConnector.UpdateApiQueryContext(apiMonitorContext);
            apiMonitorContext.UpdateProgress(0f);

            UnityWebRequest webRequest = senderParam.apiMethod.CreateRequest(fullUrl);
            webRequest.timeout = timeout;
            await ConfigUnityWebRequest(webRequest, apiMonitorContext, (IMessage)senderParam.param, senderParam.multipartFormSections);

            return await MakeReply<TResult>(webRequest, apiMonitorContext, senderParam.onProgressNoMainThread);
        }

        private async UniTask ConfigUnityWebRequest(UnityWebRequest webRequest,
                                                   ApiMonitorContext apiMonitorContext,
                                                   IMessage param,
                                                   IMultipartFormSection[] multipartFormSections = null)
        {
            // Uses the device id as the bearer value when there is no session token, so every
            // request carries an Authorization header.
            string token = Session.SessionInfo.UserData?.Token;

            if (string.IsNullOrEmpty(token))
                token = await SDK.Tools.DeviceManager.GetDeviceIdFromMainThreadAsync();

            webRequest.SetRequestHeader("Authorization", $"Bearer {token}");

            // Multipart sections take precedence: when they are given, param is ignored even if it
            // is set.
            if (multipartFormSections != null)
            {
                byte[] boundary = UnityWebRequest.GenerateBoundary();
                byte[] formSections = null;
                // An empty array leaves formSections null, so the upload handler sends no bytes
                // yet still declares the multipart content type.
                if (multipartFormSections != null && multipartFormSections.Length > 0)
                    formSections = UnityWebRequest.SerializeFormSections(Enumerable.ToList(multipartFormSections), boundary);

                UploadHandler uploadRaw = new UploadHandlerRaw(formSections);
                // The boundary bytes are decoded as UTF-8, so the boundary that separated the
                // sections appears in the header.
                uploadRaw.contentType = "multipart/form-data; boundary=" + UTF8Encoding.UTF8.GetString(boundary, 0, boundary.Length);
                webRequest.uploadHandler = uploadRaw;
            }
            else if (param != null)
            {
                string jsonResult = await Deserializer.SerializeGoogleProtoThreadAsync(param);
                apiMonitorContext.SetSendJsonFields(jsonResult);

                var body = Encoding.UTF8.GetBytes(jsonResult);
                // With neither sections nor param, no upload handler is attached.
                webRequest.uploadHandler = new UploadHandlerRaw(body) { contentType = "application/json" };
            }

            webRequest.SetRequestHeader("Accept-Type", "application/json");

            // MakeReply reads downloadHandler.text on every path, so this buffer must be attached.
            webRequest.downloadHandler = new DownloadHandlerBuffer();
        }
    }
}
