/*
 * Loads the cloud build manifest text asset from Resources and parses it into CloudBuildInfo with
 * JsonUtility.
 */
using System;
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk {
    public class CloudUtils
    {
        public static CloudBuildInfo GetUnityCloudBuildManifest()
        {
            CloudBuildInfo cloudBuildInfo = null;

            // A missing asset, a failed cast or a parse error is logged and yields null, so
            // callers must check the result.
            try
            {
                TextAsset asset = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");

                if (asset != null)
                {
                    cloudBuildInfo = JsonUtility.FromJson<CloudBuildInfo>(asset.text);
                }
                else
                {
                    Debug.LogException(new Exception("Dont load file UnityCloudBuildManifest.json in CloudUtils.GetUnityCloudBuildManifest"));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return cloudBuildInfo;
        }
    }
}
