/*
 * Static string helpers: building a StreamingAssets path, replacing the first match, and
 * null-tolerant empty and equality checks.
 */
using UnityEngine;
namespace GameLoader.Utils
{
	public class StringUtils {
		public static string GetStreamingAssetsPath(string fileName)
		{
			string path = Application.streamingAssetsPath + "/" + fileName;
			if (UnityEngine.Application.platform == RuntimePlatform.Android) {
				return path;
			}
			return path = "file://" + path;
		}

		public static string ReplaceFirst(string srcString, string oldValue, string newValue, int startAt = 0) {
			// The search starts at startAt, so ReplaceFirst("a-b-c", "-", "+") gives "a+b-c". With
			// no match the input comes back unchanged.
			int index = srcString.IndexOf(oldValue, startAt);
			if (index < 0) {
				return srcString;
			}
			return srcString.Substring (0, index) + newValue + srcString.Substring (index + oldValue.Length);
		}

		public static bool isEmpty(string param)
		{
			// A string of only whitespace counts as empty.
			if (param == null || param.Trim().Length <= 0)
			{
				return true;
			}
			return false;
		}
		public static bool isEquals(string param1, string param2)
		{
			// Returns false if either value is null, even when both are null.
			if (param1 == null || param2 == null)
			{
				return false;
			}
			return param1.Equals(param2);
		}
	}
}
