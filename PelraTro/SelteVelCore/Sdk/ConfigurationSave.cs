/*
 * Lazily loads one ConfigurationData from configuration.json in the configs folder, caches it for
 * the process and writes it back as formatted JSON. DisableSaveConfiguration triggers that save
 * whenever its component is disabled.
 */
using PelraTro.ApiMonitor;
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk {
    public static class ConfigurationSave
    {
        private const string colorConfigurationJsonName = "configuration.json";

        private static ConfigurationData _configurationData;
        public static ConfigurationData ConfigurationData {
            get {
                // The first read loads from disk, and later reads return the same cached object,
                // so changes made through it are what a later save writes.
                if (_configurationData == null) {
                    _configurationData = LoadConfigurationObjectOrDefault<ConfigurationData>(colorConfigurationJsonName);
                }

                return _configurationData;
            }
        }

        private static void SaveConfigurationObject(object saveObject, string saveName) {
            if (saveObject == null) return;
            var pathToSaveConfiguration = System.IO.Path.Combine(DataContainer.PathToConfigs(), saveName);
            var jsonConfiguration = JsonUtility.ToJson(saveObject);
            jsonConfiguration = PrettyJson.FormatJson(jsonConfiguration);
            System.IO.File.WriteAllText(pathToSaveConfiguration, jsonConfiguration);
        }

        private static T LoadConfigurationObjectOrDefault<T>(string loadName) where T : new() {
            T configurationData = new T();
            var pathToSaveConfiguration = System.IO.Path.Combine(DataContainer.PathToConfigs(), loadName);
            // A missing file and a null parse result both fall back to a default instance.
            if (System.IO.File.Exists(pathToSaveConfiguration)) {
                configurationData = JsonUtility.FromJson<T>(System.IO.File.ReadAllText(pathToSaveConfiguration));
                if (configurationData == null) {
                    configurationData = new T();
                }
            }

            return configurationData;
        }

        public static void SaveColorConfiguration()
        {
            // Goes through the property, so saving before any read first loads the file and then
            // writes it back; the whole object is saved, not only the colors.
            SaveConfigurationObject(ConfigurationData, colorConfigurationJsonName);
        }
    }

    public class DisableSaveConfiguration : MonoBehaviour {
        void OnDisable() {
            ConfigurationSave.SaveColorConfiguration();
        }    
    }

}
