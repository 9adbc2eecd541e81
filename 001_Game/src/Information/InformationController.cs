/*
 * Builds the news screen. It downloads the news list, sorts it by its sort key in descending
 * order, creates one scroll row per item and a snapping carousel for pickup items, then loads
 * banner textures. Init starts GetNewsInfo as a coroutine; the canvas is hidden on enable and
 * shown once the rows exist, before any textures arrive. Textures are looked up first in a
 * per-instance dictionary, then through TextureCache on disk, and are otherwise downloaded and
 * cached. A click stores the row's URL in the shared WebViewData and asks InformationScene to open
 * the web view.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Present.UI;
using Game.Core.Net;
using EventMenu.UI;

namespace Information {
	public class InformationController : MonoBehaviour {
		private static readonly string BATTLECATS_COLLABO_ID = "100067"; // 戦闘猫コラボのinformatino ID
		/// <summary>
		/// Minimum arena trophy count for the r2 query flag in GetUrl.
		/// </summary>
		private static readonly int ARENA2_TROPHY_NUM = 100;
		
		[SerializeField]
		private ScrollController scrollController;

		[SerializeField]
	    private ScrollRectSnap scrollRectSnap;

		[SerializeField]
		private InformationScene informationScene;

		[SerializeField]
		private Canvas canvas;

		[SerializeField]
		private float scrollWaitTime = 4;

		/// <summary>
		/// Per-instance memo of TextureCache lookups, null results included; cleared in OnDestroy.
		/// </summary>
		private Dictionary<string, Texture2D> localTexture = new Dictionary<string, Texture2D>();

		private int[] iconNumbers;

		// ピックップテクスチャの情報
		private int[] pickUpIndexs;
		/// <summary>
		/// Pickup textures, filled in news order while textures load.
		/// </summary>
		private Texture2D[] pickUpTextures;

		public void Init(){
			StartCoroutine(GetNewsInfo());
		}

		public void OnClickDetailButton(string contentPath){
			WebViewData data = UserData.GetWebViewData();
			data.url = contentPath;
			data.title = WebViewData.Title.Information;

			informationScene.OnClickDetailButton();
		}

		private void OnEnable(){
			canvas.enabled = false;
		}

		/// <summary>
		/// Gets the new info.
		/// </summary>
		/// <returns>The new info.</returns>
		private IEnumerator GetNewsInfo(){
			NewsConnection con = new NewsConnection();
			con.Connect(true);

			while(!con.isDone){
				yield return null;
			}

			// Any transport error or non-OK status ends the coroutine. A pending exception is
			// handled, or an empty one is created first if none is pending.
			if (!string.IsNullOrEmpty (con.error) || con.responseCode != HttpStatus.OK) {
				if(BaseSystem.GetException() == null){
					BaseSystem.SetException (new Exception ());
				}
				BaseSystem.HandlingException ();
				yield break;
			}

			NewsResponse response = con.GetResponse();
			
			scrollRectSnap.gameObject.SetActive(false);
			if (response != null && response.news != null) {
				NewsResponseData[] newsItems = response.news;
				
				// newsItemsをsortで降順にする
				newsItems = (from d in newsItems orderby Base.Util.StringUtil.ToInt(d.sort) descending select d).ToArray();
				
				var items = scrollController.CreateNode(newsItems.Length, newsItems.Length);
				
				// pickUp
				int pickUpCount = 0;
				WebViewData webData = UserData.GetWebViewData();
				// Rebuilt on every load as a map from news id to URL; for a duplicate id the first
				// occurrence wins.
				webData.categorys.Clear();
				for(int i = 0; i < newsItems.Length; ++i){
					var url = GetUrl(newsItems[i]);
					if (newsItems [i].flg_pickup != "0") {
						++pickUpCount;
					}
					// Items without a banner show their title as text; banner items hide the text
					// and receive a texture later.
					if(String.IsNullOrEmpty(newsItems[i].banner_path)){
						items[i].GetComponent<InformationItem>().Init(int.Parse(newsItems[i].category_id)
						               ,GetDisplayTime(newsItems[i].start_on), newsItems[i].title, url, OnClickDetailButton);
					}
					else{
						items[i].GetComponent<InformationItem>().Init(int.Parse(newsItems[i].category_id)
						               ,GetDisplayTime(newsItems[i].start_on), url, OnClickDetailButton);
					} 
					// 履歴系用のデータ
					if(!webData.categorys.ContainsKey(newsItems[i].id)){
						webData.categorys.Add(newsItems[i].id, url);
					}
				}
				pickUpTextures = new Texture2D[pickUpCount];
				RectTransform[] pickUpItems = null;
				if (pickUpCount > 0) {
					scrollRectSnap.gameObject.SetActive(true);
					// Node callback: finds the pickup whose position among the pickups equals
					// number and initialises the node with it, adding its texture if already
					// loaded.
					pickUpItems = scrollRectSnap.CreateNode (pickUpCount, pickUpCount, delegate (int number, RectTransform item) {
						int count = 0;
						for(int i = 0; i < newsItems.Length; ++i){
							if(newsItems[i].flg_pickup != "0"){
								if(count == number){
									var script = item.GetComponent<InformationItem>();
									var url = GetUrl(newsItems[i]);
									script.Init(int.Parse(newsItems[i].category_id)
									            ,GetDisplayTime(newsItems[i].start_on), url, OnClickDetailButton);
									if(pickUpTextures[count] != null){
										script.SetTexture(pickUpTextures[count]); 
									}
								}
								++count;
							}
						}
					}, null, 0, scrollWaitTime);
					pickUpIndexs = new int[pickUpItems.Length];

					int[] newsIndex = new int[pickUpCount];
					int ni = 0;
					for(int i = 0; i < newsItems.Length; ++i){						
						if(newsItems[i].flg_pickup != "0"){
							newsIndex[ni] = i;
							++ni;
						}
					}
					// Starts both indices at the carousel's current node and wraps them. Example:
					// 3 nodes, 3 pickups and current node 1 start at 2 and 2, then pair node 0
					// with pickup 0 and node 1 with pickup 1.
					int pickUpIndex = pickUpItems.Length - scrollRectSnap.CurrentNodeNumber;
					int newsIndex_num = newsIndex.Length - scrollRectSnap.CurrentNodeNumber;
					for(int n = 0; n < pickUpItems.Length; ++n){
						int tmp = newsIndex[newsIndex_num];
						var url = GetUrl(newsItems[tmp]);
						pickUpItems[pickUpIndex].GetComponent<InformationItem>().Init(int.Parse(newsItems[tmp].category_id)
						               ,GetDisplayTime(newsItems[tmp].start_on), url, OnClickDetailButton);
						pickUpIndexs[pickUpIndex] = tmp;

						pickUpIndex = (pickUpIndex + 1) % pickUpItems.Length;
						newsIndex_num = (newsIndex_num + 1) % newsIndex.Length;
					}
				}

				canvas.enabled = true;

				// Texture
				int textureCount = 0;
				for (int i = 0; i < newsItems.Length; ++i) {
					// ピックアップ
					if (pickUpCount > 0 && textureCount < pickUpTextures.Length && !String.IsNullOrEmpty (newsItems [i].pickup_banner_path)) {
						var pickUpUrl = ServerSettings.GetStorageUrl (newsItems [i].pickup_banner_path);
						pickUpTextures[textureCount] = GetTexture(pickUpUrl);
						if(pickUpTextures[textureCount] == null){
							WWW www = new WWW (pickUpUrl);

							while (!www.isDone) {
								yield return null;
							}
							if (string.IsNullOrEmpty (www.error)) {
								pickUpTextures[textureCount] = www.texture;
								TextureCache.Save(pickUpUrl, pickUpTextures[textureCount]);
							}
						}

						//　該当テクスチャ検索
						for(int j = 0; j < pickUpIndexs.Length; ++j){
							if(pickUpIndexs[j] == i){
								pickUpItems[j].GetComponent<InformationItem>().SetTexture(pickUpTextures[textureCount]);
							}
						}
						++textureCount;
					}
					// 通常
					if (!String.IsNullOrEmpty (newsItems [i].banner_path)) {
						var bannerUrl = ServerSettings.GetStorageUrl (newsItems [i].banner_path);
						Texture2D texture = null;
						texture = GetTexture(bannerUrl);
						if (texture == null) {
							WWW www = new WWW (bannerUrl);

							while (!www.isDone) {
								yield return null;
							}
							if (string.IsNullOrEmpty (www.error)) {
								texture = www.texture;
								TextureCache.Save (bannerUrl, texture);
							}
						}
						// The texture is still null here if both caches missed and the download
						// failed.
						items[i].GetComponent<InformationItem>().SetTexture(texture);
					}
				}
			} else {
				canvas.enabled = true;
			}
			
			BaseSystem.HandlingException();
		}

		/// <summary>
		/// Checks the memo first. On a miss it asks TextureCache and stores whatever comes back,
		/// even null, so later calls for the same URL skip the disk lookup.
		/// </summary>
		private Texture2D GetTexture(string textureName) {
			if(localTexture.ContainsKey(textureName)){
				return localTexture[textureName];
			}

			localTexture[textureName] = TextureCache.Get(textureName);
			return localTexture[textureName];
		}

		/// <summary>
		/// Gets the display time.
		/// </summary>
		/// <returns>The display time.</returns>
		/// <param name="time">Time.</param>
		private string GetDisplayTime(string time){
			//	時分だけにする
			time = time.Substring(0, 12);
			//  / 挿入
			time = time.Insert(4, "/");
			time = time.Insert(7, "/");
			//	スペースを挿入
			time = time.Insert(10, " ");
			//  : 挿入   
			time = time.Insert(13, ":");
			
			return time;
		}

		private void OnDestroy(){
			localTexture.Clear();
		}

		private string GetUrl(NewsResponseData data){
			var url = ServerSettings.GetStorageUrl(data.content_path);
			// Only for the collaboration news id, query flags are added from player progress: r1
			// at step 29 or above, r2 at 100 or more max arena trophies, r3 after a friend race.
			// Only r1 and r3 give "?r1=1&r3=1"; no flags add nothing.
			if(data.id == BATTLECATS_COLLABO_ID){
				var playerData = UserData.GetPlayerData();
				var queryData = new List<string>();
				if(playerData.step >= 29){
					queryData.Add("r1=1");
				}
				if(playerData.arenaMaxTrophy >= ARENA2_TROPHY_NUM){
					queryData.Add("r2=1");
				}
				if(SaveData.GetInstance().playedFriendRace){
					queryData.Add("r3=1");
				}
				var querys = string.Join("&", queryData.ToArray());
				
				if(!string.IsNullOrEmpty(querys)){
					url += "?" + querys;
				}
			}
			return url;
		}
	}
}
