/*
 * Saves downloaded textures as PNG files through FileManager, keyed by URL, and keeps the list of
 * cached names in SaveData. Save keeps one file per URL with its query string ignored, replacing
 * an older entry that has the same base. Get decodes a listed file back into a texture.
 */
using UnityEngine;
using Base.Util;

namespace Information {
	/// <summary>
	/// Texture cache.
	/// </summary>
	public class TextureCache {

		/// <summary>
		/// Gets the specified textureName.
		/// </summary>
		/// <returns>The get.</returns>
		/// <param name="textureName">Texture name.</param>
		public static Texture2D Get(string textureName){

			var saveData = SaveData.GetInstance();
			
			if(saveData.cacheTextureNames.Contains(textureName)) {
				byte[] bin = FileManager.Load(textureName);
				if(bin != null){
					// LoadImage resizes this 1x1 placeholder to the image's real size.
					var texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
					texture.LoadImage(bin);
					return texture;
				}
			}
			return null;
		}

		/// <summary>
		/// Save the specified textureName and texture.
		/// </summary>
		/// <param name="textureName">Texture name.</param>
		/// <param name="texture">Texture.</param>
		public static void Save(string textureName, Texture2D texture){
			var saveData = SaveData.GetInstance();

			// A name that is already listed exactly is not written again.
			if(saveData.cacheTextureNames.Contains(textureName)) {
				return;
			}

			FileManager.Save(textureName, texture.EncodeToPNG());

			// Only the part before '?' is compared, so a new query on the same path replaces the
			// older file; the loop stops at the first match.
			string[] targetData = textureName.Split(new char[] { '?' });
			for(int i = 0; i < saveData.cacheTextureNames.Count; ++i){
				string[] cacheData = saveData.cacheTextureNames[i].Split(new char[] { '?' });
				if(targetData[0].Equals(cacheData[0])){
					FileManager.Delete(saveData.cacheTextureNames[i]);
					saveData.cacheTextureNames.Remove(saveData.cacheTextureNames[i]);
					break;
				}
			}

			saveData.cacheTextureNames.Add(textureName);
			saveData.Save();
		}

		/// <summary>
		/// Delete.
		/// </summary>
		public static void Delete(){
			var saveData = SaveData.GetInstance();
			for(int i = 0; i < saveData.cacheTextureNames.Count; ++i){
				FileManager.Delete(saveData.cacheTextureNames[i]);
			}
			saveData.cacheTextureNames.Clear();
			saveData.Save();
		}
	}
}
