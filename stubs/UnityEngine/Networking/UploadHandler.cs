// Stand-in for Unity's upload handlers, certificate handler and multipart form sections.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class CertificateHandler
    {
        /// <summary>
        /// Accepts every certificate in this stub; Unity's base class returns false, which rejects
        /// the certificate unless a subclass overrides this method.
        /// </summary>
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return true;
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }

        byte[] sectionData { get; }

        string fileName { get; }

        string contentType { get; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.fileName = fileName;
            this.contentType = contentType;
        }

        public string sectionName { get; }

        public byte[] sectionData { get; }

        public string fileName { get; }

        public string contentType { get; }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
            _fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
    }
}
