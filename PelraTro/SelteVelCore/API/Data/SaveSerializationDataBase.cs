/*
 * Persists one TSource per USource subclass as JSON, at the path that subclass supplies. The
 * static members route through a single handle created as new USource(), so the overridden
 * fullFileNameSerialize is the one used. Loads return default when the file is missing or
 * unreadable, and failures are logged rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Assets.Scripts.Utility;
using static PelraTro.SelteVelCore.Sdk.ConfigurationSave;
using PelraTro.SelteVelCore.Sdk.Tools;
using UniRx.Async;
using FileExtension.SelteVelCore.ApiNew;
using Google.Protobuf;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PelraTro.SelteVelCore.API.Data
{
	public class SaveSerializationDataBase<TSource, USource> where TSource : new() where USource : SaveSerializationDataBase<TSource, USource>, new()
	{
		/// <summary>
		/// Static per closed generic type, so each subclass gets its own handle.
		/// </summary>
		static readonly SaveSerializationDataBase<TSource, USource> _saveHandle = new USource();
		readonly Deserializer _deserializer = new Deserializer();
		
		protected virtual string fullFileNameSerialize { get; }
		protected virtual bool isGoogleProto { get; }
		
		async Task SaveAsync(TSource userData)
		{
			await ThreadHelper.StartThread(()=>
			{
				Save(userData);
			});
		}

		/// <summary>
		/// The closure assigns data on the worker, and data is read only after the await has
		/// completed.
		/// </summary>
		async Task<TSource> LoadAsync()
		{
			TSource data = default;

			await ThreadHelper.StartThread(() =>
			{
				data = Load();
			});

			return data;
		}

		void Save(TSource userData)
		{
			// A null value writes nothing and leaves any existing file untouched.
			if (userData != null)
			{
				try
				{
					var jsonString = _deserializer.Serialize(userData);

					// SaveFormattedJson only changes the layout written; the pretty-printed text
					// is produced from the same serialised string.
					if (ConfigurationData.SaveFormattedJson)
					{
						jsonString = ApiMonitor.PrettyJson.FormatJson(jsonString);
					}

					FileUtility.WriteFile(fullFileNameSerialize, jsonString, Encoding.UTF8, true);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		TSource Load()
		{
			try
			{
				if (File.Exists(fullFileNameSerialize))
				{
					var jsonString = File.ReadAllText(fullFileNameSerialize);

					return _deserializer.Deserialize<TSource>(jsonString);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			return default;
		}

		bool Delete()
		{
			try
			{
				if (File.Exists(fullFileNameSerialize))
				{
					File.Delete(fullFileNameSerialize);
					// Returns true only when the file existed and was removed; a missing file or a
					// failed delete gives false.
					return true;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			return false;
		}

		public static async Task SaveToDiskAsync(TSource userData)
		{
			await _saveHandle.SaveAsync(userData);
		}
		
		public static async Task<TSource> LoadFromDiskAsync()
		{
			var data = await _saveHandle.LoadAsync();
			return data;
		}
		
		public static void SaveToDisk(TSource userData)
		{
			_saveHandle.Save(userData);
		}

		public static TSource LoadFromDisk()
		{
			return _saveHandle.Load();
		}

		public static bool DeleteFromDisk()
		{
			return _saveHandle.Delete();
		}
	}
}
