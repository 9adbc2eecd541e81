/*
 * Shows race commentary lines one at a time in a speech balloon. The Add methods pick a random
 * master row for a condition and race type, fill in coloured player tags, and push the line into a
 * queue kept sorted by type, priority and creation time. A coroutine started by Init reveals the
 * head of the queue run by run, holds it for a time that depends on what is waiting, and adds a
 * NO_ACTION line after a quiet spell. Init must run first, since it creates the text generator,
 * reads the timing settings and starts the loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Race
{
	/// <summary>
	/// コメンタリー.
	/// </summary>
	public class Commentary : MonoBehaviour
	{
		/// <summary>
		/// コメンタリーのデータ.
		/// </summary>
		private class CommentaryData
		{
			public CommentaryMaster master;
			public string message;
			public float time;

			public CommentaryData(CommentaryMaster master, string message)
			{
				this.master = master;
				this.message = message;
				time = Time.timeSinceLevelLoad;
			}

			public bool IsHigh()
			{
				// Types 0 to 2 count as high and use the high balloon; lower types also sort
				// earlier in the queue.
				return master.type < 3;
			}
		}

		/// <summary>
		/// 顔.
		/// </summary>
		[SerializeField]
		private Image face;

		/// <summary>
		/// 吹き出し.
		/// </summary>
		[SerializeField]
		private Image balloon;

		/// <summary>
		/// テキスト.
		/// </summary>
		[SerializeField]
		private Text text;

		/// <summary>
		/// 顔の種類.
		/// </summary>
		[SerializeField]
		private Sprite[] faceSprites = new Sprite[7];

		/// <summary>
		/// 吹き出しの種類.
		/// </summary>
		[SerializeField]
		private Sprite[] balloonSprites = new Sprite[2];

		/// <summary>
		/// あふれチェック用ジェネレーター.
		/// </summary>
		private TextGenerator generator;

		/// <summary>
		/// 出力キュー.
		/// </summary>
		private List<CommentaryData> queue = new List<CommentaryData>();

		/// <summary>
		/// 表示中かどうか.
		/// </summary>
		private bool isView;

		/// <summary>
		/// 表示終了した時間.
		/// </summary>
		private float viewEndTime;

		/// <summary>
		/// 表示の最短時間.
		/// </summary>
		private float viewMin;

		/// <summary>
		/// 表示の最大時間.
		/// </summary>
		private float viewMax;

		/// <summary>
		/// 取得用リスト.
		/// </summary>
		private List<CommentaryMaster> masterSet = new List<CommentaryMaster>();

		/// <summary>
		/// 最後に追加した条件.
		/// </summary>
		private CommentaryMaster.Condition lastAddCondition;

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init()
		{
			generator = new TextGenerator();

			isView = false;
			queue.Clear();

			text.text = string.Empty;

			SetFace(CommentaryMaster.FaceType.NORMAL);

			viewEndTime = 0;
			viewMin = SettingMaster.Get<float>("COMMENTARY_VIEW_MIN");
			viewMax = SettingMaster.Get<float>("COMMENTARY_VIEW_MAX");

			StopAllCoroutines();
			StartCoroutine(StartCheckDisplay());
		}

		/// <summary>
		/// 表示監視開始.
		/// </summary>
		/// <returns>The check display.</returns>
		private IEnumerator StartCheckDisplay()
		{
			while (true)
			{
				var count = GetQueueCount();

				// 一定時間何も表示されなかったら「何もしてない時」コメントを追加.
				var waitTime = SettingMaster.Get<float>("COMMENTARY_NO_ACTION_TIME");
				// viewEndTime stays 0 until the first line finishes, so no idle line is added
				// before anything has been shown.
				if (count == 0 && viewEndTime > 0 && Time.timeSinceLevelLoad - viewEndTime >= waitTime)
				{
					AddCommentary(CommentaryMaster.Condition.NO_ACTION);
				}

				// 1つ以上データがあったら表示
				isView = count > 0;
				// isView stays true for the whole display, and Enqueue uses it to drop
				// low-importance lines meanwhile.
				if (isView)
				{
					yield return StartCoroutine(StartDisplayMessage(Dequeue()));

					text.text = string.Empty;
				}
				else
				{
					SetFace(CommentaryMaster.FaceType.NORMAL);
					SetBalloon(false);
				}

				yield return null;
			}
		}

		/// <summary>
		/// 表示開始.
		/// </summary>
		/// <returns>The display message.</returns>
		/// <param name="data">Data.</param>
		private IEnumerator StartDisplayMessage(CommentaryData data)
		{
			SetFace((CommentaryMaster.FaceType)data.master.face);
			SetBalloon(data.IsHigh());

			var message = data.message;

			// Every 0.05 s, each step reveals either a run of half-width letters, digits,
			// whitespace and tag characters, or one other character. For <color="red">1P</color>が
			// the first step shows the whole tag and name, and the next adds the last character.
			for (var i = 0; i < message.Length; )
			{
				i += GetAddStringLength(message, i);

				// A cut inside a coloured run such as <color="red">赤 leaves <color="red"> open;
				// the closing tag is appended so the partial text still renders.
				text.text = CheckColorTag(message.Substring(0, i));

				// The text is rebuilt from the substring each step, so the line break
				// CheckLineCount adds while the text fits one line is re-added every step rather
				// than piling up.
				CheckLineCount();

				yield return new WaitForSeconds(0.05f);
			}

			var startTime = Time.timeSinceLevelLoad;
			// The condition is re-evaluated each frame. With an empty queue the line stays for
			// viewMax; with lines waiting it stays for viewMin. If the next line is high and has a
			// lower type than this one (this type 4, next type 1), the limit is 0 and the line
			// closes on the next check.
			yield return new WaitUntil(() =>
			{
				var max = viewMax;

				// 次がある時は短い時間で閉じる.
				if (queue.Count > 0)
				{
					max = viewMin;

					// しかし現在がハイ表示で、次がそれ以下の時は表示し続ける.
					if (queue[0].IsHigh() && data.master.type > queue[0].master.type)
					{
						max = 0;
					}
				}

				return (Time.timeSinceLevelLoad - startTime) > max;
			});

			// Marks when the last line closed, which starts the idle timer checked in
			// StartCheckDisplay.
			viewEndTime = Time.timeSinceLevelLoad;
		}

		/// <summary>
		/// 追加した文字列の長さを取得.
		/// </summary>
		/// <returns>The add string length.</returns>
		/// <param name="message">Message.</param>
		/// <param name="start">Start.</param>
		private int GetAddStringLength(string message, int start)
		{
			var temp = message.Substring(start, message.Length - start);

			// The character class also holds <, /, ", >, = and !, so a whole color tag and the
			// ASCII name inside it match as one run.
			var match = Regex.Match(temp, "^[a-zA-Z0-9!</\">=\\s]+"); // 半角文字, タグ文字を取得.
			return match.Success ? match.Value.Length : 1;
		}

		/// <summary>
		/// 文字の途中の切れた<color>を補う.
		/// </summary>
		/// <returns>The color tag.</returns>
		/// <param name="message">Message.</param>
		string CheckColorTag(string message)
		{
			var match = Regex.Match(message, "<color[^>]*?>[^<]*$"); // <color>で始まる文字列に</color>が足りない.
			if (match.Success)
			{
				message += "</color>";
			}
			return message;
		}

		/// <summary>
		/// 行数のチェック.
		/// </summary>
		private void CheckLineCount()
		{
			// 行数取得.
			generator.Populate(text.text, text.GetGenerationSettings(text.GetComponent<RectTransform>().rect.size));

			// 改行する.
			if (generator.lines.Count == 1)
			{
				text.text += "\n";
			}
		}

		/// <summary>
		/// 顔を変更.
		/// </summary>
		/// <param name="type">Type.</param>
		private void SetFace(CommentaryMaster.FaceType type)
		{
			// FaceType values start at 1: value n uses element n-1, so 1 to 7 are valid for seven
			// sprites.
			face.sprite = faceSprites[(int)type - 1];
		}

		/// <summary>
		/// ハイ表示かどうか.
		/// </summary>
		/// <param name="isHigh">If set to <c>true</c> is high.</param>
		private void SetBalloon(bool isHigh)
		{
			balloon.sprite = balloonSprites[isHigh ? 1 : 0];
		}

		/// <summary>
		/// コメントを追加.
		/// </summary>
		/// <param name="condition">Condition.</param>
		/// <param name="param">Parameter.</param>
		/// <param name="raceType">Race type.</param>
		public void AddCommentary(CommentaryMaster.Condition condition, string param = null, CommentaryMaster.RaceType raceType = CommentaryMaster.RaceType.ALL)
		{
			var master = GetMasterData(condition, raceType);
			if (master != null)
			{
				var message = master.text;

				// The text is formatted only when param has content; otherwise it is queued as
				// written.
				if (!string.IsNullOrEmpty(param))
				{
					message = string.Format(master.text, param);
				}

				if (master != null)
				{
					Enqueue(new CommentaryData(master, message));
				}
			}
		}

		/// <summary>
		/// プレイヤーのコメントを追加.
		/// </summary>
		/// <param name="condition">Condition.</param>
		/// <param name="player">Player.</param>
		public void AddPlayerCommentary(CommentaryMaster.Condition condition, int player)
		{
			AddCommentary(condition, GetPlayerNameWithTag(player));
		}

		/// <summary>
		/// プレイヤーのコメントを追加.
		/// </summary>
		/// <param name="condition">Condition.</param>
		/// <param name="text">Text.</param>
		public void AddPlayerCommentary(CommentaryMaster.Condition condition, string text)
		{
			AddCommentary(condition, text);
		}

		public void AddUseSkill(List<int> targets)
		{
			CommentaryMaster master = null;
			string message = null;
			int num = targets.Count;
			// One target fills one name and two fill two; any other count, zero included, uses the
			// SKILL_ALL text unformatted.
			if (num == 1)
			{
				master = GetMasterData(CommentaryMaster.Condition.SKILL_ONE);
				message = string.Format(master.text, GetPlayerNameWithTag(targets[0]));
			}
			else if (num == 2)
			{
				master = GetMasterData(CommentaryMaster.Condition.SKILL_TWO);
				message = string.Format(master.text, GetPlayerNameWithTag(targets[0]), GetPlayerNameWithTag(targets[1]));
			}
			else
			{
				master = GetMasterData(CommentaryMaster.Condition.SKILL_ALL);
				message = master.text;
			}
			if (master != null)
			{
				Enqueue(new CommentaryData(master, message));
			}
		}

		public void addAntagonismrCommentary(List<int> targets)
		{
			CommentaryMaster master = null;
			string message = null;
			int num = targets.Count;
			// Fewer than two targets add nothing. Two or three are named, four uses the text as
			// written, and more than four leave master null, so nothing is queued.
			if (num < 2)
			{
				return;
			}
			if (num == 2)
			{
				master = GetMasterData(CommentaryMaster.Condition.DEAD_HEAT_2, CommentaryMaster.RaceType.CHICKEN);
				message = string.Format(master.text, GetPlayerNameWithTag(targets[0]), GetPlayerNameWithTag(targets[1]));
			}
			else if (num == 3)
			{
				master = GetMasterData(CommentaryMaster.Condition.DEAD_HEAT_3, CommentaryMaster.RaceType.CHICKEN);
				message = string.Format(master.text, GetPlayerNameWithTag(targets[0]), GetPlayerNameWithTag(targets[1]), GetPlayerNameWithTag(targets[2]));
			}
			else if (num == 4)
			{
				master = GetMasterData(CommentaryMaster.Condition.DEAD_HEAT_4, CommentaryMaster.RaceType.CHICKEN);
				message = master.text;
			}
			if (master != null)
			{
				Enqueue(new CommentaryData(master, message));
			}
		}

		/// <summary>
		/// 最後に追加した条件.
		/// </summary>
		/// <value>The last add condition.</value>
		public CommentaryMaster.Condition LastAddCondition
		{
			get { return lastAddCondition; }
		}

		/// <summary>
		/// 対象のコメント情報を取得.
		/// </summary>
		/// <returns>The master data.</returns>
		/// <param name="condition">Condition.</param>
		/// <param name="raceType">Race type.</param>
		private CommentaryMaster GetMasterData(CommentaryMaster.Condition condition, CommentaryMaster.RaceType raceType = CommentaryMaster.RaceType.ALL)
		{
			// Rows must match condition and race exactly, so the default ALL only picks rows
			// marked ALL. lastAddCondition changes only when a row is found. Random.Range excludes
			// its upper bound, so three matches give an index of 0 to 2.
			masterSet.Clear();

			var sets = MasterData.GetInstance().commentaryMaster.Values;
			foreach (var set in sets)
			{
				if (set.condition != (int)condition)
				{
					continue;
				}
				if (set.race != (int)raceType)
				{
					continue;
				}
				masterSet.Add(set);
			}

			if (masterSet.Count == 0)
			{
				return null;
			}
			else
			{
				lastAddCondition = condition;

				// 取得候補が複数ある場合はランダム.
				return masterSet[UnityEngine.Random.Range(0, masterSet.Count)];
			}
		}

		/// <summary>
		/// プレイヤー名取得.
		/// </summary>
		/// <returns>The player name with color.</returns>
		/// <param name="index">Player index.</param>
		private string GetPlayerNameWithTag(int index)
		{
			// index is 1-based, and in arena races two players share a colour: indexes 1 and 2 use
			// colour 0, and 3 and 4 use colour 1. The label keeps the original index, for example
			// 3P.
			var num = index - 1;
			if (UserData.GetRaceData().IsArena())
			{
				num /= 2;
			}
			return "<color=\"" + Game.Constants.PLAYER_COLOR_NAME[num] + "\">" + index + "P</color>";
		}

		/// <summary>
		/// 追加するキューの数を取得.
		/// </summary>
		/// <returns>The out queue count.</returns>
		private int GetQueueCount()
		{
			return queue.Count;
		}

		/// <summary>
		/// キューから取得.
		/// </summary>
		/// <returns>The out.</returns>
		private CommentaryData Dequeue()
		{
			// Returns null on an empty queue; StartCheckDisplay only dequeues after seeing a count
			// above 0.
			return queue.Count > 0 ? Dequeue(queue) : null;
		}

		/// <summary>
		/// キューから取得.
		/// </summary>
		/// <returns>The dequeue.</returns>
		/// <param name="queue">Queue.</param>
		private CommentaryData Dequeue(List<CommentaryData> queue)
		{
			var data = queue[0];
			queue.RemoveAt(0);
			return data;
		}

		/// <summary>
		/// キューに追加.
		/// </summary>
		/// <param name="data">Data.</param>
		private void Enqueue(CommentaryData data)
		{
			// 何もしてない時はキューが0の時.
			if (data.master.type >= 5)
			{
				// Lines of type 5 or more are added only when nothing is showing or waiting, so
				// they never queue behind other lines.
				if (isView || queue.Count > 0)
				{
					return;
				}
			}

			queue.Add(data);
			// Sorting after every add keeps the head lowest in type, then priority, then earliest
			// creation time.
			queue.Sort(Compare);
		}

		/// <summary>
		/// ソート.
		/// </summary>
		/// <returns>The compare.</returns>
		/// <param name="a">The alpha component.</param>
		/// <param name="b">The blue component.</param>
		private int Compare(CommentaryData a, CommentaryData b)
		{
			var result = a.master.type.CompareTo(b.master.type);
			if (result != 0)
			{
				return result;
			}

			result = a.master.priority.CompareTo(b.master.priority);
			if (result != 0)
			{
				return result;
			}

			return a.time.CompareTo(b.time);
		}
	}
}
