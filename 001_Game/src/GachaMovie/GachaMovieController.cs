/*
 * Plays the gacha draw animation from the draw response held in UserData. Init picks the
 * highest-rarity result and sets Animator parameters and the Spine background and bird starting
 * animations for it, with random variants for rarities 4 and 5; it also gives each result slot an
 * egg or treasure-box sprite. Update waits for a tap in the Gachabeforewait state to fire the go
 * trigger, ends when a final hit state finishes, and shows the skip button according to mode;
 * onClickPartSkip jumps ahead one stage per call. SetEnd runs once and hands over to onPickup or
 * onResult, and OnEscape routes the back key to the same actions.
 */
using System;
using Farm;
using Game.Core.Net;
using Base.Util;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Security.Cryptography;
using Base.Ui;

namespace GachaMovie
{
	public class GachaMovieController : MonoBehaviour, IEscapeHandler
	{
		[SerializeField]
		private Animator animator = null;
		[SerializeField]
		private GachaMovieScene gachaMovieScene = null;

		[SerializeField]
		private SkeletonGraphic background = null;
		[SerializeField]
		private SkeletonGraphic bird = null;
		[SerializeField]
		private Image[] eggs = null;
		[SerializeField]
		private Sprite rea3Egg = null;
		[SerializeField]
		private Sprite rea4Egg = null;
		[SerializeField]
		private Sprite rea5Egg = null;		
		[SerializeField]
		private Sprite treasureBox = null;

		[SerializeField]
		private Renderer effect = null;
		[SerializeField]
		private GameObject before = null;
		[SerializeField]
		private GameObject after = null;
		[SerializeField]
		private GameObject skipButton = null;
		/// <summary>
		/// Turned on by Init and off by SetWaitAnimation.
		/// </summary>
		[SerializeField]
		private GameObject[] readyDisnables = null;

		/// <summary>
		/// Frozen with timeScale 0 in SetWaitAnimation and restored to 1 by Init.
		/// </summary>
		[SerializeField]
		private SkeletonGraphic[] skeletonGraphics = null;
		[SerializeField]
		private GameObject dummyBackground = null;

		[SerializeField]
		private GameObject birdFace2 = null;

		/// <summary>
		/// Set by Init and called from SetEnd.
		/// </summary>
		System.Action onPickup;
		System.Action onResult;
		/// <summary>
		/// The skip button shows only while this is true; SetEnd clears it.
		/// </summary>
		bool isActive = false;
		string initEffectLayerName;
		/// <summary>
		/// Order matters: Update treats MODE_CANNON and every later value as stages in which the
		/// skip button shows.
		/// </summary>
		public enum Mode
		{
			MODE_WAIT,
			MODE_CANNON,
			MODE_FLY,
			MODE_CRASH
		}
		Mode mode;
		/// <summary>
		/// Apart from this setter, only onClickPartSkip changes the mode.
		/// </summary>
		public void setMode(Mode mode)
		{
			this.mode = mode;
		}

		/// <summary>
		/// Nothing in this class clears it, so SetEnd's callbacks run at most once per instance.
		/// </summary>
		bool isEnd = false;


		private void Awake ()
		{
			this.effect.sortingLayerName = "Default";
		}

		/// <summary>
		/// When a draw response is already present, the movie is held in its waiting pose. The
		/// before object is shown, after is hidden, the Animator is off, skeletons are frozen and
		/// the ready objects stay hidden until Init.
		/// </summary>
		void OnEnable ()
		{
			GachaData gachaData = UserData.GetGachaData ();
			if (gachaData.gachaDrawResponse != null) {
				SetWaitAnimation ();
			}
		}

		public void Init (System.Action onPickup, System.Action onResult)
		{
			dummyBackground.SetActive (true);
			//スピード変更していたものを通常に戻す
			for (int i=0; i<this.skeletonGraphics.Length; i++) {
				this.skeletonGraphics [i].timeScale = 1f;
			}
			for (int i = 0; i < this.readyDisnables.Length; ++i) {
				this.readyDisnables [i].SetActive (true);
			}
			animator.enabled = true;
			isActive = true;
			this.onPickup = onPickup;
			this.onResult = onResult;
			GachaData gachaData = UserData.GetGachaData ();

			// Without a draw response, only the first background variant is set; no parameters or
			// eggs are configured.
			if (gachaData.gachaDrawResponse == null) {
				background.startingAnimation = "gachabg1_1";
				bird.startingAnimation = "gachabg1_1";
				return;
			}
			
			GachaResultData[] results = gachaData.gachaDrawResponse.results;
				
			// Strict greater-than keeps the first of equal rarities, and items (kind "1") count as
			// rarity 3. For rarities 3, 5, 4, 5 the result is highRare 5 at index 1.
			int highRareIndex = 0;
			int highRare = 0;
			
			for (int i = 0; i < results.Length; ++i) {
				int reality;
				if (results [i].kind == "1") {
					ItemResponseData itemData = gachaData.gachaDrawResponse.items [results [i].item_id];
					reality = 3;
				} else {
					CharacterResponseData characterResponseData = gachaData.gachaDrawResponse.characters [results [i].character_id];
					reality = StringUtil.ToInt (characterResponseData.reality);
				}
				if (reality > highRare) {
					highRare = reality;
					highRareIndex = i;
				}
			}

			// When the top result is a character missing from characters, the default animation
			// plays with no parameters or eggs set.
			if(results[highRareIndex].kind =="1"){
				
			}else if(!gachaData.gachaDrawResponse.characters.ContainsKey (results [highRareIndex].character_id)){
				animator.Play("Gachabefore");
				return;
			}

			// An item at the top gets the same setup as a rarity-3 character.
			if(results[highRareIndex].kind =="1"){
				background.startingAnimation = "gachabg1_1";
				bgAnimName = "gachabg1_2";
				bird.startingAnimation = "gachabg1_1";
				animator.SetInteger ("fly", 1);
				animator.SetInteger ("rare3",1);
				animator.SetInteger ("hit01to02", 0);
			}else{
				CharacterResponseData characterResponseData = gachaData.gachaDrawResponse.characters[results[highRareIndex].character_id];
				switch (StringUtil.ToInt (characterResponseData.reality)) {
				case 3:
					background.startingAnimation = "gachabg1_1";
					bgAnimName = "gachabg1_2";
					bird.startingAnimation = "gachabg1_1";
					animator.SetInteger ("fly", 1);
					animator.SetInteger ("rare3",1);
					animator.SetInteger ("hit01to02", 0);
					break;
				case 4:
					animator.SetInteger ("rare4", 1);
					animator.SetInteger ("hit01to02", 1);
					animator.SetInteger ("hit02to03", 0);
					// Random.Range with int bounds excludes the maximum, giving 0 to 99. About 30%
					// of rarity-4 draws therefore use the first background with fly 1, and the
					// rest use the second with fly 2.
					if (UnityEngine.Random.Range (0, 100) < 30) {
						background.startingAnimation = "gachabg1_1";
						bgAnimName = "gachabg1_2";
						bird.startingAnimation = "gachabg1_1";
						animator.SetInteger ("fly", 1);
					} else {
						background.startingAnimation = "gachabg2_1";
						bgAnimName = "gachabg2_2";
						bird.startingAnimation = "gachabg2_1";
						animator.SetInteger ("fly", 2);
					}
                    break;
				case 5:
					// 0 to 14 gives variant 1 with rateValue 0, 15 to 29 gives variant 2 with
					// rateValue 1, and 30 to 99 gives variant 3 with rateValue 2.
					int rand = UnityEngine.Random.Range(0, 100);
					if (rand < 15) {
						background.startingAnimation = "gachabg1_1";
						bgAnimName = "gachabg1_2";
						bird.startingAnimation = "gachabg1_1";
						animator.SetInteger ("fly", 1);
						rateValue = 0;

					}else if (rand < 30) {
						background.startingAnimation = "gachabg2_1";
						bgAnimName = "gachabg2_2";
						bird.startingAnimation = "gachabg2_1";
						animator.SetInteger ("fly", 2);
						rateValue = 1;
					}
					else {
						background.startingAnimation = "gachabg3_1";
						bgAnimName = "gachabg3_2";
						bird.startingAnimation = "gachabg3_1";
						animator.SetInteger ("fly", 3);
						rateValue = 2;
					}
					// Both hit flags set to 1 mark a rarity-5 draw for onClickPartSkip.
					animator.SetInteger ("rare3",0);
					animator.SetInteger ("rare4",0);
					animator.SetInteger ("hit01to02", 1);
					animator.SetInteger ("hit02to03", 1);
					break;
				// Other rarities leave the parameters and animations as they were.
				default:
					break;
				}
			}
			animator.Play("Gachabefore");
			// One egg is used per result, up to the number of eggs, and spare eggs are hidden. If
			// the top result is an item, every egg shows the treasure box; a reality other than
			// "3", "4" or "5" keeps the egg's previous sprite.
			for (int i = 0; i < eggs.Length; ++i) {
				if (i < results.Length) {
					if (results [highRareIndex].kind == "1" || results [i].kind == "1") {
						eggs [i].sprite = treasureBox;
					} else {
						switch (gachaData.gachaDrawResponse.characters [results [i].character_id].reality) {
                            case "3":
							    eggs [i].sprite = rea3Egg;
                                break;
                            case "4":
							    eggs [i].sprite = rea4Egg;
                                break;
                            case "5":
							    eggs [i].sprite = rea5Egg;
                                break;
					    }
					}
					eggs [i].gameObject.SetActive (true);
				} else {
					eggs [i].gameObject.SetActive (false);
				}
			}

		}

		public void OnClickSkip ()
		{
			SetEnd ();
		}

		/// <summary>
		/// Set only in the rarity-5 branch; it chooses the hit animation in onClickPartSkip.
		/// </summary>
		int rateValue;

		public void OnCannon()
		{
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
		}

		void Update ()
		{

			// States on layer 0 are matched by their full path hash.
			var info = this.animator.GetCurrentAnimatorStateInfo (0);
			if (info.fullPathHash == Animator.StringToHash ("Base Layer.Gachabeforewait")) {
				if (Input.GetButtonDown ("Fire1")) {
					Go ();
				}
			} else if (info.fullPathHash == Animator.StringToHash ("Base Layer.Gachamovie_hit03") ||
				info.fullPathHash == Animator.StringToHash ("Base Layer.Gachamovie_hit02after") ||
				info.fullPathHash == Animator.StringToHash ("Base Layer.Gachamovie_hit01after")) {
				
				// normalizedTime reaches 1 once the state has played through a full time.
				if (info.normalizedTime >= 1.0f) {
					SetEnd ();
				}
			}

			//スキップボタン表示有無切り替え	
			if (isActive && (int)mode >= (int)Mode.MODE_CANNON) {	
				skipButton.SetActive (true);
			} else {	
				skipButton.SetActive (false);
			}
		}

		void Go ()
		{
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_GACHA_BASE);
			animator.SetTrigger ("go");
		}

		/// <summary>
		/// Each call advances one stage. From MODE_CANNON it plays the fly state named by the fly
		/// parameter, so fly 2 gives "Gachamovie_fly02"; from MODE_FLY it picks a hit state; from
		/// MODE_CRASH it ends the movie.
		/// </summary>
		public void onClickPartSkip ()
		{
			if (mode == Mode.MODE_CANNON) {
				this.animator.Play ("Gachamovie_fly0" + animator.GetInteger ("fly"));
				mode = Mode.MODE_FLY;
			} else if (mode == Mode.MODE_FLY) {
				// bgAnimName holds the second-stage background chosen in Init.
				this.background.startingAnimation = bgAnimName;
				// For rarity 5, rateValue 0 plays Gachamovie_hit02 with bird hit01, 1 plays
				// Gachamovie_hit01 with bird hit02, and 2 plays Gachamovie_hit03 with bird hit03.
				// birdFace2 shows for 0 and 1.
				if (animator.GetInteger ("hit01to02") == 1 && animator.GetInteger ("hit02to03") == 1) {
					if (rateValue == 0) {
						birdFace2.gameObject.SetActive (true);
						animator.Play ("Gachamovie_hit02");
						bird.startingAnimation = "hit01";
					} else if (rateValue == 1) {
						birdFace2.gameObject.SetActive (true);
						animator.Play ("Gachamovie_hit01");
						bird.startingAnimation = "hit02";
					} else if (rateValue == 2) {
						animator.Play ("Gachamovie_hit03");
						bird.startingAnimation = "hit03";
					} else {
						animator.Play ("Gachamovie_hit03");
						bird.startingAnimation = "hit03";
					}
				} else if (animator.GetInteger ("hit01to02") == 1) {
					animator.Play ("Gachamovie_hit01");
					bird.startingAnimation = "hit02";
				} else if (animator.GetInteger ("hit01to02") == 0) {
					
					animator.Play ("Gachamovie_hit01");
					bird.startingAnimation = "hit01";
				}

				// startingAnimation only takes effect when the skeleton initialises, so the
				// background animation is applied to track 0 here directly.
				this.background.AnimationState.SetAnimation (0, background.startingAnimation, background.startingLoop);
				mode = Mode.MODE_CRASH;
			} else if (mode == Mode.MODE_CRASH) {
				SetEnd ();
			}
		}

		void SetWaitAnimation ()
		{
			this.before.SetActive (true);
			this.after.SetActive (false);
			this.animator.enabled = false;
			for (int i=0; i<this.skeletonGraphics.Length; i++) {
				this.skeletonGraphics [i].timeScale = 0f;
			}
			for (int i = 0; i < this.readyDisnables.Length; ++i) {
				this.readyDisnables [i].SetActive (false);
			}

		}

		/// <summary>
		/// Second-stage background animation name, set in Init and applied in onClickPartSkip.
		/// </summary>
		private string bgAnimName;

		/// <summary>
		/// The guard stops a skip and a finished hit state from both ending the movie.
		/// </summary>
		void SetEnd ()
		{
			if (isEnd) {
				return;
			}
			isEnd = true;
			isActive = false;
			GachaData gachaData = UserData.GetGachaData ();
			GachaResultData[] results = gachaData.gachaDrawResponse.results;
			// Resets emissionsCount in the shared gacha data before handing over.
			gachaData.emissionsCount = 0;

            // Only a single result of kind "2" goes to onPickup; item results and multi-draws go
            // to onResult.
            bool isPick = results.Length <= 1 && results [0].kind == "2";
            if (isPick) {
				this.onPickup ();
			} else {
				this.onResult ();
			}
		}

		/// <summary>
		/// Returns true when the back key was used. In the waiting state it starts the movie;
		/// otherwise a visible skip button has its click invoked.
		/// </summary>
		public bool OnEscape ()
		{
			if (this.animator.GetCurrentAnimatorStateInfo (0).IsName ("Base Layer.Gachabeforewait")) {
				Go ();
				return true;
			}
			if (skipButton.activeInHierarchy) {
				skipButton.GetComponent<Button> ().onClick.Invoke ();
				return true;
			}
			return false;
		}
	}
}
