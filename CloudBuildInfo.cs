/*
 * Serializable record of commit, branch, build number, start time and Unity version.
 */
using System;

[Serializable]
public class CloudBuildInfo
{
    public string scmCommitId;
    public string scmBranch;
    public string buildNumber;
    public string buildStartTime;
    public string unityVersion;
}
