/*
 * Holds the observable state of one request: method and sub-URL are fixed at construction, and the
 * other values are filled in later through setter methods. Most setters store their value and then
 * raise OnChangeValues with the context itself, so a subscriber can read the whole current state
 * on each change.
 */
using System;

namespace PelraTro.ApiMonitor
{
    public class ApiMonitorContext
    {
        /// <summary>
        /// Public field, so subscribers can be added or replaced; while it is null, changes are
        /// stored but nobody is notified.
        /// </summary>
        public Action<ApiMonitorContext> OnChangeValues;
        public string Method { get; }
        public float Progress { get; private set; }
        public bool IsDone { get; private set; }
        public string SubUrl { get; }
        public string UrlComplete { get; private set; }
        public string StringSendFields { get; private set; }
        public string ResponseData { get; private set; }
        public string ErrorMessage { get; private set; }
        public ulong DownloadSize { get; private set; }

        /// <summary>
        /// Only method and sub-URL are set here, so progress starts at zero, IsDone is false, the
        /// strings are null and the size is zero.
        /// </summary>
        public ApiMonitorContext(string method, string subUrl)
        {
            Method = method;
            SubUrl = subUrl;
        }

        public void UpdateProgress(float downloadProgress)
        {
            Progress = downloadProgress;
            OnChangeValues?.Invoke(this);
        }

        public void UpdateDownloadSize(ulong downloadSize)
        {
            DownloadSize = downloadSize;
            OnChangeValues?.Invoke(this);
        }
        
        public void SetIsDone()
        {
            IsDone = true;
            OnChangeValues?.Invoke(this);
        }

        public void SetCompleteUrl(string urlComplete) 
        {
            UrlComplete = urlComplete;
            OnChangeValues?.Invoke(this);
        } 

        public void SetSendJsonFields(string stringSendFields)
        {
            StringSendFields = stringSendFields;
            OnChangeValues?.Invoke(this);
        }
         
        public void SetReplyData(string responseData)
        {
            ResponseData = responseData;
            OnChangeValues?.Invoke(this);
        }
         
        public void SetErrorMessage(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }
}
