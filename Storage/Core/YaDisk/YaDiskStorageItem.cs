/*
 * Defines the JSON shapes returned by the resource API and adapts one deserialized entry to
 * IStorageItem. A null entry stands for something not found, and Exists, IsFile and IsDir all
 * return false for it. Directory listing goes back through the owning storage to page in children,
 * and Read downloads bytes from the URL in the entry's file field.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx.Async;
using UnityEngine.Networking;

namespace Storage.Core.YaDisk
{
    /// <summary>
    /// One page of a directory's children; total is the full child count, which the paging loop
    /// compares with the items it has gathered.
    /// </summary>
    public class Embedded
    {
	    public System.Collections.Generic.List<YaDiskItem> items;
	    public int limit;
	    public int offset;
	    public string path;
	    public int total;
	}

	/// <summary>
	/// Field names match the JSON keys that Send deserializes, so a field renamed to a different
	/// spelling stays at its default.
	/// </summary>
	public class YaDiskItem
	{
	    public string public_key;
	    public string public_url;
	    public Embedded _embedded;
	    public string name;
	    public string resource_id;
	    public long revision;
	    public DateTime created;
	    public DateTime modified;
	    public string type;
	    public int size;
	    public string mime_type;
	    public string file;
	    public string path;
	    public string media_type;
	    public string sha256;
	    public string md5;
	    
	    /// <summary>
	    /// Set by error responses; Send tests error and uses message as the exception text.
	    /// </summary>
	    public string message;
	    public string description;
	    public string error;
	}

    public class YaDiskStorageItem : IStorageItem
    {
        private readonly YaDiskStorage _yaDisk;
        private YaDiskItem _yaDiskItem;

        public YaDiskStorageItem(YaDiskStorage yaDisk, YaDiskItem yaDiskItem)
        {
            _yaDisk = yaDisk;
            _yaDiskItem = yaDiskItem;
        }

        public bool Exists()
        {
            return _yaDiskItem != null;
        }

        public bool IsFile()
        {
            return Exists() && _yaDiskItem.type == "file";
        }

        public bool IsDir()
        {
            return Exists() && _yaDiskItem.type == "dir";
        }

        public string Name => _yaDiskItem.name;

        public string Path => _yaDiskItem.path;

        public async Task<IStorageItem[]> GetItems()
        {
            // Files and missing items give an empty array without any request.
            if (!IsDir())
            {
                return Array.Empty<IStorageItem>();
            }

            var yaDiskItems = await _yaDisk.GetAllItemsInternal(_yaDiskItem);
            return yaDiskItems.Select(item => new YaDiskStorageItem(_yaDisk, item)).Cast<IStorageItem>().ToArray();
        }

        public async Task<byte[]> Read()
        {
            // The URL in file is fetched directly, and a failure is thrown at once, with no retry
            // loop as in Send.
            var req = UnityWebRequest.Get(_yaDiskItem.file);
            await req.SendWebRequest();
            if (req.isNetworkError || req.isHttpError)
            {
                throw new Exception(req.error);
            }

            return req.downloadHandler.data;
        }
    }
}
