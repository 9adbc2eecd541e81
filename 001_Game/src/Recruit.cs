/*
 * Polls the server for arena and friend invitations at most every five seconds. Each poll shows a
 * header notice for one room that has not been announced yet. CheckRecruit starts ConnectRecruit,
 * which rebuilds recruitList and then calls NoticeNewRecruit. Announced room ids are kept per race
 * type in displayList.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using Game.Core.Net;
using Game.Core.Data;
using Game.Core;

public class Recruit : MonoBehaviour
{
	/// <summary>
	/// Holds the room ids already announced for one race type.
	/// </summary>
	class RecruitLimitData
	{
		public List<string> displayedIdList = new List<string>();
		public List<DateTime> displayedIdTimeLimitList = new List<DateTime>();

		public RecruitLimitData()
		{

		}
		public void clear()
		{
			displayedIdList.Clear();
			displayedIdTimeLimitList.Clear();
		}
	}

	const float checkInterval = 5.0f;

	[SerializeField] CommonHeader header;

	List<RecruitResponse.RecruitData> recruitList = new List<RecruitResponse.RecruitData>();

	/// <summary>
	/// One slot per race type, indexed by each invitation's raceType.
	/// </summary>
	RecruitLimitData[] displayList = new RecruitLimitData[2];
	float lastCheckTime = 0;

	public Recruit()
	{
		for (int i = 0; i < displayList.Length; i++)
		{
			displayList[i] = new RecruitLimitData();
		}
	}

	void allClear()
	{
		for (int i = 0; i < displayList.Length; i++)
		{
			displayList[i].clear();
		}
	}

	public void CheckRecruit()
	{
        CommonMenuScene commonMenuScene = CommonMenuScene.GetInstance();
		if (commonMenuScene == null)
			return;

		// Polls every checkInterval seconds while the common menu is loaded.
		if (lastCheckTime > 0 && Time.realtimeSinceStartup - lastCheckTime < checkInterval)
			return;
		// The first call passes because lastCheckTime starts at zero, and realtimeSinceStartup
		// keeps timeScale from stretching the interval.
		lastCheckTime = Time.realtimeSinceStartup;
		StartCoroutine(ConnectRecruit());
	}

	/// <summary>
	/// Shows the header notice for the first invitation whose room has not been shown yet.
	/// </summary>
	void NoticeNewRecruit()
	{
		// Arena entries come first in the list, and any further new rooms wait for later polls.
		foreach (var it in recruitList)
		{
			RecruitLimitData limit = displayList[it.raceType];
			if (limit.displayedIdList.Contains(it.room_id))
				continue;
			limit.displayedIdList.Add(it.room_id);
			header.NoticeCallFriend(it.sender_nickname, it.room_id, it.raceType);
			return;
		}
	}

	IEnumerator ConnectRecruit()
	{
		RecruitConnection con = new RecruitConnection();
		con.Connect(false);

		// Waits a frame at a time; a failed request leaves both recruitList and the announced ids
		// unchanged.
		while (con.isDone == false)
			yield return null;

		if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
		{
			RecruitResponse res = con.GetResponse();
			RecruitResponse.RecruitData[] recruitArena = res.recruits.arena;
            RecruitResponse.RecruitData[] recruitFrined = res.recruits.friend;

            recruitList.Clear();

			if (recruitArena != null && recruitArena.Length > 0)
			{
                foreach (var it in recruitArena)
                {
                    // Each added entry is tagged with its race type so NoticeNewRecruit can pick
                    // its displayList slot.
                    if (recruitList.Contains(it) == false)
                    {
                        it.raceType = Params.raceType.arena;
                        recruitList.Add(it);
                    }
				}
			}

			if (recruitFrined != null && recruitFrined.Length > 0)
			{
                foreach (var it in recruitFrined)
                {
                    if (recruitList.Contains(it) == false)
                    {
                        it.raceType = Params.raceType.friend;
                        recruitList.Add(it);
                    }
				}
			}

			// The announced-id history is wiped only when both arrays exist and are empty, after
			// which earlier rooms can be announced again.
			if (recruitFrined != null && recruitArena != null &&
				recruitFrined.Length == 0 && recruitArena.Length == 0)
			{
				recruitList.Clear();
				allClear();
			}
			NoticeNewRecruit();
		}
	}
}
