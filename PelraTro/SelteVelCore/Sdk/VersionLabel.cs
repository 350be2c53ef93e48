/*
 * Fills a TextMeshPro label once at Start with build details chosen by inspector flags, one per
 * line and in this order: build date from the version asset, cloud build number, then commit,
 * build start time, branch and Unity version from the cloud manifest, and finally the session
 * server URL.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk {
    public class VersionLabel: MonoBehaviour {
        [SerializeField] private TextMeshProUGUI labelText;
        [SerializeField] private VersionInfoAsset versionInfoAsset;
        [SerializeField] private bool isShowServerUrl;
        [SerializeField] private bool isShowDateBuild;
        [SerializeField] private bool isShowCloudInfo;
        [SerializeField] private bool isShowVersion;

        private void Start() {
            UpdateInfo();
        }

        private void UpdateInfo() {
            var sb = new StringBuilder();
            if (isShowDateBuild && versionInfoAsset != null) {
                var buildDateTime = versionInfoAsset.BuildDateTime;
                sb.AppendLine(buildDateTime) ;
            }

            if (isShowVersion) {
                // The manifest is loaded separately here and in AddCloudInfo, so with both flags
                // on it is read twice; a null manifest just leaves out the lines.
                var cloudBuildInfo = CloudUtils.GetUnityCloudBuildManifest();
                if (cloudBuildInfo != null)
                    sb.AppendLine("Cloud build number: " + cloudBuildInfo.buildNumber);
            }

            if (isShowCloudInfo) {
                // With no manifest, AddCloudInfo returns an empty string, which still adds a blank
                // line.
                sb.AppendLine(AddCloudInfo());
            }

            if (isShowServerUrl) {
                sb.AppendLine(Session.SessionInfo.ServerUrl);
            }

            labelText.text = sb.ToString();
        }

        private string AddCloudInfo() {
            var cloudBuildInfo = CloudUtils.GetUnityCloudBuildManifest();
            var sb = new StringBuilder();
            if (cloudBuildInfo != null) {
                sb.AppendLine("Commit: " + cloudBuildInfo.scmCommitId);
                sb.AppendLine("Start build time: " + cloudBuildInfo.buildStartTime);
                sb.AppendLine("Branch: " + cloudBuildInfo.scmBranch);
                sb.AppendLine("Unity version: " + cloudBuildInfo.unityVersion);
            }
            return sb.ToString();
        }
    }
}
