/*
 * Sends ApiMethod descriptors whose replies are protobuf IMessage types through one shared
 * SenderImplV2. Each overload packs its arguments into a SenderParam and hands the progress
 * callback over as onProgressNoMainThread. Before that, it copies the current OnErrorHandler
 * subscribers into the sender, so subscription changes take effect on the next call.
 */
using System;
using System.Threading.Tasks;
using FileExtension.SelteVelCore.ApiNew;
using UnityEngine.Networking;
using Google.Protobuf;

namespace PelraTro.SelteVelCore.API
{
	public class NetworkSenderV2
	{
		public static event Action<ErrorNetworkReply> OnErrorHandler;
		
		static SenderImplV2 Sender { get; } = new SenderImplV2();

		/// <summary>
		/// Same as the URL-parameter SendAsync, plus optional multipart form sections, which
		/// default to null.
		/// </summary>
		public static async Task<NetworkReply<TResult>> SendAsyncMultipart<TParam, TResult, TUrlParam>(ApiMethod<TParam, TResult, TUrlParam> apiMethod, TUrlParam urlParam = null, TParam param = default, IMultipartFormSection[] multipartFormSections = null, Action<float> onProgress = null) 
			where TResult : IMessage, new()
			where TUrlParam : UrlParam
		{
			Sender.SetErrorHandler(OnErrorHandler);
			return await Sender.SendAsync<TParam, TResult, TUrlParam>(new SenderParam<TParam, TResult, TUrlParam>() { urlParam = urlParam, param = param, apiMethod = apiMethod, 
				onProgressNoMainThread = onProgress, multipartFormSections = multipartFormSections });
		}

		/// <summary>
		/// For descriptors without a URL parameter, so the two-argument SenderParam carries no
		/// urlParam.
		/// </summary>
		public static async Task<NetworkReply<TResult>> SendAsync<TParam, TResult>(ApiMethod<TParam, TResult> apiMethod, TParam param = default, Action<float> onProgress = null) 
			where TResult : IMessage, new()
		{
			Sender.SetErrorHandler(OnErrorHandler);
			return await Sender.SendAsync<TParam, TResult>(new SenderParam<TParam, TResult>() { param = param, apiMethod = apiMethod, onProgressNoMainThread = onProgress});
		}
		
		/// <summary>
		/// urlParam defaults to null and is passed through as given.
		/// </summary>
		public static async Task<NetworkReply<TResult>> SendAsync<TParam, TResult, TUrlParam>(ApiMethod<TParam, TResult, TUrlParam> apiMethod, TUrlParam urlParam = null, TParam param = default, Action<float> onProgress = null) 
			where TResult : IMessage, new()
			where  TUrlParam : UrlParam
		{
			Sender.SetErrorHandler(OnErrorHandler);
			return await Sender.SendAsync<TParam, TResult, TUrlParam>(new SenderParam<TParam, TResult, TUrlParam>() { apiMethod = apiMethod, urlParam = urlParam, param = param, onProgressNoMainThread = onProgress});
		}
	}
}
