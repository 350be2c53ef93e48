/*
 * Sends ApiMethod descriptors through one shared SenderImplV1. Before every call it copies the
 * current OnErrorHandler subscribers into the sender, so handlers added or removed since the last
 * call take effect.
 */
using System;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace FileExtension.SelteVelCore.ApiNew
{
	public class NetworkSenderV1
	{
		public static event Action<ErrorNetworkReply> OnErrorHandler;
		
		static SenderImplV1 Sender { get; } = new SenderImplV1();
		
		public static async Task<NetworkReply<TResult>> SendAsync<TParam, TResult>(ApiMethod<TParam, TResult> apiMethod, TParam param = default,
			Action<float> onProgress = null)
		{
			Sender.SetErrorHandler(OnErrorHandler);
			return await Sender.SendAsync(apiMethod, param, onProgress); 
		}
		
		/// <summary>
		/// Overload for descriptors with a URL parameter; urlParam defaults to null.
		/// </summary>
		public static async Task<NetworkReply<TResult>> SendAsync<TParam, TResult, TUrlParam>(ApiMethod<TParam, TResult, TUrlParam> apiMethod, TUrlParam urlParam = null, TParam param = default, 
			Action<float> onProgress = null) where TUrlParam : UrlParam
		{
			Sender.SetErrorHandler(OnErrorHandler);
			return await Sender.SendAsync(apiMethod, urlParam, param, onProgress);
		}
	}
	
}
