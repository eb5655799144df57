/*
 * Helpers for preference keys: AddPrefix puts a fixed name and ": " before a key, while GetBool
 * and GetString ignore the key and return the given default.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Uurnog {
	public static class EditorPrefsTool {
		private const string prefix = "The Save Room";

		public static string AddPrefix(string key){
			return prefix + ": " + key;
		}

		public static bool GetBool(string key, bool defaultValue){
			return defaultValue;
		}

		public static string GetString(string key, string defaultValue){
			return defaultValue;
		}
	}
}
