/*
 * Builds a request URL from a path pattern and the public members of a UrlParam subclass marked
 * with two attributes. CreateFinalString reads every non-null [UrlField] member into a query
 * dictionary and every non-null [UrlReplaceUrl] member into a replacement dictionary. MakePrefix
 * then substitutes the {name} placeholders and appends ?name=value&... pairs. The reflected member
 * lists are cached per concrete type in two static dictionaries shared by all instances.
 * SetUrlPattern must run before CreateFinalString, since urlPattern is the starting string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using FileExtension.sdk.Tools;
using JetBrains.Annotations;
using UnityEngine;

namespace FileExtension.SelteVelCore.ApiNew
{
  public class UrlFieldAttribute : Attribute
  {
  }

  public class UrlReplaceUrlAttribute : Attribute
  {
  }

  public class UrlFieldAddAttributeData
  {
    public Type type;
    public List<PropertyInfo> propertyInfo = new List<PropertyInfo>();
    public List<FieldInfo> filedInfo = new List<FieldInfo>();
  }

  public abstract class UrlParam
  {
    /// <summary>
    /// Both dictionaries live as long as the instance and are keyed by member name; a later call
    /// overwrites values, but a member that has since turned null keeps its earlier entry.
    /// </summary>
    private Dictionary<string, string> dictParams = new Dictionary<string, string>();
    private Dictionary<string, string> dictReplaced = new Dictionary<string, string>();
    protected string urlPattern;

    public virtual string CreateFinalString()
    {
      // Query members and path members are collected separately so MakePrefix can replace
      // placeholders first and then append the query.
      UpdateDictAttributes<UrlFieldAttribute>(dictAttributesParamCache, dictParams);
      UpdateDictAttributes<UrlReplaceUrlAttribute>(dictAttributesReplacedCache, dictReplaced);
      return MakePrefix();
    }

    private void UpdateDictAttributes<TAttribute>(Dictionary<Type, UrlFieldAddAttributeData> cacheDict,
      Dictionary<string, string> dictSave) where TAttribute : Attribute
    {
      var result = GetFields<TAttribute>(cacheDict);
      foreach (var propertyInfo in result.propertyInfo)
      {
        var obj = propertyInfo.GetValue(this);
        if (obj != null)
          AddValueToDict(dictSave, propertyInfo.Name, obj);
      }

      foreach (var fieldInfo in result.filedInfo)
      {
        var obj = fieldInfo.GetValue(this);
        if (obj != null)
          AddValueToDict(dictSave, fieldInfo.Name, obj);
      }
    }

    private UrlFieldAddAttributeData GetFields<TAttribute>(
      Dictionary<Type, UrlFieldAddAttributeData> dictAttributes) where TAttribute : Attribute
    {
      var theType = GetType();
      // The attribute scan runs once per concrete type; GetProperties and GetFields without
      // binding flags return only public members, so private fields are never collected.
      var fieldsData = DictExtensions.GetValueOrDefault(dictAttributes, theType);
      if (fieldsData == null)
      {
        var allProeprty = theType.GetProperties();
        var allProeprtyHasAtribute = new List<PropertyInfo>();


        foreach (var prop in allProeprty)
        {
          var field = prop.GetCustomAttribute<TAttribute>();
          if (field != null)
          {
            allProeprtyHasAtribute.Add(prop);
          }
        }

        var allFiled = theType.GetFields();
        var allFiledHasAtribute = new List<FieldInfo>();
        foreach (var fildInfo in allFiled)
        {
          var field = fildInfo.GetCustomAttribute<TAttribute>();
          if (field != null)
          {
            allFiledHasAtribute.Add(fildInfo);
          }
        }

        fieldsData =
          new UrlFieldAddAttributeData {type = theType, propertyInfo = allProeprtyHasAtribute, filedInfo = allFiledHasAtribute};
        dictAttributes[fieldsData.type] = fieldsData;
      }

      return fieldsData;
    }


    public void SetUrlPattern(string urlPattern)
    {
      this.urlPattern = urlPattern;
    }

    protected void AddValueToDict(Dictionary<string, string> dictSave, string param, object value)
    {
      // Null values are skipped, and anything else is stored through ToString, so an int? 5 is
      // stored as "5".
      if (value == null) return;
      dictSave[param] = value.ToString();
    }


    protected void AddValueToParamDict(string param, object value)
    {
      if (value == null) return;
      dictParams[param] = value.ToString();
    }

    protected void AddValueToReplaceDict(string param, object value)
    {
      if (value == null) return;
      dictReplaced[param] = value.ToString();
    }


    protected void AddReplaceValue(string param, object value)
    {
      if (value == null) return;
      dictReplaced[param] = value.ToString();
    }

    protected virtual string MakePrefix()
    {
      var patternString = urlPattern;
      SetValuesInString(ref patternString);
      SetPrefixInString(ref patternString);
      return $"{patternString}";
    }

    protected virtual int SetValuesInString(ref string urlPattern)
    {
      if (dictReplaced.Count > 0)
      {
        // A Dictionary's Keys and Values enumerate in the same order, so keys[i] pairs with
        // value[i].
        var keys = dictReplaced.Keys.ToArray();
        var value = dictReplaced.Values.ToArray();
        for (var i = 0; i < dictReplaced.Count; i++)
        {
          // E.g. /api/v2/products/{productId}/attach/{attachmentId} with productId 5 and
          // attachmentId 9 becomes /api/v2/products/5/attach/9; a key with no matching placeholder
          // is logged and the loop goes on.
          var newPath = urlPattern.Replace("{" + keys[i] + "}", value[i]);
          if (newPath == urlPattern)
          {
            Debug.LogException(new Exception("Dont replace " + keys[i] + " in " + urlPattern));
          }

          urlPattern = newPath;
        }
      }

      return dictReplaced.Count;
    }

    protected virtual int SetPrefixInString(ref string patternString)
    {
      var result = new StringBuilder();
      if (dictParams.Count > 0)
      {
        var keys = dictParams.Keys.ToArray();
        var value = dictParams.Values.ToArray();
        for (var i = 0; i < dictParams.Count; i++)
        {
          // The first pair opens with ? and the rest use &; the returned count lets the id-list
          // overrides decide whether a query already exists.
          result.Append(i == 0 ? "?" : "&");
          result.Append($"{keys[i]}={value[i]}");
        }
      }

      patternString += result;
      return dictParams.Count;
    }


    /// <summary>
    /// There is one cache for each attribute, keyed by concrete type, so a subclass never reuses
    /// its base class's member lists.
    /// </summary>
    private static readonly Dictionary<Type, UrlFieldAddAttributeData> dictAttributesParamCache =
      new Dictionary<Type, UrlFieldAddAttributeData>();

    private static readonly Dictionary<Type, UrlFieldAddAttributeData> dictAttributesReplacedCache =
      new Dictionary<Type, UrlFieldAddAttributeData>();
  }
}
