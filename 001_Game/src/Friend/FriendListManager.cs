/*
 * Fetches player lists from the game server, turns each reply entry into a FRIEND_LIST_PARAM and
 * shows them as rows in a scroll view. The lists cover recommendations, ID search, follows,
 * followers, mutual follows, multiplayer member lookups and post-race players. Most setUp methods
 * record a request mode and the manager parameters, reset scroll state with showInit, then start a
 * coroutine that ends in Setup. Setup appends the entries to mParamList, sorts them, clones one
 * row per entry in createList and sets mbRequestEnd. refreshList uses the stored mode to tear down
 * and repeat the last request. The follow, unfollow and gift coroutines call the server and then
 * either reload the list or update the matching row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Game.Core.Net;
using Base.Util;
using Game;

namespace Friend
{
	public class FriendListManager : MonoBehaviour
	{
		/// <summary>
		/// Holds the arrows given to setArrow; they are copied into topArrow and bottomArrow only
		/// when Setup runs, so arrows passed after Setup take effect at the next Setup.
		/// </summary>
		private GameObject[] tmpArrow = new GameObject[2];
		/// <summary>
		/// Prefab cloned once per row in createList. Its name also chooses the arena or friend race
		/// setup branch there; changeFriendList replaces it.
		/// </summary>
		[SerializeField] private FriendList m_FriendList;
		protected GameObject topArrow;
		protected GameObject bottomArrow;
		/// <summary>
		/// Row data in display order. Setup appends to it, setSort reorders it and createList reads
		/// it by index; only close with paramClear true empties it.
		/// </summary>
		private List<FRIEND_LIST_PARAM> mParamList = new List<FRIEND_LIST_PARAM>();
		/// <summary>
		/// Last sort mode chosen. For the follow and follower modes, refreshList copies it back
		/// into mstManagerParam.sortMode so a sort picked through setSort survives a reload.
		/// </summary>
		SortMode miFollowSortMode;
		/// <summary>
		/// One row component per entry, in the same order as mParamList after sorting. It is null
		/// before the first createList and after close, which isGift and the cancel lookups check
		/// for.
		/// </summary>
		FriendList[] mFriendListInstance;
		/// <summary>
		/// Height the rows must exceed before createList leaves vertical scrolling on.
		/// </summary>
		Vector2 visibleSize;
		[SerializeField] private ScrollRect scrollView;
		Transform mParent;
		/// <summary>
		/// Entry count of the last Setup call; createList builds this many rows from the front of
		/// mParamList.
		/// </summary>
		int miListMax = 0;
		/// <summary>
		/// Dialogs, view size, sort mode and the bRefresh flag from the last setUp call;
		/// refreshList passes this value back into the matching setUp method.
		/// </summary>
		FRIEND_MANAGER_PARAM mstManagerParam;
		/// <summary>
		/// Set in Setup from the length of the incoming list; isGift loops up to it.
		/// </summary>
		public int getListNum() { return miListNum; }
		/// <summary>
		/// Only stores the arrows; Setup picks them up.
		/// </summary>
		public void setArrow(GameObject top , GameObject bottom)
		{
			tmpArrow[0] = top ;
			tmpArrow[1] = bottom ;

		}

		// ギフトがあるかどうか
		public bool isGift()
		{
			// No rows exist before the first createList or after close.
			if( mFriendListInstance == null ){
				return false ;
			}
			// Returns true at the first row that reports a gift.
			for( int i = 0; i < getListNum(); i++ ){
				if( mFriendListInstance[i].isGift() ){
					return true ;
				}
			}
			return false ;
		}

		// 他プレイヤー情報要求（フレンドID検索）
		enum REQUEST_MODE
		{
			/// <summary>
			/// Chooses which request refreshList repeats; setUpMutualFollow also stores
			/// MODE_FOLLOW.
			/// </summary>
			MODE_RECOMMEND,
			MODE_ID_SEACH,
			MODE_FOLLOWER,
			MODE_FOLLOW,
			MODE_MULTI_MEMBER,
		}	
		/// <summary>
		/// Set by setUpIdSearch, setUpMultiMember, setUpFollow, setUpFollower, setUpMutualFollow
		/// and setUpRecmmendSearch; setUpRaceResultList leaves it unchanged.
		/// </summary>
		REQUEST_MODE mRecMode;
		/// <summary>
		/// Turning inertia off makes Update hide both arrows until Setup turns it back on for a
		/// list of more than one row. Resetting isExistMultiMember to null lets callers tell that a
		/// multi member lookup has not finished.
		/// </summary>
		void showInit()
		{
			scrollView.inertia = false;
			isExistMultiMember = null;

			if (mbIsFirst)
			{
				mbIsFirst = false;
			}
		}

		public enum SortMode
		{
			FOLLOW_SORT_MODE_NONE,
			FOLLOW_SORT_MODE_FOLLOW_TIME,   // 新しくフォローした順
			FOLLOW_SORT_MODE_LOGIN_TIME,    // 新しくログインした順
		};
		/// <summary>
		/// Default arrow positions are stored here by callers and returned unchanged.
		/// </summary>
		private Vector3 mUpArrowPos;
		private Vector3 mDownArrowPos;
		public Vector3 getUpArrowPosDefault() { return mUpArrowPos; }
		public Vector3 getDownArrowPosDefault() { return mDownArrowPos; }
		public void setUpArrowPosDefault(Vector3 pos) { mUpArrowPos = pos; }
		public void setDownArrowPosDefault(Vector3 pos) { mDownArrowPos = pos; }

		void Start()
		{
		}
		//親シーン
		BaseGameScene mParentScene = null;
		/// <summary>
		/// Stores the scene used for ID search error text and for opening the profile scene;
		/// requestProfileData does nothing while this is null. Clearing mbRequestEnd marks the list
		/// as not ready until Setup finishes.
		/// </summary>
		public void Init(BaseGameScene parentScene)
		{
			mParentScene = parentScene;

			//リストクラッシュ対策
			mbRequestEnd = false;
		}

		/// <summary>
		/// Arrows can only appear while inertia is on, which Setup sets only for lists of more than
		/// one row. ScrollRect's verticalNormalizedPosition is 1 at the top and 0 at the bottom.
		/// For example, at 0.5 both arrows show, at 0 the bottom arrow hides, and at 1 the top
		/// arrow hides.
		/// </summary>
		void Update()
		{
			if (scrollView.inertia)
			{
				if ( bottomArrow != null)
				{
					if (scrollView.verticalNormalizedPosition <= 0)
					{
						bottomArrow.SetActive(false);
					}
					else
					{
						bottomArrow.SetActive(true);
					}
				}
				if ( topArrow != null)
				{
					if (scrollView.verticalNormalizedPosition >= 1)
					{
						topArrow.SetActive(false);
					}
					else
					{
						topArrow.SetActive(true);
					}
				}

				updateArrowPos();
			}
			else
			{
				// Inertia is off for a single row, for rows too short to scroll and while a load
				// is pending after showInit, so no arrow is shown.
				if ( bottomArrow != null)
				{
					bottomArrow.SetActive(false);
				}
				if ( topArrow != null)
				{
					topArrow.SetActive(false);
				}
			}
		}

		public SortMode getSort()
		{
			return miFollowSortMode;
		}

		/// <summary>
		/// Sorts mParamList in place, newest first. For example, login ticks 300 and 500 give the
		/// 500 entry first. FOLLOW_SORT_MODE_NONE keeps the current order. List.Sort is not stable,
		/// so entries with equal keys may swap places.
		/// </summary>
		public void setSort(SortMode Mode)
		{
			miFollowSortMode = Mode;

			// ここでSortを行う
			if (miFollowSortMode == SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME)
			{
				// lJointTime is filled only by the follow and mutual follow loaders, with the
				// synthetic values built there.
				mParamList.Sort((a, b) => b.lJointTime.CompareTo(a.lJointTime));
			}
			else if (miFollowSortMode == SortMode.FOLLOW_SORT_MODE_LOGIN_TIME)
			{
				mParamList.Sort((a, b) => b.lLastLoginTime.CompareTo(a.lLastLoginTime));
			}
		}
		public void updateArrowPos()
		{
		}

		/// <summary>
		/// Entry point for every loader. It configures the scroll view, tags and appends the
		/// entries, sorts them, builds the rows, adopts the arrows and finally sets mbRequestEnd.
		/// mParamList must already be empty; refreshList ensures this by calling close first.
		/// </summary>
		public void Setup(ref FRIEND_LIST_PARAM[] list, Vector2 sizeDelta, SortMode sortMode = SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME)
		{
			// An empty list takes the multi-row branch, but createList then sums a height of 0,
			// which is below any positive visible height, so scrolling is turned back off there.
			miListMax = list.Length;
			visibleSize = sizeDelta;
			// A single row is clamped with no inertia, so it cannot be flung, and Update keeps
			// both arrows hidden.
			if (miListMax == 1)
			{
				mParent = scrollView.content.transform;
				scrollView.GetComponent<RectTransform>().sizeDelta = visibleSize;
				scrollView.inertia = false;
				scrollView.movementType = ScrollRect.MovementType.Clamped;
			}
			else
			{
				mParent = scrollView.content.transform;
				scrollView.GetComponent<RectTransform>().sizeDelta = visibleSize;
				scrollView.inertia = true;
				scrollView.movementType = ScrollRect.MovementType.Elastic;
				updateArrowPos();
			}

			for (int i = 0; i < miListMax; i++)
			{
				// iID is the entry's position in the incoming array before sorting; followCancel
				// and followerCancel find rows through it with getID.
				list[i].iID = i;
				list[i].FriendManagerInstance = this;

				// Appends rather than replaces, so entries left from an earlier Setup would stay
				// in front of the new ones.
				mParamList.Add(list[i]);
			}

			miListNum = list.Length;

			// ここでソートします
			setSort(sortMode);

			// Rows are built after sorting, so they appear in sorted order.
			createList();

			topArrow = tmpArrow[0];
			bottomArrow = tmpArrow[1];

			// Arrows start hidden whatever the row count; Update shows them on the next frame when
			// inertia is on.
			if( ( topArrow != null) && ( bottomArrow != null )){
				// 最初非表示
				if (miListMax == 1)
				{
					topArrow.SetActive(false);
					bottomArrow.SetActive(false);
				}
				else
				{
					topArrow.SetActive(false);
					bottomArrow.SetActive(false);
				}
			}

			//リストクラッシュ対策
			mbRequestEnd = true;
		}

		/// <summary>
		/// Clones a row per entry under mParent and pushes each one down by the heights of the rows
		/// above it, summing those heights. If the total does not reach the visible height,
		/// scrolling is turned off. mParent and miListMax come from Setup, so Setup must have run
		/// at least once. The old rows must already be destroyed by close, because the array is
		/// replaced here.
		/// </summary>
		public void createList()
		{
			// わける必要があるのは内部データと表示を別個に管理するため
			int i;
			int iMax = miListMax;
			float fListHeightArea = 0;
			mFriendListInstance = new FriendList[iMax];
			// The content stays Unrestricted until SetTopPosition runs, which switches it to
			// Elastic only if vertical scrolling is still on.
			scrollView.movementType = ScrollRect.MovementType.Unrestricted;
			for (i = 0; i < miListMax; i++)
			{
				mFriendListInstance[i] = Utility.CreateGameObject(m_FriendList.gameObject, mParent).GetComponent<FriendList>();
				FRIEND_LIST_PARAM stParam = mParamList[i];

				//ﾊﾞﾄﾙ後フレンドが来た時の処理
				if (m_FriendList.GetComponent<FriendList>().name.Contains("Arena")
					&& !m_FriendList.GetComponent<FriendList>().name.Contains("Result"))
				{
					ArenaFriendList kArenaFriendList = (ArenaFriendList)mFriendListInstance[i];
					kArenaFriendList.SetupArenaInfo(mParamList[i]);
				}
				else if (m_FriendList.GetComponent<FriendList>().name.Contains("FriendRaceFriendList"))
				{
					FriendRaceInviteFriendList friendRaceInviteFriendList = (FriendRaceInviteFriendList)mFriendListInstance[i];
					friendRaceInviteFriendList.SetupFriendRaceInfo(mParamList[i].iArenaRank, mParamList[i].iTrophyPoint, mParamList[i].iLearderCharaLv);
					mFriendListInstance[i].gameObject.SetActive(true);
				}

				// Generic row setup runs for every row, after any type-specific setup.
				mFriendListInstance[i].Setup(ref stParam);
				Vector3 position = mFriendListInstance[i].gameObject.transform.position;
				Vector2 size = mFriendListInstance[i].GetComponent<RectTransform>().sizeDelta;
				// For example, with rows 120 high, the row at i = 2 is moved 240 below the spot
				// where it was created.
				position.y -= i * size.y;

				fListHeightArea += size.y;
				mFriendListInstance[i].gameObject.transform.position = position;
				
			}
			// For example, three rows of 120 sum to 360. Against a visible height of 500,
			// scrolling and both arrows are turned off; against 300, the list stays scrollable.
			if (fListHeightArea < visibleSize.y)
			{
				scrollView.inertia = false;
				if (topArrow != null)
				{
					topArrow.SetActive(false);
				}
				if (bottomArrow != null)
				{
					bottomArrow.SetActive(false);
				}
				// With vertical off, SetTopPosition also leaves the movement type Unrestricted.
				scrollView.vertical = false;
				
			}
			// The reset runs as a coroutine so it happens after the current frame, once the new
			// rows exist.
			BaseSystem.StartCoroutineStatic(SetTopPosition());
		}

		IEnumerator SetTopPosition()
		{
			yield return new WaitForEndOfFrame();

			// Puts the content's anchored y at 0 so the first row is at the top; x is passed as
			// float.NaN. The as cast yields null if mParent is not a RectTransform.
			Utility.SetAnchoredPosition(mParent as RectTransform, float.NaN, 0);

			if (scrollView.vertical)
			{
				scrollView.movementType = ScrollRect.MovementType.Elastic;
			}
		}

		/// <summary>
		/// Re-sorts without a server request. close(false) destroys the rows but keeps mParamList,
		/// then the list is sorted and rebuilt using miListMax from the last Setup.
		/// </summary>
		public void sortAndCreate(SortMode eMode)
		{
			close(false);
			setSort(eMode);
			createList();
		}

		/// <summary>
		/// Unity's Destroy removes the rows at the end of the frame. The default paramClear of true
		/// empties mParamList so the next Setup starts from nothing.
		/// </summary>
		public void close(bool paramClear = true)
		{
			if( mFriendListInstance != null )
			{
				for (int i = 0; i < mFriendListInstance.Length; i++)
				{
					Destroy(mFriendListInstance[i].gameObject);
				}
				mFriendListInstance = null;
			}

			if (paramClear)
			{
				mParamList.Clear();
			}
			// Arrows are hidden only when both have been assigned.
			if( topArrow != null && bottomArrow != null ){
				// 最初非表示
				topArrow.gameObject.SetActive(false);
				bottomArrow.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Sends a gift request for memberID, or for "0" when started by sendAllGift. On success it
		/// fills the gift dialog, if there is one, and then reloads the list. On failure it records
		/// a generic exception only when none is pending, then hands it to
		/// BaseSystem.HandlingException.
		/// </summary>
		private IEnumerator requestAllGift( string memberID )
		{
			var con = new FollowSendConnection( memberID ) ;
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				if ( mstManagerParam.GiftDialogInstance != null )
				{
					GiftDialog.FRIEND_GIFT_DIALOG_PARAM stParam = new GiftDialog.FRIEND_GIFT_DIALOG_PARAM() ;

					var g = response.gifts ;

					var me = g.me ;
					var follow = g.follow ;
					var cross = g.cross ;

					// The reply's follow part becomes the sent item, me the received item and
					// cross the bonus. If the received count is 0, no dialog is set up, but the
					// list is still reloaded. int.Parse throws FormatException on text that is not
					// numeric.
					if( int.Parse( me.item_num ) != 0 )
					{
						stParam.iSendItemID  = int.Parse( follow.item_id ) ;
						stParam.iSendItemNum = int.Parse( follow.item_num ) ;
						stParam.stSendItemName = response.items[ follow.item_id ].name ;
						
						// Reports the sent item count as an analytics event, in a coroutine on
						// this object.
						StartCoroutine( Analytics.TrackEvent(Analytics.FRIEND, "2", stParam.iSendItemNum) ) ;

						stParam.iGetItemID  = int.Parse( me.item_id ) ;
						stParam.iGetItemNum = int.Parse( me.item_num ) ;
						stParam.stGetItemName = response.items[ me.item_id ].name ;

						stParam.bFllowBonus = false ;

						// The bonus fields are filled only when the cross count is above 0;
						// otherwise bFllowBonus stays false.
						if( int.Parse( cross.item_num ) > 0 )
						{
							stParam.bFllowBonus = true ;
							stParam.iBonusItemID  = int.Parse( cross.item_id ) ;
							stParam.iBonusNum = int.Parse( cross.item_num ) ;
							stParam.stBonusItemName = response.items[ cross.item_id ].name ;
							
						}

						mstManagerParam.GiftDialogInstance.Setup(stParam);

					}
				}

				refreshList();
			}
			else
			{
				// Keeps any exception that was already recorded instead of overwriting it with a
				// generic one.
				if ( BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}

		}

		public void requestGift(string memberID )
		{
			StartCoroutine( requestAllGift( memberID ) ) ;
		}

		/// <summary>
		/// Uses "0" as the member ID for the request.
		/// </summary>
		public void sendAllGift()
		{
			StartCoroutine( requestAllGift( "0" ) ) ;
		}

		/// <summary>
		/// Calls followCancel on the first row whose iID matches. The iID is the entry's position
		/// in the array given to Setup, not its sorted position. Nothing happens when no rows exist
		/// or none matches.
		/// </summary>
		public void followCancel(int ID)
		{
			if (mFriendListInstance != null)
			{
				for (int i = 0; i < mFriendListInstance.Length; i++)
				{
					if (mFriendListInstance[i].getID() == ID)
					{
						mFriendListInstance[i].followCancel();
						return;
					}
				}
			}
		}
		/// <summary>
		/// Same lookup as followCancel, calling the row's followerCancel instead.
		/// </summary>
		public void followerCancel(int ID)
		{
			if (mFriendListInstance != null)
			{
				for (int i = 0; i < mFriendListInstance.Length; i++)
				{
					if (mFriendListInstance[i].getID() == ID)
					{
						mFriendListInstance[i].followerCancel();
						return;
					}
				}
			}
		}
		/// <summary>
		/// False from Init until Setup completes, or until a mutual follow reply with no list
		/// arrives. The field comment says touch handling waits on this.
		/// </summary>
		public bool isRequestEnd()
		{
			return mbRequestEnd;
		}

		/// <summary>
		/// Requests one player by search text. On success it builds a one-entry list and passes it
		/// to Setup. On failure the checks run in order: own ID gives an error text, a null reply
		/// raises an exception, "not found member" gives a text, "invalid parameters" ends
		/// silently, and anything else raises an exception.
		/// </summary>
		private IEnumerator GetIdSearchInfo( string search )
		{
			var con = new FollowSearchConnection(search);
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				FRIEND_LIST_PARAM[] stList = new FRIEND_LIST_PARAM[1];
				FollowResponseData data = response.other;
				// A successful reply without player data builds nothing and never calls Setup.
				if (data != null)
				{

					stList[0] = new FRIEND_LIST_PARAM();
					stList[0].stUserID = data.id; // 相性ID検索で使われる

					// An empty master ID gives 0; a non-empty one must be numeric for int.Parse.
					if (data.leader_character_master_id != string.Empty)
					{
						int charaIDInt = int.Parse(data.leader_character_master_id);
						stList[0].iCharaID = charaIDInt;
					}
					else
					{
						stList[0].iCharaID = 0;
					}

					// A non-zero appearance ID replaces the leader master ID. For example, leader
					// "105" with appearance "2051" gives 2051, while appearance "0" keeps 105.
					if (data.appearance_character_id != null && data.appearance_character_id != "0")
					{
						int charaIDInt = int.Parse(data.appearance_character_id);
						stList[0].iCharaID = charaIDInt;
					}
					stList[0].iRank = int.Parse(data.rank);
					stList[0].stComment = data.message;
					stList[0].stName = data.nickname;
					// ここでフォロー状態確認必要
					stList[0].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_NONE;
					stList[0].bShowGiftBtn = false;
					stList[0].FollowCancellDialogInstance = mstManagerParam.FollowCancellDialogInstance;
					stList[0].FollowerCancelDialogInstance = mstManagerParam.FollowerCancelDialogInstance;
					stList[0].FollowErrorDialogInstance = mstManagerParam.FollowErrorDialogInstance;
					stList[0].bIsShowFollowCancelBtn = mstManagerParam.bIsShowFollowCancelBtn;

					stList[0].bIsShowFollowerCancelBtn = false;
					stList[0].stLastLoginTime = data.last_accessed_on;

					// Both flags 1 gives mutual, only is_follow gives follow, and only is_follower
					// gives follower. With neither, the NONE value set above stays.
					if (int.Parse(data.is_follow) == 1 && int.Parse(data.is_follower) == 1)
					{
						stList[0].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_MUTUAL;
					}
					else if (int.Parse(data.is_follow) == 1)
					{
						stList[0].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOW;
					}
					else if (int.Parse(data.is_follower) == 1)
					{
						stList[0].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOWER;
					}
					// Every entry gets the reply's whole characters map.
					stList[0].LeaderMasterData = response.characters;

					Vector2 size = mstManagerParam.sizeDelta;
					Setup(ref stList, size, mstManagerParam.sortMode);
				}
			}
			else if (search == UserData.GetPlayerData().rid)
			{
				FriendScene parentscene = mParentScene as FriendScene;
				// This needs the scene passed to Init to be a FriendScene.
				parentscene.setErrorText("自分のIDです。フレンドのプレイヤーIDを入力してください。");
			}
			else if (response == null)
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
			else if (response.message == "not found member")
			{
				FriendScene parentscene = mParentScene as FriendScene;
				parentscene.setErrorText("該当するフレンドが見つかりません。");
			}
			else if (response.message == "invalid parameters")
			{
				// Ends without error text or exception.
				yield break;
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
		}
		/// <summary>
		/// The search text is kept in mSearchID so refreshList can repeat the same search.
		/// </summary>
		public void setUpIdSearch(ref FRIEND_MANAGER_PARAM param, string search)
		{
			mRecMode = REQUEST_MODE.MODE_ID_SEACH;
			showInit();
			mstManagerParam = param;
			mSearchID = search;
			StartCoroutine(GetIdSearchInfo(mSearchID));
		}

		/// <summary>
		/// MultiMemberを取得し、それをフレンドバトルのメンバー選択に利用
		/// </summary>
		/// <returns></returns>
		private IEnumerator GetMultiMemberInfo(List<string> memberIds)
		{
			// Looks up members one at a time, each request waiting for the one before. A member
			// whose request fails, or whose reply has no data, is skipped. If a failure finds an
			// exception already recorded, the coroutine hands it off and stops without calling
			// Setup, so isExistMultiMember stays null. For example, with three IDs where the
			// second has no data, two rows are built and isExistMultiMember becomes true.
			int length = memberIds.Count;

			List<FRIEND_LIST_PARAM> friendlist = new List<FRIEND_LIST_PARAM>();

			for ( int i = 0; i < length; i++ )
			{
				var con = new FollowSearchConnection(memberIds[i]);
				con.Connect(true);

				while (!con.isDone)
					yield return null;

				var response = con.GetResponse();

				if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
				{
					FollowResponseData data = response.other;
					if (data != null)
					{
						friendlist.Add(new FRIEND_LIST_PARAM());
						// Count after Add, so Length - 1 indexes the entry just added.
						int Length = friendlist.Count; // 最後のデータ位置を取得

						friendlist[Length - 1].stUserID = data.id; // 相性ID検索で使われる

						if (data.leader_character_master_id != string.Empty)
						{
							int charaIDInt = int.Parse(data.leader_character_master_id);
							friendlist[Length - 1].iCharaID = charaIDInt;
						}
						else
						{
							friendlist[Length - 1].iCharaID = 0;
						}

						if ((data.appearance_character_id != null) && (data.appearance_character_id != "0"))
						{
							int charaIDInt = int.Parse(data.appearance_character_id);
							friendlist[Length - 1].iCharaID = charaIDInt;
						}
						friendlist[Length - 1].iRank = int.Parse(data.rank);
						friendlist[Length - 1].stComment = data.message;
						friendlist[Length - 1].stName = data.nickname;
						// ここでフォロー状態確認必要
						friendlist[Length - 1].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_NONE;
						friendlist[Length - 1].bShowGiftBtn = false;
						friendlist[Length - 1].FollowCancellDialogInstance = mstManagerParam.FollowCancellDialogInstance;
						friendlist[Length - 1].FollowerCancelDialogInstance = mstManagerParam.FollowerCancelDialogInstance;
						friendlist[Length - 1].FollowErrorDialogInstance = mstManagerParam.FollowErrorDialogInstance;
						friendlist[Length - 1].bIsShowFollowCancelBtn = mstManagerParam.bIsShowFollowCancelBtn;

						friendlist[Length - 1].bIsShowFollowerCancelBtn = false;
						friendlist[Length - 1].stLastLoginTime = data.last_accessed_on;

						if ((int.Parse(data.is_follow) == 1) && (int.Parse(data.is_follower) == 1))
						{
							friendlist[Length - 1].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_MUTUAL;
						}
						else if (int.Parse(data.is_follow) == 1)
						{
							friendlist[Length - 1].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOW;
						}
						else if (int.Parse(data.is_follower) == 1)
						{
							friendlist[Length - 1].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOWER;
						}
						friendlist[Length - 1].LeaderMasterData = response.characters;
					}
				}
				else
				{
					// A failure with no recorded exception only skips this member.
					if (BaseSystem.GetException() != null)
					{
						BaseSystem.HandlingException();
						yield break;
					}
				}
			}

			// Setup runs even with no entries, giving an empty list.
			FRIEND_LIST_PARAM[] paramList = friendlist.ToArray();
			Setup(ref paramList, mstManagerParam.sizeDelta, mstManagerParam.sortMode);
			// Set after Setup, so a non-null value means the rows are built; it is false when
			// every member was skipped.
			isExistMultiMember =(paramList.Length > 0);
		}

		/// <summary>
		/// The IDs are copied to an array before Clear because refreshList passes
		/// mMultiMemberIDList itself, which Clear would empty before it could be copied back.
		/// </summary>
		public void setUpMultiMember(ref FRIEND_MANAGER_PARAM param, List<string> memberIds)
		{
			string[] ids = memberIds.ToArray();
			mMultiMemberIDList.Clear();
			mRecMode = REQUEST_MODE.MODE_MULTI_MEMBER;
			showInit();
			mstManagerParam = param;
			for (int i = 0; i < ids.Length; i++)
			{
				mMultiMemberIDList.Add(ids[i]);
			}
			StartCoroutine(GetMultiMemberInfo(mMultiMemberIDList));
		}

		/// <summary>
		/// Loads the follow list. Each entry gets profile fields, a three-slot team, mutual or
		/// follow state, a new flag, dialogs, time strings and sort keys; then Setup runs. An empty
		/// follows array gives an empty list.
		/// </summary>
		private IEnumerator GetFollowListInfo()
		{
			var con = new FollowsConnection();
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				int num = response.follows.Length ;
				FRIEND_LIST_PARAM[] stList = new FRIEND_LIST_PARAM[num];

				for( int i = 0; i < num; i++ )
				{
					stList[i] = new FRIEND_LIST_PARAM();
					FollowResponseData data = response.follows[i];

					if (data.leader_character_master_id != string.Empty)
					{
						int charaIDInt = int.Parse(data.leader_character_master_id);
						stList[i].iCharaID = charaIDInt;
					}
					else
					{
						stList[i].iCharaID = 0;
					}

					if (data.appearance_character_id != null && data.appearance_character_id != "0")
					{
						int charaIDInt = int.Parse(data.appearance_character_id);
						stList[i].iCharaID = charaIDInt;
					}
					stList[i].iRank = int.Parse(data.rank);
					stList[i].stComment = data.message;
					stList[i].stName = data.nickname;
					stList[i].iArenaRank = int.Parse(data.arena_rank);
					stList[i].iTrophyPoint = int.Parse(data.trophy);
					stList[i].iLearderCharaLv = int.Parse(data.leader_character_level);

					stList[i].teamCharaMasterId[0] = StringUtil.ToInt(data.character1_master_id);	//チームキャラマスターID 1
					stList[i].teamCharaId[0] = StringUtil.ToInt(data.character1_appearance_character_id);	//チームキャラID 1
					stList[i].teamCharaLevel[0] = StringUtil.ToInt(data.character1_level);	//チームキャラレベル 1
					stList[i].teamCharaMasterId[1] = StringUtil.ToInt(data.character2_master_id);	//チームキャラマスターID 2
					stList[i].teamCharaId[1] = StringUtil.ToInt(data.character2_appearance_character_id);	//チームキャラID 2
					stList[i].teamCharaLevel[1] = StringUtil.ToInt(data.character2_level);	//チームキャラレベル 2
					stList[i].teamCharaMasterId[2] = StringUtil.ToInt(data.character3_master_id);	//チームキャラマスターID 3
					stList[i].teamCharaId[2] = StringUtil.ToInt(data.character3_appearance_character_id);	//チームキャラID 3
					stList[i].teamCharaLevel[2] = StringUtil.ToInt(data.character3_level);	//チームキャラレベル 3
					var leaderMasterCharaId = StringUtil.ToInt(data.leader_character_master_id);	//チームリーダーマスターID

					// Fills each team slot. An appearance ID of 0 falls back to the master ID. A
					// slot whose master ID equals the leader's sets teamLeaderIndex, and a later
					// match wins. For example, appearances (0, 2051, 0) with masters (101, 205,
					// 330) and leader 205 give IDs (101, 2051, 330) and a leader index of 1.
					for (int j = 0; j < stList[i].teamCharaId.Length; j++)
					{
						if (stList[i].teamCharaId[j] == 0)
						{
							stList[i].teamCharaId[j] = stList[i].teamCharaMasterId[j];
						}
						if (stList[i].teamCharaMasterId[j] == leaderMasterCharaId)
						{
							stList[i].teamLeaderIndex = j;
						}
						// The characters map is keyed by master ID as a string; when the entry is
						// null, rarity, attribute and weight keep their prior values.
						var masterChara = response.characters[stList[i].teamCharaMasterId[j].ToString()];
						if (masterChara != null)
						{
							stList[i].teamCharaRarity[j] = StringUtil.ToInt(masterChara.reality);
							stList[i].teamCharaAttribute[j] = CharacterMaster.GetAttribute(masterChara.element);
							stList[i].teamCharaWeight[j] = StringUtil.ToInt(masterChara.weight_class);
						}
					}

					// is_cross 1 marks a mutual follow; any other number means a one-way follow.
					int isCross = int.Parse(data.is_cross);
					if (isCross == 1)
					{
						stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_MUTUAL;
					}
					else
					{
						stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOW;
					}

					// ここを"1"に変えないと見れない
					if (int.Parse(data.flg_new) == 1)
					{
						stList[i].bNew = true;
					}
					else
					{
						stList[i].bNew = false;
					}

					stList[i].GiftDialogInstance = mstManagerParam.GiftDialogInstance;
					stList[i].FollowCancellDialogInstance = mstManagerParam.FollowCancellDialogInstance;
					stList[i].FollowerCancelDialogInstance = mstManagerParam.FollowerCancelDialogInstance;
					stList[i].FollowErrorDialogInstance = mstManagerParam.FollowErrorDialogInstance;
					stList[i].bIsShowFollowCancelBtn = mstManagerParam.bIsShowFollowCancelBtn;

					stList[i].bIsShowFollowerCancelBtn = false;

					stList[i].stUserID = data.id; // 相性ID検索で使われる
					stList[i].stNextGiftTime = data.next_present_on;
					stList[i].stLastLoginTime = data.last_accessed_on;
					stList[i].stFollowTime = data.created_on;

					stList[i].LeaderMasterData = response.characters;

					// Sortで使うために並びを逆順に変えます。
					// その後でSortするので関係なくなるが・・・
					DateTime Nowdate = ServerDateTime.Now.ToLocalTime();
					long uniqueNumber = Nowdate.Ticks;

					uniqueNumber -= 3000000000 * (num - i);

					stList[i].lJointTime = uniqueNumber;

					// 最終ログイン
					DateTime? RealLastLogindate = ServerDateTime.ToDateTime(data.last_accessed_on);
					if (RealLastLogindate.HasValue)
					{
						stList[i].lLastLoginTime = RealLastLogindate.Value.Ticks;
					}

				}

				this.Setup(ref stList, mstManagerParam.sizeDelta, mstManagerParam.sortMode);

			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}

		}

		/// <summary>
		/// The sort mode is stored before the request so refreshList and sorting use it.
		/// </summary>
		public void setUpFollow(ref FRIEND_MANAGER_PARAM param)
		{
			miFollowSortMode = param.sortMode;
			mRecMode = REQUEST_MODE.MODE_FOLLOW;
			showInit();
			mstManagerParam = param;
			StartCoroutine(GetFollowListInfo());
		}

		/// <summary>
		/// Loads followers. Unlike the other loaders, GetResponse is read only after the status
		/// check passes.
		/// </summary>
		private IEnumerator GetFollowerListInfo()
		{
			var con = new FollowersConnection();
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				var response = con.GetResponse();
				int num = response.followers.Length ;
				FRIEND_LIST_PARAM[] stList = new FRIEND_LIST_PARAM[num];

				for( int i = 0; i < num; i++ )
				{
					stList[i] = new FRIEND_LIST_PARAM();
					FollowersResponseData data = response.followers[i];

					if (data.leader_character_master_id != string.Empty)
					{
						int charaIDInt = int.Parse(data.leader_character_master_id);
						stList[i].iCharaID = charaIDInt;
					}
					else
					{
						stList[i].iCharaID = 0;
					}

					if (data.appearance_character_id != null && data.appearance_character_id != "0")
					{
						int charaIDInt = int.Parse(data.appearance_character_id);
						stList[i].iCharaID = charaIDInt;
					}

					stList[i].iRank = int.Parse(data.rank);
					stList[i].stComment = data.message;
					stList[i].stName = data.nickname;
					// Provisional; the is_cross check below sets the final state.
					stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOWER;
					// Every follower row gets the gift image flag.
					stList[i].bShowGiftImage = true;

					// ここを"1"に変えないと見れない
					if (int.Parse(data.flg_new) == 1)
					{
						stList[i].bNew = true;
					}
					else
					{
						stList[i].bNew = false;
					}

					// 相互の人がうまく取れるかチェック
					int isCross = int.Parse(data.is_cross);
					if (isCross == 1)
					{
						stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_MUTUAL;
					}
					else
					{
						stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOWER;
					}

					stList[i].bShowGiftBtn = false;
					stList[i].stNextGiftTime = data.next_present_on;
					stList[i].stLastLoginTime = data.last_accessed_on;
					stList[i].stFollowTime = data.created_on;
					stList[i].FollowCancellDialogInstance = mstManagerParam.FollowCancellDialogInstance;
					stList[i].FollowerCancelDialogInstance = mstManagerParam.FollowerCancelDialogInstance;
					stList[i].FollowErrorDialogInstance = mstManagerParam.FollowErrorDialogInstance;
					stList[i].bIsShowFollowCancelBtn = mstManagerParam.bIsShowFollowCancelBtn;

					stList[i].stUserID = data.id; // 相性ID検索で使われる
					stList[i].LeaderMasterData = response.characters;


					// 最終ログイン
					DateTime? RealLastLogindate = ServerDateTime.ToDateTime(data.last_accessed_on);
					if (RealLastLogindate.HasValue)
					{
						stList[i].lLastLoginTime = RealLastLogindate.Value.Ticks;
					}

				}

				// Setup builds and sorts the rows. sortAndCreate then destroys them with
				// close(false), sorts mParamList again and rebuilds the rows from it.
				this.Setup(ref stList, mstManagerParam.sizeDelta, mstManagerParam.sortMode);
				sortAndCreate(mstManagerParam.sortMode);
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
		}
		public void setUpFollower(ref FRIEND_MANAGER_PARAM param)
		{
			miFollowSortMode = param.sortMode;
			mRecMode = REQUEST_MODE.MODE_FOLLOWER;
			showInit();
			mstManagerParam = param;
			StartCoroutine(GetFollowerListInfo());
		}

		/// <summary>
		/// Loads mutual followers from a keyed map, in the map's enumeration order. Counter i gives
		/// each entry its position for the synthetic join time, as in the follow loader.
		/// </summary>
		private IEnumerator GetMutualFollowListInfo()
		{
			int i = 0;

			var con = new MutualFollowerConnection();
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				// A missing map sets mbRequestEnd and ends without calling Setup, so this request
				// builds no rows.
				if ( null == response.mutual_followers )
				{
					mbRequestEnd = true;
					yield break;
				}

				int num = response.mutual_followers.Count;

				List<FRIEND_LIST_PARAM> friendlist = new List<FRIEND_LIST_PARAM>();
				foreach ( var key in response.mutual_followers.Keys )
				{
					FollowersResponseData data = response.mutual_followers[key];

					FRIEND_LIST_PARAM temp = new FRIEND_LIST_PARAM();

					if (data.leader_character_master_id != string.Empty)
					{
						int charaIDInt = int.Parse(data.leader_character_master_id);
						temp.iCharaID = charaIDInt;
					}
					else
					{
						temp.iCharaID = 0;
					}

					if (data.appearance_character_id != null && data.appearance_character_id != "0")
					{
						int charaIDInt = int.Parse(data.appearance_character_id);
						temp.iCharaID = charaIDInt;
					}

					temp.iRank = int.Parse(data.rank);
					temp.stComment = data.message;
					temp.stName = data.nickname;
					temp.iArenaRank = int.Parse(data.arena_rank);
					temp.iTrophyPoint = int.Parse(data.trophy);
					temp.iLearderCharaLv = int.Parse(data.leader_character_level);

					// Every entry from this reply is marked mutual.
					temp.eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_MUTUAL;

					temp.bNew = false;

					temp.GiftDialogInstance = mstManagerParam.GiftDialogInstance;
					temp.FollowCancellDialogInstance = mstManagerParam.FollowCancellDialogInstance;
					temp.FollowerCancelDialogInstance = mstManagerParam.FollowerCancelDialogInstance;
					temp.FollowErrorDialogInstance = mstManagerParam.FollowErrorDialogInstance;
					temp.bIsShowFollowCancelBtn = mstManagerParam.bIsShowFollowCancelBtn;

					temp.bIsShowFollowerCancelBtn = false;

					temp.stUserID = data.id; // 相性ID検索で使われる
					temp.stNextGiftTime = data.next_present_on;
					temp.stLastLoginTime = data.last_accessed_on;
					temp.stFollowTime = data.created_on;

					temp.LeaderMasterData = response.characters;

					// Sortで使うために並びを逆順に変えます。
					// その後でSortするので関係なくなるが・・・
					DateTime Nowdate = ServerDateTime.Now.ToLocalTime();
					long uniqueNumber = Nowdate.Ticks;

					// Same formula as the follow loader: with num = 2, the first entry gets now -
					// 6e9 ticks and the second now - 3e9.
					uniqueNumber -= 3000000000 * (num - i);

					temp.lJointTime = uniqueNumber;

					friendlist.Add(temp);
					i++;
				}


				FRIEND_LIST_PARAM[] paramList = friendlist.ToArray();
				Setup(ref paramList, mstManagerParam.sizeDelta, mstManagerParam.sortMode);
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
		}
		/// <summary>
		/// Because the mode is MODE_FOLLOW, refreshList reloads this view through setUpFollow,
		/// which requests the follow list.
		/// </summary>
		public void setUpMutualFollow(ref FRIEND_MANAGER_PARAM param)
		{
			miFollowSortMode = param.sortMode;
			mRecMode = REQUEST_MODE.MODE_FOLLOW; // ソートとかの手間がフォローと同じなので
			showInit();
			mstManagerParam = param;
			StartCoroutine(GetMutualFollowListInfo());
		}

		/// <summary>
		/// Loads recommended players. The follow state comes only from is_follower; the rows get no
		/// gift button and no sort times, only the last login string.
		/// </summary>
		private IEnumerator GetRecommendListInfo()
		{
			var con = new FollowRecommendsConnection();
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{		
				int num = response.recommends.Length ;
				FRIEND_LIST_PARAM[] stList = new FRIEND_LIST_PARAM[num];

				for( int i = 0; i < num; i++ )
				{
					stList[i] = new FRIEND_LIST_PARAM();
					FollowResponseData data = response.recommends[i];

					if (data.leader_character_master_id != string.Empty)
					{
						int charaIDInt = int.Parse(data.leader_character_master_id);
						stList[i].iCharaID = charaIDInt;
					}
					else
					{
						stList[i].iCharaID = 0;
					}

					if (data.appearance_character_id != null && data.appearance_character_id != "0")
					{
						int charaIDInt = int.Parse(data.appearance_character_id);
						stList[i].iCharaID = charaIDInt;
					}

					stList[i].stUserID = data.id; // 相性ID検索で使われる
					stList[i].iRank = int.Parse(data.rank);
					stList[i].stComment = data.message;
					stList[i].stName = data.nickname;

					// ここでフォロー状態確認必要
					if (int.Parse(data.is_follower) == 1)
					{
						stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOWER;
					}
					else
					{
						stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_NONE;
					}

					stList[i].bNew = false;
					stList[i].bShowGiftBtn = false;

					stList[i].FollowCancellDialogInstance = mstManagerParam.FollowCancellDialogInstance;
					stList[i].FollowerCancelDialogInstance = mstManagerParam.FollowerCancelDialogInstance;
					stList[i].FollowErrorDialogInstance = mstManagerParam.FollowErrorDialogInstance;
					stList[i].bIsShowFollowCancelBtn = mstManagerParam.bIsShowFollowCancelBtn;

					stList[i].bIsShowFollowerCancelBtn = false;

					stList[i].LeaderMasterData = response.characters;

					stList[i].stLastLoginTime = data.last_accessed_on;

				}

				// Uses the stored size and sort mode like the other loaders.
				Setup(ref stList, mstManagerParam.sizeDelta, mstManagerParam.sortMode);
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
		}
		public void setUpRecmmendSearch(ref FRIEND_MANAGER_PARAM param)
		{
			mRecMode = REQUEST_MODE.MODE_RECOMMEND;
			showInit();
			mstManagerParam = param;
			StartCoroutine(GetRecommendListInfo());

		}

		/// <summary>
		/// 外部からのFriendListの変更があった場合
		/// </summary>
		/// <param name="newFriendList"></param>
		public void changeFriendList(FriendList newFriendList)
		{
			// Only rows built by the next createList use the new prefab, and its name decides
			// their setup branch.
			m_FriendList = newFriendList;
		}

		/// <summary>
		/// Builds rows from the given players without a server request. It does not change
		/// mRecMode, so refreshList repeats whichever request mode was set before.
		/// </summary>
		public void setUpRaceResultList(ref FRIEND_MANAGER_PARAM param, ArenaStartResponse.OtherPlayerInfo[] not_follow_members)
		{
			int i, length;

			PlayersResult[] arenaList = RaceResultData.GetData().playersResults;

			length = arenaList.Length;

			showInit();
			mstManagerParam = param;

			length = not_follow_members.Length;
			FRIEND_LIST_PARAM[] stList = new FRIEND_LIST_PARAM[length];

			for (i = 0; i < length; i++)
			{
				ArenaProfileResponseData responsedata = not_follow_members[i].profile;
				UnitListResponse.UnitData unitdata = not_follow_members[i].unit;
				// The leader master ID must be numeric; a non-zero appearance ID below replaces
				// it.
				int charaIDInt = int.Parse(unitdata.leader.master_character_id);

				stList[i] = new FRIEND_LIST_PARAM();
				stList[i].stUserID = responsedata.id;
				stList[i].iCharaID = charaIDInt;
				stList[i].iRank = int.Parse(responsedata.rank);
				stList[i].stComment = responsedata.message;
				stList[i].stName = responsedata.nickname;
				// Only "0" gives false; any other value, including null, gives true.
				stList[i].bFirstmeetingImage = responsedata.flg_first_meeting == "0" ? false : true;

				// Both flags 1 gives mutual, only flg_follow gives follow, only flg_follower gives
				// follower, and neither gives none.
				if (int.Parse(responsedata.flg_follow) == 1 && int.Parse(responsedata.flg_follower) == 1)
				{
					stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_MUTUAL;
				}
				else if (int.Parse(responsedata.flg_follow) == 1)
				{
					stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOW;
				}
				else if (int.Parse(responsedata.flg_follower) == 1)
				{
					stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOWER;
				}
				else
				{
					stList[i].eIsFollow = FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_NONE;
				}

				stList[i].bNew = false;
				stList[i].bShowGiftBtn = false;

				stList[i].FollowCancellDialogInstance = param.FollowCancellDialogInstance;
				stList[i].FollowerCancelDialogInstance = param.FollowerCancelDialogInstance;
				stList[i].FollowErrorDialogInstance = param.FollowErrorDialogInstance;
				stList[i].bIsShowFollowCancelBtn = param.bIsShowFollowCancelBtn;

				stList[i].bIsShowFollowerCancelBtn = false;

				// The last played time fills the login string.
				stList[i].stLastLoginTime = responsedata.last_played_on;

				// Builds a one-entry character map for the leader, keyed by the final iCharaID.
				// For example, master "105" with appearance "2051" gives the key "2051".
				stList[i].LeaderMasterData = new Dictionary<string, FriendCharacterResponseData>();
				FriendCharacterResponseData leader = new FriendCharacterResponseData();
				if (unitdata.leader.appearance_character_id != null && unitdata.leader.appearance_character_id != "0")
				{
					charaIDInt = int.Parse(unitdata.leader.appearance_character_id);
					stList[i].iCharaID = charaIDInt;
				}
				leader.element = unitdata.leader.element;
				leader.weight_class = unitdata.leader.weight_class;
				leader.reality = unitdata.leader.reality;
				leader.name = unitdata.leader.name;
				leader.image_path = unitdata.leader.image_path;
				leader.content = unitdata.leader.content;
				stList[i].LeaderMasterData.Add(
					charaIDInt.ToString(),
					leader);
			}

			// Uses the param argument directly for size and sort mode.
			Setup(ref stList, param.sizeDelta, param.sortMode);
		}

		/// <summary>
		/// close() destroys the rows and empties mParamList, so the repeated request's Setup starts
		/// from an empty list. Each branch then reissues the request for the stored mode with the
		/// stored parameters.
		/// </summary>
		public void refreshList()
		{
			close();
			showInit();

			if( mRecMode == REQUEST_MODE.MODE_RECOMMEND ){
				Debug.Log( "mRecMode　REQUEST_MODE.MODE_RECOMMEND" );
				setUpRecmmendSearch(ref mstManagerParam);
			}
			else if(mRecMode == REQUEST_MODE.MODE_FOLLOW )
			{
				UnityEngine.Debug.Log("mRecMode　REQUEST_MODE.MODE_FOLLOW");
				mstManagerParam.sortMode = miFollowSortMode;
				setUpFollow(ref mstManagerParam);
			}
			else if(mRecMode == REQUEST_MODE.MODE_FOLLOWER )
			{
				UnityEngine.Debug.Log("mRecMode　REQUEST_MODE.MODE_FOLLOWER");
				mstManagerParam.sortMode = miFollowSortMode;
				setUpFollower(ref mstManagerParam);
			}
			else if (mRecMode == REQUEST_MODE.MODE_ID_SEACH)
			{
				setUpIdSearch(ref mstManagerParam, mSearchID);
			}
			else if (mRecMode == REQUEST_MODE.MODE_MULTI_MEMBER)
			{
				setUpMultiMember(ref mstManagerParam, mMultiMemberIDList);
			}
		}

		/// <summary>
		/// Callers must start this coroutine themselves. An empty message means success: with
		/// bRefresh the list reloads, otherwise only the matching row's button changes. The three
		/// known messages open the error dialog, and any other outcome raises an exception. The row
		/// branch needs mFriendListInstance to exist.
		/// </summary>
		public IEnumerator requestFollow(string id)
		{
			var con = new FollowConnection(id);
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (response == null)
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
			else if (string.IsNullOrEmpty(response.message))
			{
				if (mstManagerParam.bRefresh)
				{
					refreshList();
				}
				else
				{
					// 表示をfollowにかえるだけ
					for (int i = 0; i < mFriendListInstance.Length; i++)
					{
						// Updates only the first row whose user ID matches; if none matches,
						// nothing changes.
						if (mFriendListInstance[i].getUserID() == id)
						{
							mFriendListInstance[i].changeFollowBtn(true);
							break;
						}
					}
				}
			}
			else if (response.message == "max follow")
			{
				mstManagerParam.FollowErrorDialogInstance.Setup(FollowErrorDialog.ERROR_TEXT_INDEX.FOLLOW_MAX);
				//ここでエラー
			}
			else if (response.message == "max follower")
			{
				//ここでエラー
				mstManagerParam.FollowErrorDialogInstance.Setup(FollowErrorDialog.ERROR_TEXT_INDEX.FOLLOWER_MAX);
			}
			else if (response.message == "already followed")
			{
				//ここでエラー
				mstManagerParam.FollowErrorDialogInstance.Setup(FollowErrorDialog.ERROR_TEXT_INDEX.ALREADY_FOLOW);
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
		}

		/// <summary>
		/// Mirrors requestFollow for unfollowing: on success it reloads or sets the row's button to
		/// false. "not follow" opens the already-cancelled error, and any other message raises an
		/// exception.
		/// </summary>
		public IEnumerator requestFollowCancel(string id)
		{
			var con = new UnfollowConnection(id);
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (response == null)
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
			else if (string.IsNullOrEmpty(response.message))
			{
				if (mstManagerParam.bRefresh)
				{
					refreshList();
				}
				else
				{
					// 表示をFollowCancelにかえるだけ
					for (int i = 0; i < mFriendListInstance.Length; i++)
					{
						if (mFriendListInstance[i].getUserID() == id)
						{
							mFriendListInstance[i].changeFollowBtn(false);
							break;
						}
					}
				}
			}
			else if (response.message == "not follow")
			{
				//ここでエラー
				mstManagerParam.FollowErrorDialogInstance.Setup(FollowErrorDialog.ERROR_TEXT_INDEX.ALREADY_CANCEL);
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
		}

		/// <summary>
		/// Removing a follower reloads the list on success whatever bRefresh says; any non-empty
		/// message raises an exception.
		/// </summary>
		public IEnumerator requestFollowerCancel(string id)
		{

			var con = new FollowDeleteConnection(id);
			con.Connect(true);

			while (!con.isDone)
				yield return null;

			var response = con.GetResponse();

			if (response == null)
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
			else if (string.IsNullOrEmpty(response.message))
			{
				refreshList();
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				BaseSystem.HandlingException();
			}
		}

		/// <summary>
		/// プロフィールデータ取得リクエストを発行
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public IEnumerator requestProfileData(string id)
		{
			// Does nothing until Init has supplied a parent scene. On success the reply is stored
			// in ProfileContext before the profile scene opens. HandlingException is called after
			// either outcome.
			if (mParentScene != null)
			{
				var con = new ProfileConnection(id);
				con.Connect(true);

				while (!con.isDone)
					yield return null;

				var response = con.GetResponse();

				if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
				{
					ProfileContext.GetInstance().response = response;
					mParentScene.OpenScene(Constants.SCENE_PROFILE, 2, false);
				}
				else
				{
					if (BaseSystem.GetException() == null)
					{
						// Unlike the other failure paths, the exception carries the connection's
						// error text.
						BaseSystem.SetException(new Exception(con.error));
					}
				}
				BaseSystem.HandlingException();
			}
		}

		private bool mbIsFirst = true;

		/// <summary>
		/// Kept so refreshList can repeat the ID search.
		/// </summary>
		public string mSearchID = string.Empty;

		//ここから戻るタイミングで使う初期化データ
		public List<string> mMultiMemberIDList = new List<string>();

		/// <summary>
		/// Count from the last Setup, read through getListNum.
		/// </summary>
		private int miListNum;
		
		/// <summary>
		/// Null while a multi member lookup is pending or was never started; true or false once
		/// GetMultiMemberInfo has called Setup.
		/// </summary>
		public bool? isExistMultiMember = null;

		///リストクラッシュ対策
		/// このフラグをtrueにすることで、Listが初期化されたよ！ということが確認できる。
		///これがfalseの間はタッチ処理を行わない。
		private bool mbRequestEnd = false ;
	}
}
