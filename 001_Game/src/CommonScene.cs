using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Game.Util;

/// <summary>
/// 常駐する共通シーン (Constants.SCENE_COMMON). It plays the transition chosen for the next scene
/// change: InactiveEffect covers the screen as the old scene ends, ActiveEffect uncovers it once
/// the new one has loaded. The choice is static so it can be made before this scene is loaded.
/// </summary>
public class CommonScene : BaseGameScene {

	private enum TransitionType {
		NONE,
		FADE,
		WIPE,
		WIPE2,
		RACE,
	}

	private static CommonScene instance;

	private static TransitionType transitionType = TransitionType.FADE;
	private static LongTransition.Mode fadeMode = LongTransition.Mode.SHORT;
	private static bool wipeRight = true;

	[SerializeField]
	private LongTransition fadeTransition;
	[SerializeField]
	private WipeTransition wipeTransition;
	[SerializeField]
	private Wipe2Transition wipe2Transition;
	[SerializeField]
	private RaceTransition raceTransition;
	[SerializeField]
	private GameObject raceTransitionTimer;
	[SerializeField]
	private Image fadeMask;
	// The tutorial's guide lives in this always-loaded scene.
	[SerializeField]
	private Tutorial.TutorialScreen tutorialScreen;

	[SerializeField]
	private GameObject commonBgPrefab;
	[SerializeField]
	private GameObject homeBgPrefab;
	[SerializeField]
	private GameObject questShipPrefab;
	[SerializeField]
	private GameObject raceMenuBgPrefab;
	[SerializeField]
	private GameObject effectPrefab;
	[SerializeField]
	private NiconicoManager niconicoManager;
	[SerializeField]
	private Tutorial.HelpScreen helpScreen;

	private bool isActiveEffect;

	private void Awake() {
		instance = this;
	}

	private void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	public static CommonScene GetInstance() {
		return instance;
	}

	public NiconicoManager getNiconicoManager() {
		return niconicoManager;
	}

	public static void SetFadeTransition(LongTransition.Mode mode) {
		transitionType = TransitionType.FADE;
		fadeMode = mode;
	}

	/// <summary>
	/// The curtain moves to the right unless isRight is false.
	/// </summary>
	public static void SetWipeTransition(bool isRight = true) {
		transitionType = TransitionType.WIPE;
		wipeRight = isRight;
	}

	public static void SetWipe2Transition(bool isReverse) {
		transitionType = TransitionType.WIPE2;
	}

	public static void SetRaceTransition() {
		transitionType = TransitionType.RACE;
	}

	public static void SetNullTransition() {
		transitionType = TransitionType.NONE;
	}

	/// <summary>
	/// True while the transition is covering or uncovering the screen.
	/// </summary>
	public static bool IsActiveTransition() {
		return instance != null && instance.isActiveEffect;
	}

	public bool IsActiveEffect() {
		return isActiveEffect;
	}

	public static IEnumerator Fade(Color color, float a0, float a1, float t) {
		return ScreenUtil.Fade(instance.fadeMask, color, a0, a1, t);
	}

	private AbstractTransition GetTransition() {
		switch (transitionType) {
		case TransitionType.FADE:
			fadeTransition.SetMode(fadeMode);
			return fadeTransition;
		case TransitionType.WIPE:
			wipeTransition.SetDirection(!wipeRight);
			return wipeTransition;
		case TransitionType.WIPE2:
			return wipe2Transition;
		case TransitionType.RACE:
			return raceTransition;
		}
		return null;
	}

	public override IEnumerator InactiveEffect() {
		var transition = GetTransition();
		if (transition == null) {
			yield break;
		}
		isActiveEffect = true;
		yield return StartCoroutine(transition.InactiveEffect());
		isActiveEffect = false;
	}

	public override IEnumerator ActiveEffect() {
		var transition = GetTransition();
		if (transition == null) {
			yield break;
		}
		isActiveEffect = true;
		yield return StartCoroutine(transition.ActiveEffect());
		isActiveEffect = false;
	}

	public void ResetTransition() {
		fadeTransition.Reset();
		wipeTransition.Reset();
		wipe2Transition.Reset();
		raceTransition.Reset();
		isActiveEffect = false;
	}

	public void DeleteRaceTransitionTimer() {
		if (raceTransitionTimer != null) {
			Destroy(raceTransitionTimer);
		}
	}

	public GameObject GetCommonBgPrefab() {
		return commonBgPrefab;
	}

	public GameObject GetHomeBgPrefab() {
		return homeBgPrefab;
	}

	public GameObject GetQuestShipPrefab() {
		return questShipPrefab;
	}

	public GameObject GetRaceMenuBgPrefab() {
		return raceMenuBgPrefab;
	}

	public GameObject GetEffectPrefab() {
		return effectPrefab;
	}
}
