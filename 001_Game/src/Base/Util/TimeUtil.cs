/*
 * Converts between DateTime and Unix seconds with a fixed 9-hour offset. GetUnixTime reads the
 * DateTime as that local wall time and ignores its Kind, and GetDateTime adds the offset back
 * while keeping Utc Kind.
 */
using System;
using UnityEngine;

namespace Base.Util {
	public class TimeUtil {
		private static readonly double JST = 9;
		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public TimeUtil () {
		}
		//time to unixtime
		public static long GetUnixTime(DateTime dateTime) {

			return (long)(dateTime - UNIX_EPOCH.AddHours(JST)).TotalSeconds;
		}
		//unixtime to DateTime
		public static DateTime GetDateTime(long unixTime) {

			return UNIX_EPOCH.AddSeconds(unixTime).AddHours(JST);

		}

	}
}
