/*
 * Stores named blobs under file names made from the MD5 hex of the name. Save encrypts with
 * CryptUtil into the persistent data folder, and Load reads and decrypts from there, returning
 * null when no file exists. SaveCache writes raw bytes to the temporary cache folder. Delete does
 * nothing when the file is missing.
 */
namespace Base.Util {
	using System.IO;

	using UnityEngine;

	public class FileManager {
		private const string KEY ="AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";
		private const string IV = "AAAAAAAAAAAAAAAAAAAAAA==";

		public FileManager () {

		}


		public static void Save(string name, byte[] bytes) {
			File.WriteAllBytes (GetPath (name), CryptUtil.Encrypt (bytes,KEY,IV));
		}
		public static void SaveCache(string name, byte[] bytes) {
			File.WriteAllBytes (GetCachePath (name), bytes);
		}

		public static byte[] Load(string name) {
			var path = GetPath (name);
			if (!File.Exists (path)) {
				return null;
			}
			return CryptUtil.Decrypt (File.ReadAllBytes( path),KEY,IV);
		}

		public static void Delete(string name) {
			var path = GetPath (name);
			if (!File.Exists (path)) {
				return;
			}
			File.Delete (path);
		}

		public static string GetPath(string name) {
			return Path.Combine (Application.persistentDataPath,CryptUtil.GetMd5String(name));
		}
		public static string GetCachePath(string name) {
			return Path.Combine (Application.temporaryCachePath,CryptUtil.GetMd5String(name));
		}
	}
}
