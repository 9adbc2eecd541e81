/*
 * Drives the gacha movie's bird from event methods: each one plays a sound effect and, for the
 * firing, flying and hit stages, switches the GachaMovieController mode. It also chooses the
 * bird's Spine animation. OnHitAnimation only records "hit2" for the next restart. OnRelease plays
 * "hit3" at once. Awake hooks the bird's SkeletonAnimation helper so that face 2 is turned on
 * around a restart while "hit2" is the starting animation.
 */
using UnityEngine;
using Game.Core;
using GachaResult;
using Game.Core.Data;
using Spine.Unity;
using Coffee.UIExtensions;

namespace GachaMovie {
	/// <summary>
	/// Movie.
	/// </summary>
    public class Movie : MonoBehaviour{

		/// <summary>
        /// バードスケルトンアニメーション.
		/// </summary>
        [SerializeField] SkeletonGraphic bird = null;

		/// <summary>
		/// バードの顔2.
		/// </summary>
        [SerializeField] GameObject birdFace2 = null;
        /// <summary>
        /// ガチャムービーコントローラー.
        /// </summary>
        [SerializeField] GachaMovieController gachaMovieController = null;

        /// <summary>
        /// The setters only store these callbacks. The helper calls OnWait from its OnEnable and
        /// OnAppear on its next Update, so they fire only when the bird object is enabled.
        /// </summary>
        void Awake(){
            var skeletonAnimation = bird.GetComponent<SkeletonAnimation>();
            skeletonAnimation.OnAppear = OnBirdAppear;
            skeletonAnimation.OnWait = OnBirdWait;
        }

        public void OnCannon(){
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RACE_CHARA_CHANGE);
        }

        public void OnFiring(){
            // ギミック演出開始
            gachaMovieController.setMode(GachaMovieController.Mode.MODE_CANNON);

            Game.Sound.SoundPlayer.PlaySe(25);
        }

        // 飛翔SE
        public void OnFlying()
        {
            Game.Sound.SoundPlayer.PlaySe(41);
            gachaMovieController.setMode(GachaMovieController.Mode.MODE_FLY);
        }

        //　ヒットSE
        public void OnHit()
        {
            gachaMovieController.setMode(GachaMovieController.Mode.MODE_CRASH);
            Game.Sound.SoundPlayer.PlaySe(26);
        }

        // ヒビSE
        public void OnCrack() {
            Game.Sound.SoundPlayer.PlaySe(27);
        }

        // 割れたSE
        public void OnCrash() {
            Game.Sound.SoundPlayer.PlaySe(28);
        }

        public void OnRelease() {
            Game.Sound.SoundPlayer.PlaySe(29);
            playCrashBird();
        }

        // 脱力した鳥再生
        void playCrashBird() {
            var skeletonAnimation = bird.GetComponent<SkeletonGraphic>();
            bird.startingAnimation = "hit3";
            // Setting track 0 replaces whatever is running, so "hit3" takes over at once and loops
            // only if startingLoop is set.
            skeletonAnimation.AnimationState.SetAnimation(0 , skeletonAnimation.startingAnimation , skeletonAnimation.startingLoop);
        }

        // ダメージ２
        public void OnHitAnimation() {
            // Only the name is recorded and nothing plays here. "hit2" starts the next time the
            // bird's helper runs OnEnable, which also triggers the face checks below.
            bird.startingAnimation = "hit2";
        }

        // 表示タイミング
        void OnBirdAppear() {
            // Face 2 is shown at the frame the bird is moved back on screen, after OnBirdWait
            // showed it during the off-screen start.
            if (bird.startingAnimation == "hit2") {
                birdFace2.SetActive(true);
            }
        }

        // ループタイミング
        void OnBirdWait() {
            if (bird.startingAnimation == "hit2") {
                birdFace2.SetActive(true);
            }
        }
    }
}
