/*
 * Scriptable asset that builds an EmailConfig from remote config values, listed in the editor
 * under RemoteConfig.
 */
using Settings;
using UnityEngine;
using UnityEngine.Networking;
using Session.UnityRemoteConfig;

namespace Session.UnityRemoteConfig
{
    [CreateAssetMenu(fileName = "Remote Config Mobile", menuName = "RemoteConfig/Remote Config Mobile")]
    public class RemoteConfigMobile : RemoteConfig<EmailConfig>
    {
        protected override EmailConfig GetInfoFromRemoteConfig()
        {
            // Works on a copy of defaultValue, so the asset's defaults stay unchanged. Each field
            // is passed by reference, with its own field name as the key.
            var value = new EmailConfig(defaultValue);
            UpdateStringFromConfig(ref value.email1, nameof(value.email1));
            UpdateStringFromConfig(ref value.email2, nameof(value.email2));
            UpdateStringFromConfig(ref value.passwordSender, nameof(value.passwordSender));
            UpdateStringFromConfig(ref value.smtpServer, nameof(value.smtpServer));
            UpdateStringFromConfig(ref value.sender_email, nameof(value.sender_email));
            return value;
        }
    }
}
