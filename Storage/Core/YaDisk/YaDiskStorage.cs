/*
 * Queries a public-resources REST endpoint for one shared resource and wraps the results as
 * storage items. GetItem goes through GetItemInternal, which encodes the shared link, an optional
 * path and a paging window into a query string and hands it to Send. Send repeats the GET until it
 * gets a usable response, a not-found result (returned as null) or a fatal error, pausing
 * repeatDelay between attempts. GetAllItemsInternal reuses the same query with growing offsets to
 * gather every child of a directory page by page. Items keep a reference to the instance that made
 * them, so repeatCount and repeatDelay set here also govern later child listings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Networking;

namespace Storage.Core.YaDisk
{
    public class YaDiskStorage : IStorage
    {
        /// <summary>
        /// Root of the public-resources API; every query string is appended to it.
        /// </summary>
        public static string BASE_ADDRESS = "https://cloud-api.yandex.net:443/v1/disk/public/resources";

        private const string Q_PUBLIC_KEY = "public_key";
        private const string Q_PATH = "path";

        /// <summary>
        /// Error codes read from the JSON body: the first is retried, the second is treated as not
        /// found.
        /// </summary>
        private const string TOO_MANY_REQUESTS_ERROR = "TooManyRequestsError";
        private const string DISK_NOT_FOUND_ERROR = "DiskNotFoundError";

        /// <summary>
        /// The shared resource's link or key, sent as public_key on every request.
        /// </summary>
        private readonly string _resourceUrl;

        public string ResourceUrl => _resourceUrl;

        /// <summary>
        /// Maximum number of attempts Send makes, counting the first one.
        /// </summary>
        public int repeatCount = 30;
        public TimeSpan repeatDelay = TimeSpan.FromMilliseconds(500);

        public YaDiskStorage(string resourceUrl)
        {
            _resourceUrl = resourceUrl;
        }

        /// <summary>
        /// Returns a wrapper even when nothing was found; that wrapper then reports Exists() as
        /// false.
        /// </summary>
        public async Task<IStorageItem> GetItem(string path = "/")
        {
            var yaDiskItem = await GetItemInternal(path);
            return new YaDiskStorageItem(this, yaDiskItem);
        }

        /// <summary>
        /// offset and limit are sent as query parameters; GetAllItemsInternal advances offset and
        /// leaves limit at 20.
        /// </summary>
        protected internal async Task<YaDiskItem> GetItemInternal(string path, int offset = 0, int limit = 20)
        {
            var query = new System.Text.StringBuilder(BASE_ADDRESS);
            query.Append($"?{Q_PUBLIC_KEY}=" + UnityWebRequest.EscapeURL(_resourceUrl));
            // A null or empty path leaves out the path parameter altogether.
            if (!String.IsNullOrEmpty(path))
            {
                query.Append($"&{Q_PATH}=" + UnityWebRequest.EscapeURL(path));
            }

            query.Append($"&offset={offset}");
            query.Append($"&limit={limit}");


            var url = query.ToString();
            return await Send(url);
        }

        protected internal async Task<YaDiskItem> Send(string url)
        {
            // t counts attempts from 1; the loop has no exit test of its own and ends only by
            // returning or throwing.
            for (var t = 1; ; ++t)
            {
                Debug.Log($"attempt {t}/{repeatCount}");
                var req = UnityWebRequest.Get(url);
                await req.SendWebRequest();

                var jsonString = req.downloadHandler.text;

                // Failures whose message contains 404 yield null; any other failure is retried
                // until attempt repeatCount, then thrown. With 30 attempts and 500 ms, that is 29
                // pauses, about 14.5 seconds of waiting plus request time.
                if (req.isNetworkError || req.isHttpError)
                {
                    if (req.error.Contains("404"))
                    {
                        return null;
                    }
                    
                    var exception = new Exception(req.error);

                    if (t >= repeatCount)
                    {
                        throw exception;
                    }
                }
                else
                {
                    // A successful HTTP response can still carry an error field in its JSON body,
                    // so it is checked before the result is returned.
                    var response = JsonConvert.DeserializeObject<YaDiskItem>(jsonString);

                    if (response.error != null)
                    {
                        if (response.error == DISK_NOT_FOUND_ERROR)
                        {
                            return null;
                        }

                        var exception = new Exception(response.message);

                        // Only the rate-limit error is retried; any other body error except
                        // DiskNotFoundError throws on the first attempt.
                        var recoverable = response.error == TOO_MANY_REQUESTS_ERROR;


                        if (!recoverable || t >= repeatCount)
                        {
                            throw exception;
                        }
                    }
                    else
                    {
                        return response;
                    }
                }

                // Reached only after a retryable failure.
                await Task.Delay(repeatDelay);
            }
        }

        /// <summary>
        /// If root has no _embedded block it is fetched again by path; still none means no children
        /// and an empty array.
        /// </summary>
        protected internal async Task<YaDiskItem[]> GetAllItemsInternal(YaDiskItem root)
        {
            var embedded = root._embedded;
            if (embedded == null)
            {
                embedded = (await GetItemInternal(root.path))._embedded;
                if (embedded == null)
                {
                    return Array.Empty<YaDiskItem>();
                }
            }

            // When the first page already holds every child, it is returned as is.
            if (embedded.items.Count == embedded.total)
            {
                return embedded.items.ToArray();
            }

            var items = new List<YaDiskItem>();
            items.AddRange(embedded.items);
            // Example: total 45 with 20 items on the first page requests offsets 20 and 40, adding
            // 20 and then 5 items.
            var offset = embedded.items.Count;
            var total = embedded.total;

            while (items.Count < total)
            {
                var yaDiskItem = await GetItemInternal(root.path, offset: offset);
                items.AddRange(yaDiskItem._embedded.items);
                var added = yaDiskItem._embedded.items.Count;
                offset += added;
                // total is refreshed from each page, so the loop follows the latest count the
                // server reports.
                total = yaDiskItem._embedded.total;

                // An empty page ends the loop even if fewer than total items have arrived.
                if (added == 0)
                {
                    break;
                }
            }

            return items.ToArray();
        }

    }
}
