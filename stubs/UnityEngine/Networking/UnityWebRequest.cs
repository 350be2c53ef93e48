// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        public int timeout { get; set; }

        /// <summary>
        /// Send never consults this handler, so certificates get HttpClient's default validation.
        /// Unity calls the handler's ValidateCertificate instead.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public bool isDone { get; private set; }

        /// <summary>
        /// Progress jumps from 0 to 1 when the request finishes. Unity reports the fractions in
        /// between.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public float uploadProgress => isDone ? 1f : 0f;

        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET);
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public static byte[] GenerateBoundary()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var boundary = new byte[40];
            for (var i = 0; i < boundary.Length; i++)
            {
                boundary[i] = (byte)chars[Random.Range(0, chars.Length)];
            }

            return boundary;
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            var dashes = Encoding.ASCII.GetBytes("--");
            var newLine = Encoding.ASCII.GetBytes("\r\n");
            using (var stream = new MemoryStream())
            {
                foreach (var section in multipartFormSections)
                {
                    stream.Write(dashes);
                    stream.Write(boundary);
                    stream.Write(newLine);
                    var disposition = $"Content-Disposition: form-data; name=\"{section.sectionName}\"";
                    if (!string.IsNullOrEmpty(section.fileName))
                    {
                        disposition += $"; filename=\"{section.fileName}\"";
                    }

                    var head = disposition + "\r\n";
                    if (!string.IsNullOrEmpty(section.contentType))
                    {
                        head += $"Content-Type: {section.contentType}\r\n";
                    }

                    stream.Write(Encoding.UTF8.GetBytes(head + "\r\n"));
                    stream.Write(section.sectionData);
                    stream.Write(newLine);
                }

                stream.Write(dashes);
                stream.Write(boundary);
                stream.Write(dashes);
                stream.Write(newLine);
                return stream.ToArray();
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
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
                using (var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler?.data != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                    }

                    foreach (var header in _headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }

                    using (var response = await Client.SendAsync(request, cancel.Token))
                    {
                        responseCode = (long)response.StatusCode;
                        var body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        if (downloadHandler != null)
                        {
                            downloadHandler.data = body;
                        }

                        if (responseCode >= 400)
                        {
                            isHttpError = true;
                            error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                isNetworkError = true;
                error = e switch
                {
                    OperationCanceledException _ => "Request timeout",
                    HttpRequestException _ => "Cannot connect to destination host",
                    _ => e.Message,
                };
            }
        }

        /// <summary>
        /// Dispose frees nothing in this stub. Unity's Dispose also disposes the request's upload,
        /// download and certificate handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
