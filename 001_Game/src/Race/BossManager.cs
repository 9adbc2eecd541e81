/*
 * Drives one race boss. Setup spawns the boss model. Each LateUpdate then places it a fixed
 * distance ahead of the leading player and steps a state machine that brings it in at one
 * checkpoint, follows the leader's lane, attacks, and leaves at another checkpoint. Attacks come
 * from the master's pattern list. All random choices are rolled once; in multiplayer, the client
 * that owns the top player broadcasts them by RPC so every client runs the same attack. Damage
 * travels the same way, through AddDamage to AddDamageRpc, which updates HP, the BossStatus bar
 * and the race data.
 */
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Race
{
	/// <summary>
	/// ボスキャラマネージャ
	/// </summary>
	public class BossManager : MonoBehaviour
	{
		/// <summary>
		/// Horizontal gap between the top player and the boss; with the player at x 100 the boss
		/// sits at x 112.
		/// </summary>
		private const float BOSS_X = 12;

		/// <summary>
		/// Boss phase, read by CheckTarget each frame. ENTER, HIT and LEAVE suspend lane following
		/// and attacks, and HIDE waits for the start checkpoint.
		/// </summary>
		private enum State
		{
			HIDE = 0,
			ENTER,
			SHOW,
			CHANGE_LANE,
			LEAVE,
			HIT,
		}

		/// <summary>
		/// Parent the boss model is created under; the boss's local position is set from the top
		/// player's local position.
		/// </summary>
		[SerializeField] private Transform playerPanel;
		[SerializeField] private Transform ammoPanel;

		[SerializeField] private BossStatus bossStatus;

		/// <summary>マスタ</summary>
		private BossMaster		master;
		/// <summary>
		/// Current entry of master.pattern. SetDefaultAttackIdRPC and SetNextAttack replace it, and
		/// it supplies the timings, speeds and lane rules for moves and attacks.
		/// </summary>
		private BossAttackMaster attackMaster;
		/// <summary>状態</summary>
		private State			state;

		/// <summary>ゲームコントローラ</summary>
		private GameController	gameController;
		/// <summary>チェックポイントリスト</summary>
		private List<float>		checkPoints;
		/// <summary>ボス</summary>
		private Boss			boss;
		
		/// <summary>トッププレイヤ</summary>
		private Player topPlayer;

		/// <summary>ボス登場位置</summary>
		private int				startPosition;
		/// <summary>ボス消失位置</summary>
		private int				endPosition;

		/// <summary>弾のID</summary>
		private int				ammoId;
		/// <summary>hpマックス</summary>
		private int				hpMax;
		/// <summary>hp</summary>
		private int				hp;
		/// <summary>無敵フラグ</summary>
		private bool			isInvincible;

		/// <summary>
		/// Photon view used to broadcast the starting pattern, attack rolls and damage to all
		/// clients.
		/// </summary>
		private PhotonView		view;

		/// <summary>表示したか</summary>
		private bool			isVisible;

		/// <summary>
		/// Index into master.pattern of the active pattern.
		/// </summary>
		private int				currentAttackPattern;
		/// <summary>
		/// Lane moves finished since the last attack; CheckAttack fires once this reaches
		/// attackMoveNum.
		/// </summary>
		private int				moveCount;
		/// <summary>
		/// Start of the attackWaitTime countdown. It is reset after entry, after each follow move
		/// and after each attack, and pushed forward while the top player spins.
		/// </summary>
		private float			waitStartTime;
		private bool			isAttacking;
		/// <summary>
		/// Time.time of the last attack sound, so that shots released in the same frame play it
		/// only once.
		/// </summary>
		private float			lastPlaySeTime;

		/// <summary>
		/// Lane the boss stands in, from 0 to 3; it changes only when a lane move completes.
		/// </summary>
		private int				lane;
		private int				targetLane;
		private float			targetY;
		private float			moveStartY;
		private float			moveStartTime;
		/// <summary>
		/// Length in seconds of a lane move, used as the easing duration in MoveLane.
		/// </summary>
		private float			laneChangeSpeed;
		private int effectId;

		void Awake()
		{
			view = this.GetComponent<PhotonView>();
		}

		void Start()
		{
		}

		/// <summary>
		/// Runs CheckTarget each frame once Setup has created a boss and SetTopPlayer has given it
		/// a target.
		/// </summary>
		private void LateUpdate()
		{
			if (boss == null)
			{
				return;
			}
			if (topPlayer == null)
			{
				return;
			}
			this.CheckTarget();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init()
		{
			// Stops the previous boss's attack, lane and animation coroutines before its model is
			// destroyed.
			this.StopAllCoroutines();
			if (boss != null)
			{
				GameObject.Destroy(boss.gameObject);
			}
			boss = null;
			topPlayer = null;
			isAttacking = false;

			bossStatus.Init();
		}

		/// <summary>
		/// 開始セットアップ
		/// </summary>
		/// <param name="master"></param>
		/// <param name="checkPoints"></param>
		public void Setup(BossMaster master, List<float> checkPoints)
		{
			// Init clears topPlayer, so SetTopPlayer has to be called after Setup.
			Init();

			this.gameController	= RaceScene.GetGameController();
			this.master			= master;
			this.checkPoints	= checkPoints;

			currentAttackPattern = 0;
			// Starts with pattern 0; for RANDOM bosses, SetDefaultAttackId may replace it.
			attackMaster = master.pattern[currentAttackPattern];

			this.hp				= master.hp;
			this.hpMax			= master.hp;
			bossStatus.SetHpRate(1.0f);
			// A master hp of 0 makes the boss invincible, and EnterRoutine then never shows its HP
			// bar.
			this.isInvincible	= this.hp == 0;

			boss				= CreateBoss();

			var data			= UserData.GetRaceData();
			this.startPosition	= data.bossStart;
			this.endPosition	= data.bossEnd;

			// The ammo id passed to Shoot and the effect id passed to HitBossAttack both come from
			// the master's name, as does the model id in CreateBoss.
			this.ammoId			= Base.Util.StringUtil.ToInt(master.name);
			this.effectId		= Base.Util.StringUtil.ToInt(master.name);

			state				= State.HIDE;
		}

		/// <summary>
		/// Only RANDOM bosses roll a starting pattern. Integer Random.Range excludes its upper
		/// bound, giving 0 to Count-1, and AllBuffered keeps the call in Photon's buffer so clients
		/// that join later apply it too.
		/// </summary>
		public void SetDefaultAttackId()
        {
		    if(master.repeatType == BossMaster.RepeatType.RANDOM)
            {
				view.RPC("SetDefaultAttackIdRPC", PhotonTargets.AllBuffered, UnityEngine.Random.Range(0, master.pattern.Count));
			}
        }

		[PunRPC]
		private void SetDefaultAttackIdRPC(int id)
        {
			// Ignores indexes outside the pattern list, since the value arrives over the network.
			if (id < 0 || id >= master.pattern.Count)
			{
				return;
			}
			currentAttackPattern = id;
			attackMaster = master.pattern[currentAttackPattern];
        }

		/// <summary>
		/// 表示判定
		/// </summary>
		/// <returns></returns>
		public bool IsActive()
		{
			// Counts as active from entry until it starts leaving; HIT and CHANGE_LANE count as
			// active.
			return state != State.HIDE && state != State.LEAVE;
		}

		#region Boss
		/// <summary>
		/// 作成
		/// </summary>
		/// <returns></returns>
		private Boss CreateBoss()
		{
			var id		= Base.Util.StringUtil.ToInt(master.name);
			var model	= Utility.CreateGameObject(Game.Core.Data.AssetData.GetBoss<GameObject>(id), playerPanel);
			// Kept inactive until EnterRoutine shows it.
			model.SetActive(false);
			return model.AddComponent<Boss>();
		}

		/// <summary>
		/// ボスのターゲットキャラセット
		/// </summary>
		/// <param name="player"></param>
		public void SetTopPlayer(Player player)
		{
			// The same player id keeps the existing reference.
			if (topPlayer != null && topPlayer.id == player.id)
			{
				return;
			}
			this.topPlayer = player;
		}

		/// <summary>
		/// キャラ接近チェック
		/// </summary>
		private void CheckTarget()
		{
			var movedPositionX = this.MovedPositionX();
			// During entry the boss is only pushed forward when it falls behind its follow
			// position, never pulled back. Lane and attack checks wait until EnterRoutine sets
			// SHOW.
			if (state == State.ENTER)
			{
				//登場アニメキャンセル対応
				if (boss.transform.localPosition.x < movedPositionX)
				{
					Utility.SetLocalPositionX(boss.transform, movedPositionX);
				}
				return;
			}

			//喰らいモーション中
			if (state == State.HIT)
			{
				return;
			}

			//退場中
			if (state == State.LEAVE)
			{
				return;
			}

			//登場判定
			if (state == State.HIDE)
			{
				// The boss enters on the first frame the top player's x passes the checkpoint at
				// index startPosition, taken from the race data's bossStart.
				if (topPlayer.transform.localPosition.x > this.checkPoints[this.startPosition])
				{
					Enter();
					return;
				}
			}

			if (state == State.HIDE)
			{
				return;
			}

			//退場
			if (boss.transform.localPosition.x > this.checkPoints[this.endPosition])
			{
				// The boss's own x, which rides BOSS_X ahead of the leader, triggers the exit once
				// it passes the checkpoint at endPosition.
				Leave();
				return;
			}
			else if(state != State.CHANGE_LANE && !isAttacking)
            {
				// A new follow move or attack is considered only while no lane move or attack is
				// running.
				CheckLaneChange();
				CheckAttack();
			}
			// In SHOW and CHANGE_LANE the boss's x tracks the leader every frame, including during
			// lane moves.
			Utility.SetLocalPositionX(boss.transform, movedPositionX);
		}

		private float MovedPositionX()
        {
			var moved = topPlayer.transform.localPosition.x + BOSS_X;
			return moved;
		}

		/// <summary>
		/// 登場
		/// </summary>
		private void Enter()
		{
			Vector3 pos = topPlayer.transform.localPosition;
			// Copies the leader's y and z and shifts x ahead, so the boss appears at the leader's
			// height.
			pos.x += BOSS_X;
			boss.transform.localPosition = pos;
			state = State.ENTER;
			//登場音
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RACE_APPEAR_BOSS, false);
			StartCoroutine(this.EnterRoutine());
		}

		private IEnumerator EnterRoutine()
		{
			boss.gameObject.SetActive(true);
			boss.SetAnimation(Boss.AnimationType.IN);

			//アニメ開始→描画は1フレーム遅れるので邪魔でないようにする
			yield return StartCoroutine(Game.Util.SpineUtil.HideOneFrame(boss.transform));

			// SHOW begins once the IN animation's length has elapsed.
			yield return new WaitForSeconds(boss.GetAnimationTime(Boss.AnimationType.IN));
			//停止アニメ開始
			state = State.SHOW;

			//解説追加
			gameController.AddCommentary(CommentaryMaster.Condition.BOTHER_CHARA, null, CommentaryMaster.RaceType.ALL);

			//初期化
			this.moveCount = 0;
			// Restarts the timer so the first attack waits the full attackWaitTime after entry.
			this.waitStartTime = Time.timeSinceLevelLoad;

			if(hpMax > 0)
            {
				bossStatus.SetActiveBar(true);
			}
		}

		/// <summary>
		/// 退場
		/// </summary>
		private void Leave()
		{
			state = State.LEAVE;
			bossStatus.SetActiveBar(false);
			//早く通り過ぎるとlaneが移動途中まで行くので止める
			this.StopAllCoroutines();
			// StopAllCoroutines also ends any running attack or HitRoutine, so LeaveRoutine is
			// started after it.
			StartCoroutine(this.LeaveRoutine());
		}

		private IEnumerator LeaveRoutine()
		{
			boss.SetAnimation(Boss.AnimationType.OUT);
			// Hides the model 0.05 seconds before the OUT animation's reported length runs out.
			yield return new WaitForSeconds(boss.GetAnimationTime(Boss.AnimationType.OUT) - 0.05f);

			boss.gameObject.SetActive(false);
		}
		#endregion

		private void CheckAttack()
		{
			// While the leader spins, the wait start moves forward by the frame time, which pauses
			// the countdown.
			if(topPlayer.isSpin)
            {
				this.waitStartTime += Time.deltaTime;
			}

			// Attacks once attackMoveNum lane moves have finished or attackWaitTime seconds have
			// passed, whichever comes first.
			if (moveCount < attackMaster.attackMoveNum && Time.timeSinceLevelLoad - waitStartTime < attackMaster.attackWaitTime)
			{
				return;
			}

			if (isAttacking)
			{
				return;
			}
			//攻撃角度をあらかじめ決めとく
			int randAttackLane = UnityEngine.Random.Range(0, 4);
			// Every random value is rolled here, before any RPC, so all clients receive the same
			// ones: a lane from 0 to 3; a direction bit (0 or 1), one per shot for wave attacks
			// (ammoType 5) and a single one otherwise; a shot count from 1 to 4; and the next
			// pattern index.
			int[] randAttackMovePoint;
			if (attackMaster.ammoType == 5)
            {
				randAttackMovePoint = new int[attackMaster.attackNum];
				for(int i = 0; i < randAttackMovePoint.Length; i++)
                {
					randAttackMovePoint[i] = UnityEngine.Random.Range(0, 2);
                }
            } else
            {
				randAttackMovePoint = new int[] { UnityEngine.Random.Range(0, 2) };
			}
			int randAttackNum = UnityEngine.Random.Range(1, 5);
			int randNextAttackPattern = UnityEngine.Random.Range(0, master.pattern.Count);

			// In single play the attack runs directly. Online, only the client owning the top
			// player sends it, to all clients including itself.
			if (gameController.IsSingle())
			{
				BossAttack(randAttackLane, randAttackMovePoint, randAttackNum, randNextAttackPattern);
			}
			else if (topPlayer.IsMine())
			{
				view.RPC("BossAttack", PhotonTargets.All, randAttackLane, randAttackMovePoint, randAttackNum, randNextAttackPattern);
			}
		}

		[PunRPC]
		private void BossAttack(int randAttackLane, int[] randAttackMovePoint, int randAttackNum, int randNextAttackPattern)
        {
			// Drops calls whose values fall outside the ranges CheckAttack produces.
			if (randAttackLane < 0 || randAttackLane > 3
				|| randAttackMovePoint == null
				|| randAttackNum < 1 || randAttackNum > 4
				|| randNextAttackPattern < 0 || randNextAttackPattern >= master.pattern.Count)
			{
				return;
			}
			// Wave attacks read one direction per shot and so need at least attackNum entries; the
			// other types read only the first entry.
			if (attackMaster.ammoType == 5 ? randAttackMovePoint.Length < attackMaster.attackNum : randAttackMovePoint.Length == 0)
			{
				return;
			}
			// ammoType selects the attack routine; values other than 1 to 5 start nothing and
			// leave isAttacking as it was.
			switch(attackMaster.ammoType)
            {
				case 1:
					//単発攻撃
					StartCoroutine(this.SingleAttack(randNextAttackPattern));
					break;
				case 2:
					//多段攻撃
					StartCoroutine(this.MultipleInOrderAttack(randAttackLane, randAttackMovePoint, randAttackNum, randNextAttackPattern));
					break;
				case 3:
					//同時複数攻撃
					StartCoroutine(this.MultipleAtOnceAttack(randAttackLane, randAttackMovePoint, randAttackNum, randNextAttackPattern));
					break;
				case 4:
					//同レーン同時多発
					StartCoroutine(this.SameLaneAtOnceAttack(randAttackLane, randAttackNum, randNextAttackPattern));
					break;
				case 5:
					//波状攻撃
					StartCoroutine(this.WavefromAttack(randAttackLane, randAttackMovePoint, randAttackNum, randNextAttackPattern));
					break;
			}
        }

		/// <summary>
		/// Picks the lane an attack begins in from attackStart. Values 1 to 4 map to lanes 0 to 3,
		/// 5 keeps the current lane, 6 uses the rolled lane, and any other value gives lane 0.
		/// </summary>
		private int LaneChangeAttackDefault(int randNum)
        {
			int attackLane = 0;
			if (attackMaster.attackStart >= 1 && attackMaster.attackStart <= 4)
			{
				attackLane = attackMaster.attackStart - 1;
			}
			else if (attackMaster.attackStart == 5)
			{
				attackLane = this.lane;
			}
			else if (attackMaster.attackStart == 6)
			{
				attackLane = randNum;
			}
			return attackLane;
		}

		/// <summary>
		/// Closes every attack pattern: returns to SHOW, clears the attack flag, restarts the move
		/// count and wait timer, then advances the pattern.
		/// </summary>
		private void EndAttack(int randNextAttackPattern)
		{
			this.state = State.SHOW;
			this.isAttacking = false;
			moveCount = 0;
			this.waitStartTime = Time.timeSinceLevelLoad;

			SetNextAttack(randNextAttackPattern);
		}

		/// <summary>
		/// 弾を撃つ
		/// </summary>
		/// <returns></returns>
		public IEnumerator ShootFireball(
			Ammo.MoveType ammoType,
			int lane,
			float ammoSpeed,
			int wavefromDirection,
			float wavefromPeriod = 0,
			float dt = 0)
		{
			// One shot lasts as long as the SKILL animation. The ammo is released
			// attackMotionWaitTime into it, and the routine then waits out the rest; for example,
			// a 1.2 s animation with a 0.4 s motion wait fires at 0.4 s and returns at 1.2 s. A
			// motion wait longer than the animation clamps the rest to 0.
			boss.SetAnimation(Boss.AnimationType.SKILL);
			//アニメーションをチラ見できるように最大限待ってからアニメーションを再生する
			var afterAttackWaitLength = boss.GetAnimationTime(Boss.AnimationType.SKILL) - attackMaster.attackMotionWaitTime;
			if (afterAttackWaitLength < 0)
			{
				afterAttackWaitLength = 0;
			}
			// Type 3 bosses play se1 after attackSeWaitTime through PlaySeGobbit and se2 at the
			// shot; other types play se1 at the shot and se2 on a hit.
			if (master.type == 3)
			{
				StartCoroutine(this.PlaySeGobbit());
			}
			yield return new WaitForSeconds(attackMaster.attackMotionWaitTime);

			string attackSe;
			if (master.type != 3)
			{
				attackSe = attackMaster.se1;
			}
			else
			{
				attackSe = attackMaster.se2;
			}

			if (lastPlaySeTime != Time.time)
			{
				gameController.PlaySe(boss.transform, attackSe);
			}

			lastPlaySeTime = Time.time;
			// Vertical offset from the boss's lane to the shot's lane, so a shot aimed at another
			// lane starts at that lane's height while the boss stays where it is.
			float shiftY = GameController.laneY[lane] - GameController.laneY[this.lane];

			gameController.ammoManager.Shoot
				(this.ammoId,
				ammoSpeed,
				0,
				false,
				ammoType,
				Ammo.AmmoType.BOSS,
				dt,
				boss.transform,
				new Vector3(0, shiftY),
				hitAction: (Player target, Ammo ammo) =>
				{
					// On a hit, the target gets the boss type, damageTime, effect id and se3.
					target.HitBossAttack((BossMaster.Type)(this.master.type), attackMaster.damageTime, effectId, attackMaster.se3);
					if (master.type != 3)
					{
						gameController.PlaySe(target.transform, attackMaster.se2);
					}
				}, isHitClear: false, lane: lane, wavefromDirection: wavefromDirection, wavefromPeriod: wavefromPeriod);
			yield return new WaitForSeconds(afterAttackWaitLength);
		}

		private IEnumerator PlaySeGobbit()
		{
			yield return new WaitForSeconds(attackMaster.attackSeWaitTime);
			gameController.PlaySe(boss.transform, attackMaster.se1);
		}

		private void SetNextAttack(int randNum)
        {
			// LOOP steps through the patterns in order; with 3 patterns, index 2 wraps back to 0.
			// RANDOM takes the index rolled in CheckAttack, and other repeat types keep the
			// current pattern.
			if(master.repeatType == BossMaster.RepeatType.LOOP)
            {
				this.currentAttackPattern = (this.currentAttackPattern + 1) % master.pattern.Count;
			}

			if (master.repeatType == BossMaster.RepeatType.RANDOM)
			{
				this.currentAttackPattern = randNum;
			}

			attackMaster = master.pattern[currentAttackPattern];
        }

		#region 攻撃パターン
		private IEnumerator SingleAttack(int randNextAttackPattern)
		{
			// Set first so that CheckTarget starts no follow move or new attack until EndAttack.
			this.isAttacking = true;
			yield return ShootFireball(Ammo.MoveType.LEFT, this.lane, attackMaster.ammoSpeed, 0, 0, Time.deltaTime);
			EndAttack(randNextAttackPattern);
		}

		private IEnumerator MultipleInOrderAttack(
			int randAttackLane,
			int[] randAttackMovePoint,
			int randAttackNum,
			int randNextAttackPattern)
		{
			this.isAttacking = true;
			int attackLane = LaneChangeAttackDefault(randAttackLane);
			if (lane != attackLane)
            {
				yield return this.AttackLaneChange(attackLane);
            }
			// Local shot count, separate from the moveCount field.
			int moveCount = 0;

			int addLane = 0;
			// attackMovePoint 1 steps to higher lane indexes, 2 to lower ones, and any other value
			// uses the rolled direction bit.
			if (attackMaster.attackMovePoint == 1)
			{
				addLane = 1;
			}
			else if (attackMaster.attackMovePoint == 2)
			{
				addLane = -1;
			}
			else
			{
				addLane = randAttackMovePoint[0] == 0 ? -1 : 1;
			}
			int attackNum = attackMaster.attackNum != 0 ? attackMaster.attackNum : randAttackNum;

			while (moveCount < attackNum)
			{
				//投げモーションに見えるまで待つ
				yield return ShootFireball(Ammo.MoveType.LEFT, this.lane, attackMaster.ammoSpeed, 0, 0, Time.deltaTime);

				//間隔度数
				moveCount++;
				if (moveCount < attackNum)
				{
					yield return new WaitForSeconds(attackMaster.attackIntervalTime);
					// Lanes wrap around. Starting in lane 2 with step +1 and three shots, the boss
					// fires from lanes 2, 3 and 0, moving lanes before each later shot.
					attackLane += addLane;
					if (attackLane < 0)
					{
						attackLane = 3;
					}
					if (attackLane > 3)
					{
						attackLane = 0;
					}
					yield return this.AttackLaneChange(attackLane);
				}
			}

			EndAttack(randNextAttackPattern);
		}

		private IEnumerator MultipleAtOnceAttack(
			int randAttackLane,
			int[] randAttackMovePoint,
			int randAttackNum,
			int randNextAttackPattern)
		{
			this.isAttacking = true;
			int attackLane = LaneChangeAttackDefault(randAttackLane);
			if (lane != attackLane)
			{
				yield return this.AttackLaneChange(attackLane);
			}

			int attackNum = attackMaster.attackNum != 0 ? attackMaster.attackNum : randAttackNum;
			int checkLaneId = attackLane;
			int changeLaneValue = 0;
			// Here attackMovePoint 1 starts the zigzag at -1, the opposite sign from
			// MultipleInOrderAttack.
			if (attackMaster.attackMovePoint == 1)
			{
				changeLaneValue = -1;
			}
			else if (attackMaster.attackMovePoint == 2)
			{
				changeLaneValue = 1;
			}
			else
			{
				changeLaneValue = randAttackMovePoint[0] == 0 ? -1 : 1;
			}
			int checkLaneCount = 0;
			int shootCount = 0;

			List<int> attackLaneList = new List<int>();
			// Zigzags outward from the start lane with growing steps, skipping lanes outside 0 to
			// 3 and stopping after 7 tries. For example, start lane 1 with a first step of -1 and
			// three shots gives lanes 1, 0 (1-1) and 2 (0+2).
			while (checkLaneCount < 7 && shootCount < attackNum)
			{
				checkLaneCount++;
				if (checkLaneId >= 0 && checkLaneId <= 3)
				{
					attackLaneList.Add(checkLaneId);
					shootCount++;
				}
				checkLaneId += checkLaneCount * changeLaneValue;
				changeLaneValue *= -1;
			}

			// Every shot but the last starts in parallel; waiting on the last one delays EndAttack
			// until its SKILL animation ends.
			for (int i = 0; i < attackLaneList.Count; i++)
			{
				if (i + 1 == attackLaneList.Count)
                {
					yield return ShootFireball(Ammo.MoveType.LEFT, attackLaneList[i], attackMaster.ammoSpeed, 0, 0, Time.deltaTime);
				}
				else
				{
					StartCoroutine(ShootFireball(Ammo.MoveType.LEFT, attackLaneList[i], attackMaster.ammoSpeed, 0, 0, Time.deltaTime));
                }
			}

			EndAttack(randNextAttackPattern);
		}

		private IEnumerator SameLaneAtOnceAttack(
			int randAttackLane,
			int randAttackNum,
			int randNextAttackPattern)
		{
			this.isAttacking = true;
			int attackLane = LaneChangeAttackDefault(randAttackLane);
			if (lane != attackLane)
			{
				yield return this.AttackLaneChange(attackLane);
			}

			int attackNum = attackMaster.attackNum != 0 ? attackMaster.attackNum : randAttackNum;
			
			for(int i = 0; i < attackNum; i++)
            {
				// Each further shot in the same lane is slower by attackInterval, clamped at 0;
				// speed 10, interval 2 and three shots give 10, 8 and 6.
				var ammoSpeed = attackMaster.ammoSpeed - attackMaster.attackInterval * i;
				if(ammoSpeed < 0)
                {
					ammoSpeed = 0;
                }
				if (i + 1 == attackNum)
                {
					yield return ShootFireball(Ammo.MoveType.LEFT, this.lane, ammoSpeed, 0, 0, Time.deltaTime);
				}
				else
                {
					StartCoroutine(ShootFireball(Ammo.MoveType.LEFT, this.lane, ammoSpeed, 0, 0, Time.deltaTime));
                }
			}

			EndAttack(randNextAttackPattern);
		}

		private IEnumerator WavefromAttack(
			int randAttackLane,
			int[] randAttackMovePoint,
			int randAttackNum,
			int randNextAttackPattern)
		{
			this.isAttacking = true;
			int attackLane = LaneChangeAttackDefault(randAttackLane);
			if (lane != attackLane)
			{
				yield return this.AttackLaneChange(attackLane);
			}
			int attackNum = attackMaster.attackNum != 0 ? attackMaster.attackNum : randAttackNum;
			for(int i = 0; i < attackNum; i++)
            {
				// attackMovePoint 1 and 2 give fixed directions 0 and 1, while 3 uses each shot's
				// rolled bit.
				int direction = attackMaster.attackMovePoint - 1;
				if (direction == 2)
				{
					direction = randAttackMovePoint[i];
				}

				// attackInterval is passed as the wave period, while attackIntervalTime is the
				// pause between shots.
				yield return ShootFireball(Ammo.MoveType.WAVEFORM, this.lane, attackMaster.ammoSpeed, direction, attackMaster.attackInterval, Time.deltaTime);
				yield return new WaitForSeconds(attackMaster.attackIntervalTime);
			}

			EndAttack(randNextAttackPattern);
		}
		#endregion

		#region レーン移動
		/// <summary>
		/// レーンチェンジの判定
		/// </summary>
		private void CheckLaneChange()
		{
			//レーンチェンジしない場合
			if (lane == topPlayer.lane || this.isAttacking)
			{
				return;
			}
			
			//移動開始
			this.laneChangeSpeed = GameController.laneChangeSpeed * this.attackMaster.moveSpeedRate;
			// The follow move heads for the leader's targetLane, and its duration is the game's
			// lane-change time scaled by moveSpeedRate.
			this.targetLane = this.topPlayer.targetLane;
			this.targetY = GameController.laneY[targetLane];
			state = State.CHANGE_LANE;

			StartCoroutine(this.MoveLane());
		}

		/// <summary>
		/// Moves to a lane chosen by an attack. Passing true skips moveWaitTime, and the move is
		/// not counted toward attackMoveNum.
		/// </summary>
		private IEnumerator AttackLaneChange(int targetLane)
        {
			this.laneChangeSpeed = GameController.laneChangeSpeed * this.attackMaster.moveSpeedRate;
			this.targetLane = targetLane;
			this.targetY = GameController.laneY[targetLane];
			state = State.CHANGE_LANE;

			//移動が終わってから
			yield return this.MoveLane(true);
		}

		/// <summary>
		/// レーン移動
		/// </summary>
		private IEnumerator MoveLane(bool isAttackMove = false)
		{
			if (!isAttackMove)
			{
				//移動開始まで待機
				yield return new WaitForSeconds(attackMaster.moveWaitTime);
			}

			// If an attack began during the wait, the follow move is abandoned.
			if(isAttacking && !isAttackMove)
            {
				yield break;
            }

			moveStartY = boss.transform.localPosition.y;
			moveStartTime = Time.timeSinceLevelLoad;
			// The loop also ends when state leaves CHANGE_LANE, for example when a hit sets HIT;
			// lane then keeps its old value.
			while (state == State.CHANGE_LANE)
			{
				float t = Time.timeSinceLevelLoad - moveStartTime;
				float movedX = topPlayer.transform.localPosition.x + BOSS_X;

				//移動終了判定
				//ズレを考慮して、unityの誤差以外の時間も含める
				if (Mathf.Approximately(this.targetY, boss.transform.localPosition.y) || t > laneChangeSpeed)
				{
					this.lane = this.targetLane;
					// z comes from the lane; lane 2 gives -0.2.
					Utility.SetLocalPosition(boss.transform, movedX, this.targetY, -this.lane / 10.0f);

					if (!isAttackMove)
					{
						this.moveCount++;
						this.waitStartTime = Time.timeSinceLevelLoad;
					}

					state = State.SHOW;
					yield break;
				}

				//移動中
				float posY = Base.Util.Easing.easeOutQuad(t, moveStartY, this.targetY - moveStartY, laneChangeSpeed);
				Utility.SetLocalPosition(boss.transform, movedX, posY, float.NaN);
				yield return null;
			}
		}
		#endregion

		/// <summary>
		/// ボスにダメージ
		/// </summary>
		/// <param name="player"></param>
		/// <param name="damage"></param>
		public void AddDamage(Player player, int damage)
		{
			// Uses the same routing as attacks: applied directly in single play, otherwise sent to
			// all clients by the owner of the hitting player.
			if (gameController.IsSingle())
			{
				this.AddDamageRpc(player.id, damage);
			}
			else if (player.IsMine())
			{
				view.RPC("AddDamageRpc", PhotonTargets.All, player.id, damage);
			}
		}

		[PunRPC]
		void AddDamageRpc(int playerId, int damage)
		{
			//無敵フラグオンの時は効かない
			if (isInvincible)
			{
				return;
			}
			//hpが０のときは効かない
			if (hp <= 0)
			{
				return;
			}
			if (damage < 0)
			{
				return;
			}

			var player = gameController.GetPlayer(playerId);
            if (player == null)
            {
				return;
            }
			//プレイヤーのリーダースキル適用
			float rate_up = player.GetLeaderSkillEffectValue(player.GetActiveRacer().index, LeaderSkillMaster.EffectType.NUSHI_ATTACK_UP);
			// The leader skill bonus is a percentage; damage 10 with a 25 bonus adds 2.5,
			// truncated to 2, for 12.
			float plus = damage * (rate_up / 100);
			damage += (int)plus;
			hp -= damage;
			// HP is clamped at 0 and the kill is written to the race data; isBossDestroyedByMe is
			// set only on the client that owns the player.
			if (hp <= 0)
			{
				var raceData = UserData.GetRaceData();
				hp = 0;
				raceData.stat.isBossDestroyed = true;
				raceData.destroyBossPlayerId = player.id;
				raceData.isDestroyBoss = true;
				if (player.IsMine())
				{
					raceData.stat.isBossDestroyedByMe = true;
				}
			}

			// For example, 30 of 120 HP gives 0.25, which shows the blink bar; exactly 0 plays the
			// destroy animation.
			bossStatus.SetHpRate((float)hp / hpMax);

			// HIT also ends a running MoveLane loop, which requires CHANGE_LANE.
			state = State.HIT;
			StartCoroutine(this.HitRoutine());
		}

		/// <summary>
		/// ヒットモーション
		/// </summary>
		/// <returns></returns>
		private IEnumerator HitRoutine()
		{
			boss.SetAnimation(Boss.AnimationType.HIT);
			yield return new WaitForSeconds(boss.GetAnimationTime(Boss.AnimationType.HIT));
			// A defeated boss leaves after the hit animation; otherwise it returns to SHOW.
			if (hp <= 0f)
			{
				Leave();
				yield break;
			}
			state = State.SHOW;
		}


	}
}
