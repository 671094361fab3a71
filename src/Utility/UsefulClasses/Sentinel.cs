/*
 * Wraps two functions of the native sentinel library and calls them only on Android. On other
 * platforms SetPersistentDataPath does nothing and Challenge returns "0" without calling native
 * code.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public static class Sentinel
{
	[DllImport("sentinel", CharSet = CharSet.Auto)]
	static extern IntPtr SentinelAPI_Challenge(string challenge);
	
	[DllImport("sentinel", CharSet = CharSet.Auto)]
	static extern void SentinelAPI_SetPersistentDataPath(string path);
	
	public static void SetPersistentDataPath(string path)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			SentinelAPI_SetPersistentDataPath(path);
		}
	}
	
	public static string Challenge(string challenge)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			var ptr = SentinelAPI_Challenge(challenge);
			// The native result is read as an ANSI string.
			return Marshal.PtrToStringAnsi(ptr);
		}
		
		return "0";
	}
}
