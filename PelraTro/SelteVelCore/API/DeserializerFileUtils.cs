/*
 * Reads and writes objects as JSON files using one shared Deserializer, with paired plain and
 * protobuf variants and threaded async versions. Writers create the target directory if needed,
 * pretty-print when ConfigurationData.SaveFormattedJson is set, and return the written text.
 * Readers turn a missing or empty file into default(T) without calling the deserializer.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using static PelraTro.SelteVelCore.Sdk.ConfigurationSave;
using UniRx.Async;
using FileExtension.SelteVelCore.ApiNew;
using Google.Protobuf;
using UnityEngine;

namespace PelraTro.SelteVelCore.API
{
    public static class DeserializerFileUtils
    {
        /// <summary>
        /// A missing file reads as an empty string, which every loader treats the same as an empty
        /// file.
        /// </summary>
        static string ReadFile(string fullPathToFile)
        {
            return File.Exists(fullPathToFile) ? File.ReadAllText(fullPathToFile) : string.Empty;
        }

        static async UniTask<string> ReadFileAsync(string fullPathToFile)
        {
            // Everything after this line, including the file read, runs on a thread-pool thread.
            await UniTask.SwitchToThreadPool();

            return ReadFile(fullPathToFile);
        }
        
        static void WriteTextToPath(string path, string content)
        {
            // Only the parent directory is created here; WriteAllText creates or overwrites the
            // file itself.
            var directoryPath = Path.GetDirectoryName(path);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            File.WriteAllText(path, content);
        }


        static readonly Deserializer _deserializer = new Deserializer();
        
        public static string SaveObjectToFile<T>(string fullPathToFile, T obj)
        {
            var jsonString = _deserializer.Serialize(obj);

            if (ConfigurationData.SaveFormattedJson)
            {
                jsonString = FormatJson(jsonString);
            }
            
            WriteTextToPath(fullPathToFile, jsonString);

            return jsonString;
        }

        public static T LoadObjectFromFile<T>(string fullPathToFile)
        {
            var jsonString = ReadFile(fullPathToFile);
            return string.IsNullOrEmpty(jsonString) ?  default(T) : _deserializer.Deserialize<T>(jsonString);
        }

        public static string SaveObjectToFileGoogleProto(string fullPathToFile, IMessage obj)
        {
            var jsonString = _deserializer.SerializeGoogleProto(obj);

            if (ConfigurationData.SaveFormattedJson)
            {
                jsonString = FormatJson(jsonString);
            }

            WriteTextToPath(fullPathToFile, jsonString);

            return jsonString;
        }

        public static T LoadObjectFromGoogleProto<T>(string path) where T : IMessage, new()
        {
            var jsonString = ReadFile(path);
            return String.IsNullOrEmpty(jsonString) ? default(T) : _deserializer.DeserializeGoogleProto<T>(jsonString);
        }
        
        /// <summary>
        /// Unlike the other writers, this one ignores SaveFormattedJson and returns no text.
        /// </summary>
        public static async Task SaveObjectToFileThreadAsync<T>(string fullPathToFile, T obj)
        {
            var jsonString = await _deserializer.SerializeThreadAsync(obj);
            WriteTextToPath(fullPathToFile, jsonString);
        }
        
        /// <summary>
        /// Reads on the thread pool, then deserialises through DeserializeThreadAsync; an empty
        /// read skips that step.
        /// </summary>
        public static async Task<T> LoadObjectFromThreadAsync<T>(string fullPathToFile)
        {
            var jsonString = await ReadFileAsync(fullPathToFile);
            return string.IsNullOrEmpty(jsonString) ? default(T) : await _deserializer.DeserializeThreadAsync<T>(jsonString);
        }
        
        public static async Task<T> LoadObjectFromFileGoogleProtoThreadAsync<T>(string fullPathToFile) where T : IMessage, new()
        {
            var jsonString = await ReadFileAsync(fullPathToFile);
            // Same flow as LoadObjectFromThreadAsync, but parses through the protobuf
            // deserialiser.
            return String.IsNullOrEmpty(jsonString) ? default(T) : await _deserializer.DeserializeGoogleProtoThreadAsync<T>(jsonString);
        }

        /// <summary>
        /// Serialises off-thread, then formats and writes. The returned string is the formatted one
        /// when formatting is on.
        /// </summary>
        public static async Task<string> SaveObjectToFileGoogleProtoThreadAsync(string fullPathToFile, IMessage message)
        {
            var jsonString = await _deserializer.SerializeGoogleProtoThreadAsync(message);

            if (ConfigurationData.SaveFormattedJson)
            {
                jsonString = FormatJson(jsonString);
            }

            WriteTextToPath(fullPathToFile, jsonString);
            return jsonString;
        }
        
        /// <summary>
        /// Uses the same ApiMonitor.PrettyJson formatter as SaveSerializationDataBase, so both
        /// write the same layout.
        /// </summary>
        static string FormatJson(string json)
        {
            return ApiMonitor.PrettyJson.FormatJson(json);
        }
    }
}
