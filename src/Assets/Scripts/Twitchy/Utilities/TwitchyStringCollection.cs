/*
 * String helpers: a linear membership test over an array and a raw UTF-16 byte copy of a string.
 */
using System;
using UnityEngine;
namespace Twitchy{
	public static class StringCollection {
		public static bool IsStringElement(string[] group, string str){
			for(int i = 0; i < group.Length; i++){
				if (str == group [i]) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Copies the char array's memory, two bytes per char in machine byte order, so "ab" yields
		/// four bytes.
		/// </summary>
		public static byte[] GetBytes(string str)
		{
			byte[] bytes = new byte[str.Length * sizeof(char)];
			System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}


	}
}
