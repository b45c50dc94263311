/*
 * Stores and reads shop values through ES2, each under its own tag inside one save file. GetPath
 * turns a tag into an ES2 path, and every getter checks ES2.Exists first, so a missing tag gives
 * the caller's default, or null for a string list. ShopUtil uses the three list tags to keep
 * pending purchases, their retry data and the purchase log.
 */
using UnityEngine;
using System.Collections.Generic;
using ES2Types;

public class ShopPrefsUtil {
	public const string PurchaseDataList = "pt";
	public const string RetryCountDataList = "rd";
	public const string PurchaseLogList = "pl";
	private static string pathPrefix = "savedatapd.txt?tag=";
	
	/// <summary>
	/// Example: tag "pt" with encryption gives "savedatapd.txt?tag=pt&amp;encrypt=true"; without
	/// encryption the suffix is left off.
	/// </summary>
	private static string GetPath(string tag, bool encryption){
		tag = pathPrefix + tag;
		if(encryption){
			tag = tag + "&encrypt=true";
		}
		return tag;
	}
	public static void SaveValue(string tag, object valueToSave, bool encryption = false){
		ES2.Save(valueToSave, GetPath(tag, encryption));
	}
	public static void SaveStringList(string tag, List<string> valueToSave, bool encryption = false){		
		ES2.Save(valueToSave, GetPath(tag, encryption));
	}	

	public static int GetInt(string tag, int defaultValue = 0, bool encryption = false){
		string path = GetPath(tag, encryption);
		if(ES2.Exists(path)){
			return ES2.Load<int>(path);
		}else{
			return defaultValue;
		}
	}
	public static bool GetBool(string tag, bool defaultValue = false, bool encryption = false){
		string path = GetPath(tag, encryption);
		if(ES2.Exists(path)){
			return ES2.Load<bool>(path);
		}else{
			return defaultValue;
		}
	}
	public static string GetString(string tag, string defaultValue = "", bool encryption = false){
		string path = GetPath(tag, encryption);
		if(ES2.Exists(path)){
			return ES2.Load<string>(path);
		}else{
			return defaultValue;
		}
	}
	public static List<string> GetStringList(string tag, bool encryption = false){		
		string path = GetPath(tag, encryption);
		if(ES2.Exists(path)){
			return ES2.LoadList<string>(path);
		}else{
			return null;
		}
	}
	/// <summary>
	/// Builds the path without the encryption parameter, so it checks only the plain form of the
	/// tag's path.
	/// </summary>
	public static bool HasKey(string tag){	
		tag = pathPrefix + tag;	
		return ES2.Exists(tag);
	}
}
