/*
 * Keeps a clock based on server time. SetNow stores a parsed server timestamp together with the
 * client's local time at that moment, and Now adds the client time elapsed since then to that
 * server time. Before any successful SetNow both fields are DateTime.MinValue, so Now equals the
 * client's own DateTime.Now.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Globalization;

namespace Game.Core.Net
{
    public class ServerDateTime
    {
        // サーバーから取得した時に設定する
        private static DateTime lastServerTime = DateTime.MinValue;
        private static DateTime lastClientTime = DateTime.MinValue;

        public static void SetNow(string s)
        {
            // An empty or unparsable string leaves the previously stored pair of times untouched.
            if (ToDateTime(s) != null)
            {
                lastServerTime = ToDateTime(s).Value;
                lastClientTime = DateTime.Now;
            }
        }

        /// <summary>
        /// For example, if the server reported 12:00:00 and 90 seconds pass on the client, Now
        /// gives 12:01:30.
        /// </summary>
        public static DateTime Now { get { return lastServerTime + (DateTime.Now - lastClientTime); } }


        /// <summary>
        /// convert datetime_string from "yyyyMMddHHmmss" to System.DateTime format
        /// </summary>
        public static DateTime? ToDateTime(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            DateTime dt;
            // Parses with the current culture and needs an exact match: a string with an extra or
            // a missing digit fails and returns null rather than throwing.
            var bResult = DateTime.TryParseExact(s, "yyyyMMddHHmmss", null, DateTimeStyles.None, out dt);
            if (bResult)
                return dt;
            else
                return null;
        }

        /// <summary>
        /// convert date_string from "yyyyMMdd" to System.DateTime format
        /// </summary>
        public static DateTime? ToDate(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            DateTime dt;
            var bResult = DateTime.TryParseExact(s, "yyyyMMdd", null, DateTimeStyles.None, out dt);
            if (bResult)
                return dt;
            else
                return null;
        }
    }
}
