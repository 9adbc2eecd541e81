/*
 * Picks server base URLs from the static type field, which is Type.PRD unless set, because PRD is
 * the enum's zero value. API_SERVER and STORAGE_SERVER return one host for PRD, STG and every
 * other type, and a separate host only for REV. ASSET_BUNDLE_SERVER and GetStorageUrl are both
 * built on STORAGE_SERVER, so they follow the same choice.
 */
using UnityEngine;

namespace Game.Core.Net
{
    public class ServerSettings
    {
		public static readonly string STORE_URL = "https://play.google.com/store/apps/details?id=jp.co.lannotro.hiyokorace";

        public static string API_SERVER
        {
            get
            {
                if (type == Type.PRD) {
                    return "https://api.race-app.example";
                } else if (type == Type.STG) {
					return "https://api.race-app.example";
				} else if (type == Type.REV) {
					return "https://api-cert.race-app.example";
				}
                // QA1 and DEV1 have no branch of their own and land on this default.
                return "https://api.race-app.example";
            }
        }

		public static string STORAGE_SERVER
		{
			get
			{
				if (type == Type.PRD) {
					return "https://storage.googleapis.com/lannotro-dash/JP";
				} else if (type == Type.STG) {
					return "https://storage.googleapis.com/lannotro-dash/JP";
				} else if (type == Type.REV) {
		    		return "https://storage.googleapis.com/static-dash/JP/REV";
				}
				return "https://storage.googleapis.com/lannotro-dash/JP";
			}
		}

		public static string ASSET_BUNDLE_SERVER
		{
			get
			{
				return STORAGE_SERVER + "/AssetBundle";
			}
		}

        /// <summary>
        /// Replaces every "{gcs}" in the template with STORAGE_SERVER; for example, "{gcs}/a.png"
        /// becomes STORAGE_SERVER + "/a.png". Null or empty input is returned unchanged.
        /// </summary>
        public static string GetStorageUrl(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return format;
            }

            return format.Replace("{gcs}", STORAGE_SERVER);
        }

        public enum Type
        {
            PRD = 0,
            STG = 1,
            REV = 2,
            QA1 = 3,
            DEV1 = 4
        }
        public static Type type;

        /// <summary>
        /// Maps the enum's numeric values 0 to 4 to lowercase names; any other number gives
        /// string.Empty.
        /// </summary>
        public static string GetServerName(int type)
        {
            switch(type){
                case 0: return "prd";
                case 1: return "stg";
                case 2: return "rev";
                case 3: return "qa1";
                case 4: return "dev1";
            }
            return string.Empty;
        }

        public static string GetServerName()
        {
            return GetServerName((int)type);
        }
    }
}
