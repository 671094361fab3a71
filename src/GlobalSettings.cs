/*
 * Holds static app-wide strings: package identifier, store page address, version, privacy and
 * terms pages, and terms version.
 */
using UnityEngine;

public class GlobalSettings {
	public static string bundleIdentifier = "com.dorvivo.google.minilegend"; 
	public static string storeLink = "market://details?id=com.dorvivo.google.minilegend"; 
    public static string bundleVersion = "2.3.2";
    public static string privacyLink = "http://www.dorvivo.com/privacy-policy"; 
    public static string tosLink = "http://www.dorvivo.com/term-of-use"; 
    public static string tosVersion = "1.0"; 
}
