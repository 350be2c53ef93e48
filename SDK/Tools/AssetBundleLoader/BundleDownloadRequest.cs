/*
 * Holds the state of one asset bundle load: the bundle URL, the asset name, the progress and
 * finish callbacks, and flags that the code driving the load sets as it goes, such as cache use,
 * downloading, the WWW object and the AsyncOperation. The constructor fixes the request's identity
 * and options. Progress can only move forward, and InvokeProgress passes its current value to the
 * progress callback.
 */
using System;
using UnityEngine;

namespace SDK.Tools.AssetBundleLoader
{
	public class BundleDownloadRequest
	{
		public float Progress
		{
			get
			{
				return progress;
			}
			set
			{
				// Lower values are ignored, so progress never moves back: setting 0.6 and then 0.4
				// leaves 0.6. Because the field starts at 0, negative values are also dropped.
				if (value >= progress)
				{
                    progress = value;
				}
			}
		}

		public bool IsLoadingFromCache { get; set; }

		public bool Download { get; set; }

		// ReSharper disable once InconsistentNaming
		public WWW Www { get; set; }

		public AsyncOperation Operation { get; private set; }

		public bool ReportProgressForCache { get; private set; }

		public string URlToAssetBundle { get; private set; }

		public string AssetName { get; private set; }

		private Action<float> progressCallback { get;  set; }

		public Action<UnityEngine.Object, AssetBundle> Finish { get; private set; }

		public bool Downloading { get; set; }

		public bool IsThisScene { get; private set; }

		public bool Unload { get; private set; }

        public string LocalPathOverride = "";

        public AssetBundleLoader.DownloadMethod? ForcingMethod;

        float progress;

        public BundleDownloadRequest(
            string uRlToAssetBundle,
            string assetName,
            Action<float> progressCallback,
            Action<UnityEngine.Object, AssetBundle> finish,
            bool reportProgressForCache = false,
            bool unload = false,
            bool isThisScene = false,
            AssetBundleLoader.DownloadMethod? forcingMethod = null,
            string localPathOverride = ""
        )
		{
            URlToAssetBundle = uRlToAssetBundle;
            AssetName = assetName;
            this.progressCallback = progressCallback;
            Finish = finish;
            ReportProgressForCache = reportProgressForCache;
            IsThisScene = isThisScene;
            Unload = unload;
            ForcingMethod = forcingMethod;
            LocalPathOverride = localPathOverride;

            // The logged text comes from ToString below.
            Debug.Log("Created new download request: " + this);
        }
        
        public override string ToString()
        {
            return string.Format(
                "{0} | {1} | {2} | {3} | {4}",
                URlToAssetBundle, IsLoadingFromCache, AssetName, ReportProgressForCache, IsThisScene
            );
        }

        public void ApplyAsyncOperation(AsyncOperation asyncOperation)
        {
            Operation = asyncOperation;
        }
        
        public void InvokeProgress()
        {
            // Sends the stored Progress value, so calling this again without setting a higher
            // value repeats the same number.
            progressCallback.Invoke(Progress);
        }
	}
}
