using UnityEngine;

namespace Settings
{
    /// <summary>
    /// A setting that the remote config service may override. The service is not part of this build,
    /// so every value keeps the one set in the asset.
    /// </summary>
    public abstract class RemoteConfig<T> : ScriptableObject
    {
        /// <summary>
        /// Value stored in the asset. Subclasses copy it before applying any overrides.
        /// </summary>
        [SerializeField] protected T defaultValue;

        protected abstract T GetInfoFromRemoteConfig();

        protected void UpdateStringFromConfig(ref string value, string key)
        {
        }
    }
}
