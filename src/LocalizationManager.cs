/*
 * Loads one JSON language file from Resources into a static key-to-string table the first time the
 * class is used, and serves lookups from it. Translate falls back to the key itself, so a missing
 * file or entry shows the raw key; HasKey tells those two cases apart.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public static class LocalizationManager
{
    /// <summary>
    /// Maps a system language to a resource file name; both Chinese variants share one file.
    /// </summary>
    private static Dictionary<SystemLanguage, string> _systemLanguageToStorageTable;
    
    private static Dictionary<string, string> _translations;
    
    static LocalizationManager()
    {
        _systemLanguageToStorageTable = new Dictionary<SystemLanguage, string>();
        _systemLanguageToStorageTable.Add(SystemLanguage.English, "en");
        _systemLanguageToStorageTable.Add(SystemLanguage.ChineseSimplified, "chs");
        _systemLanguageToStorageTable.Add(SystemLanguage.Chinese, "chs");
        
        _translations = new Dictionary<string, string>();
        
        Debug.Log("current language = " + Application.systemLanguage);
        string langString;
        if(!_systemLanguageToStorageTable.TryGetValue(Application.systemLanguage, out langString))
        {
            langString = _systemLanguageToStorageTable[SystemLanguage.English];
        }

        langString = "chs";

        TextAsset textAsset;
        textAsset = Resources.Load("languages/" + langString) as TextAsset;
        if(textAsset != null)
        {
            try
            {
                // Each value is cast to string, so a duplicate key or a non-string value throws;
                // the exception is logged and entries added before it stay in the table.
                LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(textAsset.text);
                foreach(string key in jsonData.Keys)
                {
                    _translations.Add(key, (string)jsonData[key]);
                }
                
            }
            catch(Exception exception)
            {
                Debug.Log(exception);
            }
            finally
            {
                // Runs after success or failure, releasing the text asset once its strings are
                // copied.
                Resources.UnloadAsset(textAsset);
            }
        }
    }
 
    public static string Translate(string key)
    {
        string val;
        if(_translations.TryGetValue(key, out val))
        {
            return val;
        }
        return key;
    }

    public static bool HasKey(string key)
    {
        return _translations.ContainsKey(key);
    }
}

public sealed class MonoPInvokeCallbackAttribute : Attribute
{
   public MonoPInvokeCallbackAttribute(Type type) { }
}
