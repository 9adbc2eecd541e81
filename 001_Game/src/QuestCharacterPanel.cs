/*
 * Shows and moves the three characters of the selected team on the quest screen. Setup places them
 * from the team data, and from then on Update reorders their depth every frame. The move methods
 * send them back home or off to the right, and MoveRightPosition returns the longest move time.
 * ReloadCharacters loads UI assets behind a loading screen before swapping in new character data.
 * Tapping a lamp plays the character's touch routine, then asks the server for the lamp bonus,
 * stores the next lamp time and hands the item to OpenBonusDialog.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Base.Util;
using Common.Ui;
using Game.Core.Net;
using Game.Sound;

/// <summary>
/// キャラ表示
/// </summary>
public class QuestCharacterPanel : UnityEngine.MonoBehaviour
{
	#region フィールド

	//キャラクター配置データ
	private static readonly UnityEngine.Vector2[] initPosition = {
		new UnityEngine.Vector2(-5.5f, -1.5f), new UnityEngine.Vector2(-1.0f, -1.5f), new UnityEngine.Vector2(3.5f, -1.5f)
	};

	/// <summary>
	/// Expects at least three entries assigned in the inspector; index i matches initPosition[i]
	/// and the team's characterList[i].
	/// </summary>
	[UnityEngine.SerializeField]
	private System.Collections.Generic.List<MovingCharacter> movingCharacters;

	private static readonly float OUT_X = 15f;

	//Z描画順序用
	private List<int> sortOrder;
	/// <summary>
	/// Stays false until Setup runs, so Update skips depth sorting for characters that have not
	/// been placed yet.
	/// </summary>
	private bool setuped;

	#endregion

	#region public/protected メソッド

	public QuestCharacterPanel()
	{
		movingCharacters = new List<MovingCharacter>(3);
		// Holds the character indexes 0 to 2, reordered by SortZ each frame.
		sortOrder = new List<int>()
		{
			0,
			1,
			2
		};
		visibleLampIndex = -1;
	}

	public void Setup()
	{
		TeamData teamData = PlayerData.GetSelectTeamData();
		var characterDatas = teamData.characterList;

		for (int i = 0; i < 3; i++)
		{
			var cd = characterDatas[i];

			movingCharacters[i].Setup(cd);

			var position = initPosition[i];
			if (i == teamData.leaderIndex)
			{
				// The leader stands lower, e.g. leader index 1 is placed at (-1.0, -2) instead of
				// (-1.0, -1.5), so SortZ draws it in front.
				position.y = -2;
			}

			movingCharacters[i].GetComponent<UnityEngine.RectTransform>().anchoredPosition = position;
		}

		this.setuped = true;
	}

	public List<MovingCharacter> GetMovingCharcters()
	{
		return movingCharacters;
	}

	public void MoveInitPosition(bool fromRace)
	{
		for (int i = 0; i < 3; i++)
		{
			MovingCharacter mc = movingCharacters[i];
			if (fromRace)
			{
				// When coming from a race, each character first jumps OUT_X to the right, e.g.
				// index 0 starts at (9.5, -1.5), and then walks home.
				mc.SetPos(initPosition[i].x + OUT_X, initPosition[i].y);
			}
			mc.MoveTo(initPosition[i], HomeScene.Mode.FARM, true);
		}
	}

	/// <summary>
	/// 一番長い移動時間を返す
	/// </summary>
	/// <returns></returns>
	public float MoveRightPosition()
	{
		float max = 0;
		SoundPlayer.PlaySe(SoundConstants.SE_MOVE01, false);
		for (int i = 0; i < 3; i++)
		{
			MovingCharacter mc = movingCharacters[i];
			var tPos = mc.GetPos();
			// Keeps the current y and sends only x off screen.
			tPos.x = OUT_X;
			var time = mc.MoveTo(tPos, HomeScene.Mode.RACE_MENU, true);
			// The maximum lets the caller wait for the slowest character.
			if (time > max)
			{
				max = time;
			}
		}
		return max;
	}

	/// <summary>
	/// キャラクターを入れ替える.
	/// </summary>
	public IEnumerator ReloadCharacters()
	{
		using (var screen = LoadingScreen.SetEnabled())
		{
			var characterList = PlayerData.GetSelectTeamData().characterList;
			var loader = new Game.Core.Net.AssetLoader();
			foreach (var c in characterList)
			{
				loader.AddUiCharacterRequest(c.master.id);
			}
			// All requested assets must finish loading before SetCharacter uses them.
			yield return StartCoroutine(loader.Load());

			for (int i = 0; i < 3; i++)
			{
				movingCharacters[i].SetCharacter(characterList[i]);
			}
		}
	}

	#endregion

	#region プライベートメソッド

	private void Start()
	{
	}

	private void Update()
	{
		if (!this.setuped)
		{
			return;
		}
		SortZ();
	}

	private void SortZ()
	{
		// Sorts by local y in ascending order, so the lowest character comes first.
		sortOrder.Sort(
			(a, b) => movingCharacters[a].transform.localPosition.y
				.CompareTo(movingCharacters[b].transform.localPosition.y)
		);
		for (var i = 0; i < sortOrder.Count; i++)
		{
			var t = movingCharacters[sortOrder[i]].transform;
			// With y values of -2, -1.5 and -1.5, the leader gets z 0.1 and sibling index 2, the
			// last sibling, so it draws over the other two.
			t.SetLocalPositionZ((i + 1f) / 10f);
			t.SetSiblingIndex(sortOrder.Count - i - 1);
		}
	}

	private int Compare(int index1, int index2)
	{
		float y1 = movingCharacters[index1].GetPos().y;
		float y2 = movingCharacters[index2].GetPos().y;
		int cmp = y1.CompareTo(y2);
		if (cmp == 0)
		{
			cmp = index1.CompareTo(index2);
		}
		return cmp;
	}


	public void SetEndEnterAnimations()
	{
		for (int i = 0; i < 3; i++) {
			movingCharacters [i].SetEndEnterAnimation ();
		}
	}

	/// <summary>
	/// -1 means no lamp is shown. SetLampBonus sets it to the leader's index.
	/// </summary>
	private int visibleLampIndex = -1;

	private void CheckLamp()
	{
		DateTime now = ServerDateTime.Now;

		//仮（リーダーに光らせる）
		if (visibleLampIndex < 0) {
			DateTime? time = UserData.GetPlayerData ().lampTime;
			// The lamp appears only once server time reaches the stored lampTime and no lamp is
			// shown yet.
			if (time != null && now >= time.GetValueOrDefault())
			{				
				SetLampBonus ();
			}
		}
	}

	private void SetLampBonus()
	{
		visibleLampIndex = PlayerData.GetSelectTeamData ().leaderIndex;
		movingCharacters[visibleLampIndex].SetActiveLamp(true);
    }

    public void OnClickLamp(int index)
	{
		StartCoroutine(TouchLamp(index));
	}

	private IEnumerator TouchLamp(int index)
	{
		// The touch animation finishes before the server request starts.
		yield return StartCoroutine(movingCharacters[index].TouchLampRoutine());

		GetLamp();
	}

	private void OpenBonusDialog(int id, string name, int num)
	{
	}

    private void GetLamp()
    {
        StartCoroutine(ConnectGetLamp());
    }

    private IEnumerator ConnectGetLamp()
    {
        var con = new HomeLightBulbConnection();

        con.Connect(true);
        // Polls once per frame until the connection finishes.
        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            HomeLightBulbResponse response = con.GetResponse();

            //空の場合は何もしない
            if (response.items == null) yield break;
            if (response.light_bulb == null) yield break;

            // The next lamp time is stored even if no bonus item is found below.
            UserData.GetPlayerData().lampTime = ServerDateTime.ToDateTime(response.light_bulb_on);

                var dataId = response.light_bulb.data_id;
            var data = response.items[response.light_bulb.data_id];
            if (data != null)
            {
                OpenBonusDialog(StringUtil.ToInt(dataId), data.name, StringUtil.ToInt(response.light_bulb.data_num));
            }
        }
    }
    #endregion
}
