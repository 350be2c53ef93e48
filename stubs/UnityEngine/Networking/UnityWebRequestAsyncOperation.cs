// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        /// <summary>
        /// Unity gives this type no public constructor.
        /// </summary>
        public UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }
    }
}
