/*
 * Describes an API endpoint as an object. The base class holds the relative URL and builds the
 * UnityWebRequest, and each subclass only fixes the HTTP verb. The generic parameters carry the
 * body, reply and URL-parameter types, so the senders' SendAsync overloads can infer them. The
 * three-parameter variants match the overloads that fill a UrlParam from subUrl.
 */
using UnityEngine;
using UnityEngine.Networking;
using PelraTro.SelteVelCore.API.Common;
using Google.Protobuf;

namespace FileExtension.SelteVelCore.ApiNew
{
    public abstract class ApiMethod<TParam, TResult>
    {
        /// <summary>
        /// Appended to the sender's base url. For the URL-parameter variants it is the pattern
        /// passed to UrlParam.SetUrlPattern.
        /// </summary>
        public string subUrl;
        public ApiMethod(string subUrl) { this.subUrl = subUrl; }
        /// <summary>
        /// Serves both as the UnityWebRequest verb and as the label of the ApiMonitorContext.
        /// </summary>
        public abstract string Method { get; }

        /// <summary>
        /// SenderImplV2 builds its requests through this, so an override changes every V2 request.
        /// SenderImplV1 constructs UnityWebRequest itself and gets no CertHandler.
        /// </summary>
        public virtual UnityWebRequest CreateRequest(string fullUrl)
        {
            return new UnityWebRequest(fullUrl, Method)
            {
                certificateHandler = new CertHandler(),
            };
        }
    }

    public abstract class ApiMethod<TParam, TResult, TUrlParam> : ApiMethod<TParam, TResult> where TUrlParam : UrlParam
    {
        public string subUrl;

        public ApiMethod(string subUrl) : base(subUrl)
        {
            this.subUrl = subUrl;
        }
    }

    public class ApiGetMethod<TParam, TResult> : ApiMethod<TParam, TResult>
    {
        public string param;
        public override string Method => "GET";
        public ApiGetMethod(string subUrl) : base(subUrl) { }
    }

    public class ApiGetMethod<TParam, TResult, TUrlParam> : ApiMethod<TParam, TResult, TUrlParam> where TUrlParam : UrlParam
    {
        public override string Method => "GET";
        public ApiGetMethod(string subUrl) : base(subUrl) { }
    }


    public class ApiPostMethod<TParam, TResult> : ApiMethod<TParam, TResult>
    {
        public override string Method => "POST";
        public ApiPostMethod(string subUrl) : base(subUrl) { }
    }

    public class ApiPostMethod<TParam, TResult, TUrlParam> : ApiMethod<TParam, TResult, TUrlParam> where TUrlParam : UrlParam
    {
        public override string Method => "POST";
        public ApiPostMethod(string subUrl) : base(subUrl) { }
    }
    
    /// <summary>
    /// Sends the same verb as ApiPostMethod. Whether the body is multipart is decided by
    /// SenderParam.multipartFormSections, not by this type.
    /// </summary>
    public class ApiPostMultipartFileMethod<TParam, TResult> : ApiMethod<TParam, TResult>
    {
        public override string Method => "POST";
        public ApiPostMultipartFileMethod(string subUrl) : base(subUrl) { }
    }

    public class ApiPutMethod<TParam, TResult> : ApiMethod<TParam, TResult>
    {
        public override string Method => "PUT";
        public ApiPutMethod(string subUrl) : base(subUrl) { }
    }
    public class ApiPutMethod<TParam, TResult, TUrlParam> : ApiMethod<TParam, TResult, TUrlParam> where TUrlParam : UrlParam
    {
        public override string Method => "PUT";
        public ApiPutMethod(string subUrl) : base(subUrl) { }
    }

    public class ApiDeleteMethod<TParam, TResult> : ApiMethod<TParam, TResult>
    {
        public override string Method => "DELETE";
        public ApiDeleteMethod(string subUrl) : base(subUrl) { }
    }

    public class ApiDeleteMethod<TParam, TResult, TUrlParam> : ApiMethod<TParam, TResult, TUrlParam> where TUrlParam : UrlParam
    {
        public override string Method => "DELETE";
        public ApiDeleteMethod(string subUrl) : base(subUrl) { }
    }
}
