/*
 * String helpers: parsers that return 0 instead of failing, a letter-and-digit shift, a null check
 * that also accepts the text "null", and a filter for typed characters.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Base.Util {
	public static class StringUtil {

		public static int ToInt(this string s) {
			int ret = 0;
			Int32.TryParse(s, out ret);
			return ret;
		}
		public static long ToLong(string s) {
			long ret = 0;
			Int64.TryParse(s, out ret);
			return ret;
		}
		public static float ToFloat(this string s) {
			float ret = 0f;
			Single.TryParse(s, out ret);
			return ret;
		}


	    public static string ToWide(this string s) {
	        // Each ASCII letter or digit is moved up by 65248 code points, so '0' (48) becomes
	        // 65296.
	        return Regex.Replace(s, @"[A-Za-z0-9]", m => ((char)(m.Value[0] + 65248)).ToString());
	    }

		public static bool IsNullOrEmpty(string s) {
			return s == null || String.IsNullOrEmpty (s) || s == "null";
		}
		public static char ChekckControlAndSurrogate(char addedChar) {
			//改行無効
			if (char.IsControl(addedChar)) {
				addedChar = '\0';
			}
			//かわいいもじ
			if (char.IsSurrogate(addedChar)) {
				addedChar = '\0';
			}
			return addedChar;

		}


	}
}
