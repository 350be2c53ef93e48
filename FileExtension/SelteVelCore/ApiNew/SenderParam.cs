/*
 * Bundles the inputs of SenderImplV2.SendAsync: the endpoint, body, progress callback and optional
 * multipart sections. The subclass adds the URL parameter, which that overload requires to be a
 * UrlParam.
 */
using Google.Protobuf;
using System;
using UnityEngine.Networking;

namespace FileExtension.SelteVelCore.ApiNew
{
    public class SenderParam<TParam, TResult, TUrlParam> : SenderParam<TParam, TResult>
        where TResult : IMessage, new()
    {
        public TUrlParam urlParam;
    }

    public class SenderParam<TParam, TResult>
        where TResult : IMessage, new()
    {
        public ApiMethod<TParam, TResult> apiMethod;
        public TParam param;
        public Action<float> onProgressNoMainThread;
        /// <summary>
        /// When non-null, these replace param as the request body.
        /// </summary>
        public IMultipartFormSection[] multipartFormSections;
    }

}
