/*
 * A string extension that maps JSON to an object with LitJson after trimming trailing NUL
 * characters, plus a plain serializer.
 */
namespace Base.Util {
	using System;

	using LitJson;
	using UnityEngine;

	public static class JsonUtil {
		public static T ToObject<T>(this string json) {
			//文末が途中で切れると変なフィールドにマップしてしまう可能性考慮
			json = json.TrimEnd(new char[]{'\0'});
			return JsonMapper.ToObject<T>( new JsonReader(json) {
				SkipKeyNotFound = true,
				SkipTypeIsNotArray = true
			});
		}
		public static string ToJson(object obj) {
			return JsonMapper.ToJson(obj);
		}
	}
}
