/*
 * Converts between JSON and objects in two ways: Json.NET with one shared settings object for
 * plain types, and the Google.Protobuf JSON formatter and parser for IMessage types. Each
 * synchronous method has an async twin that runs the same call through ThreadHelper.StartThread,
 * stores the result in a captured local and returns it after the await. The async twins log
 * exceptions instead of throwing and return default(T) or an empty string on failure; all but the
 * protobuf serializer also log the input.
 */
using System;
using Ru.Seltevel.Data.V2;
using PelraTro.SelteVelCore.Sdk.Tools;
using Google.Protobuf;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace FileExtension.SelteVelCore.ApiNew
{
  public class Deserializer
  {
    private readonly JsonSerializerSettings _config;
    private readonly JsonParser _parser;

    public Deserializer()
    {
      _config = MakeSettings();
      // Unknown JSON fields are ignored, so responses with extra properties still parse into the
      // message types.
      _parser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));
    }

    private JsonSerializerSettings MakeSettings()
    {
      JsonSerializerSettings settings = new JsonSerializerSettings();
      // Enums are written and read as names rather than numbers, and null members are left out of
      // the output.
      settings.Converters.Add(new StringEnumConverter());
      settings.Formatting = Formatting.None;
      settings.NullValueHandling = NullValueHandling.Ignore;
      settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
      // Replace makes Json.NET build fresh collections and objects rather than adding to ones
      // created by constructors or initializers.
      settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
      settings.ConstructorHandling = ConstructorHandling.Default;
      settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
      settings.DateParseHandling = DateParseHandling.DateTime;
      settings.Error = (se, ev) =>
      {
        // Marking each error handled makes Json.NET skip the failing member and carry on, so
        // Deserialize can return a partly filled object instead of throwing; path, error and
        // member are logged.
        ev.ErrorContext.Handled = true;
        var context = ev.ErrorContext;
        Debug.LogException(
          new Exception($"Error deserialize: {context.Path} : {context.Error} : {context.Member}"));
      };
      settings.TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
      return settings;
    }

    public string Serialize<T>(T obj)
    {
      return JsonConvert.SerializeObject(obj, _config);
    }

    public T Deserialize<T>(string json)
    {
      return JsonConvert.DeserializeObject<T>(json, _config);
    }

    public string SerializeGoogleProto(IMessage obj)
    {
      // Uses JsonFormatter.Default, so the Json.NET settings above do not apply to protobuf
      // output.
      return JsonFormatter.Default.Format(obj);
    }

    public T DeserializeGoogleProto<T>(string json) where T : IMessage, new()
    {
      return _parser.Parse<T>(json);
    }


    public async UniRx.Async.UniTask<string> SerializeThreadAsync<T>(T json)
    {
      var retValue = "";
      await ThreadHelper.StartThread(() =>
      {
        try
        {
          retValue = Serialize(json);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          Debug.LogError(json);
        }
      });
      return retValue;
    }


    public async UniRx.Async.UniTask<T> DeserializeThreadAsync<T>(string json)
    {
      var retValue = default(T);
      await ThreadHelper.StartThread(() =>
      {
        try
        {
          retValue = Deserialize<T>(json);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          Debug.LogError(json);
        }
      });
      return retValue;
    }

    public async UniRx.Async.UniTask<T> DeserializeGoogleProtoThreadAsync<T>(string json) where T : IMessage, new()
    {
      var retValue = default(T);
      await ThreadHelper.StartThread(() =>
      {
        try
        {
          retValue = DeserializeGoogleProto<T>(json);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          Debug.LogError(json);
        }
      });
      return retValue;
    }

    public async UniRx.Async.UniTask<string> SerializeGoogleProtoThreadAsync(IMessage message)
    {
      var retValue = "";
      await ThreadHelper.StartThread(() =>
      {
        try
        {
          retValue = SerializeGoogleProto(message);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      });
      return retValue;
    }
  }
}
