/*
 * Shared header and footer scene that other menu scenes load under themselves. It keeps one static
 * instance so any screen can reach it through static helpers, which do nothing while the instance
 * is absent. Init sets up the header and footer and turns the common buttons on, ActiveEffect and
 * InactiveEffect play the menu in and out animations, and OnUpdate checks for invites unless the
 * game is returning to the title. Screens set the three Click events to run their own step before
 * the header or footer moves to another scene, and they borrow the mask with SetMaskActive and
 * SetMaskInactive.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Game;

/// <summary>
/// 共通メニューシーン (Constants.SCENE_COMMON_MENU): BaseMenuScene のサブシーンとして読まれ、
/// ヘッダ (CommonHeader)・フッタ (CommonFooter)・獲得演出・招待の確認 (Recruit) をまとめる。
/// 自身は BaseMenuScene ではない (BaseMenuScene だと自分をサブシーンとして読んでしまう)。
/// </summary>
public class CommonMenuScene : BaseGameScene {
	[SerializeField] private CommonHeader header;
	[SerializeField] private CommonFooter footer;
	[SerializeField] private Recruit recruit;
	/// <summary>ヘッダ・フッタの出入りアニメーション</summary>
	[SerializeField] private Animator menuAnimator;
	[SerializeField] private Animator acquisitionCoinAnimator;
	[SerializeField] private Animator acquisitionDiamondAnimator;
	[SerializeField] private Animator soulConversionAnimator;
	[SerializeField] private Text soulConversionText;
	/// <summary>上に重なったシーンの後ろを覆うマスク</summary>
	[SerializeField] private GameObject mask;
	[SerializeField] private GameObject actionIcons;

	/// <summary>ヘッダのボタンで画面を離れる直前に呼ばれる (開いている画面が設定する)</summary>
	public Action ClickDepartEvent;
	public Action ClickDiamondShopEvent;
	public Action ClickHomeEvent;

	/// <summary>タイトルへ戻るところ (招待の確認をやめる)</summary>
	public bool isReturnTitle;

	/// <summary>false の間、表示時のメニュー登場アニメーションを流さない (PlayInMenuAnim で後から流す)</summary>
	public static bool IsNeedsAnimation = true;

	/// <summary>
	/// Set in Awake; the static helpers check it for null because this scene may not be loaded yet.
	/// </summary>
	private static CommonMenuScene instance;
	private Transform maskParent;
	/// <summary>
	/// Last value given to SetCommonButton, so UpdateHomeButton and UpdateShopButton never enable a
	/// button the screen has turned off.
	/// </summary>
	private bool commonButtonEnabled = true;

	public Button HomeButton {
		get { return footer.HomeButton; }
	}

	public Animator AcquisitionCoinAnimator {
		get { return acquisitionCoinAnimator; }
	}

	public static CommonMenuScene GetInstance() {
		return instance;
	}

	private void Awake() {
		instance = this;
	}

	public override void Init() {
		base.Init();
		isReturnTitle = false;
		header.Setup();
		footer.Setup();
		SetCommonButton(true);
	}

	public override IEnumerator ActiveEffect() {
		if (!IsNeedsAnimation) {
			yield break;
		}
		yield return PlayMenuAnimation("Menu_in");
	}

	public override IEnumerator InactiveEffect() {
		// The base effect runs first, then the menu slides out.
		yield return base.InactiveEffect();
		yield return PlayMenuAnimation("Menu_out");
	}

	public override void OnHide() {
		base.OnHide();
		header.OnHide();
	}

	public override void OnUpdate() {
		if (!isReturnTitle) {
			recruit.CheckRecruit();
		}
	}

	private IEnumerator PlayMenuAnimation(string state) {
		menuAnimator.Play(state, 0, 0f);
		// 1フレーム待ってからステートの長さを読む
		yield return null;
		yield return new WaitForSeconds(menuAnimator.GetCurrentAnimatorStateInfo(0).length);
	}

	#region ヘッダ・フッタ

	public static void PlayInMenuAnim() {
		if (instance != null) {
			instance.menuAnimator.Play("Menu_in", 0, 0f);
		}
	}

	public static void UpdateHeader() {
		if (instance != null) {
			instance.header.UpdateValues();
		}
	}

	/// <summary>
	/// ホームを前面に表示しているときだけホームボタンを押せなくする (牧場表示中や上に別のシーンがある間は押せる)
	/// </summary>
	public static void UpdateHomeButton() {
		if (instance == null) {
			return;
		}
		// All four conditions must hold, and when HomeScene has no instance the check stops before
		// GetCurrentMode is called.
		bool onHome = SceneManager.GetActiveScene().name == Constants.SCENE_HOME && HomeScene.GetInstance() != null
			&& HomeScene.GetCurrentMode() == HomeScene.Mode.HOME && HomeScene.IsActiveStatic();
		instance.footer.SetEnabledHomeButton(instance.commonButtonEnabled && !onHome);
	}

	/// <summary>
	/// ショップ表示中は今のショップ画面へのボタンを押せなくする
	/// </summary>
	public static void UpdateShopButton() {
		if (instance == null) {
			return;
		}
		if (SceneManager.GetActiveScene().name == Constants.SCENE_SHOP) {
			// Inside the shop, the header is given the current mode rather than
			// commonButtonEnabled.
			instance.header.SetEnabledShopButton(ShopScene.GetCurrentMode());
		} else {
			instance.header.SetEnabledShopButton(instance.commonButtonEnabled);
		}
	}

	public void SetCommonButton(bool b) {
		commonButtonEnabled = b;
		header.SetEnabledHeaderButton(b);
		footer.SetEnabledHomeButton(b);
		// Disabling only needs the plain off state; enabling recomputes the home and shop buttons
		// so the button for the screen already shown stays off.
		if (b) {
			UpdateHomeButton();
			UpdateShopButton();
		}
	}

	public void setEnableActionIcons(bool b) {
		actionIcons.SetActive(b);
	}

	public static void SetFocusActivityButton(bool b) {
		if (instance != null) {
			instance.header.SetFocusActivityButton(b);
		}
	}

	public static void SetFocusCoinButton(bool b) {
		if (instance != null) {
			instance.header.SetFocusCoinButton(b);
		}
	}

	public static void SetFocusDiamondButton(bool b) {
		if (instance != null) {
			instance.header.SetFocusDiamondButton(b);
		}
	}

	public static void InitButtonFocus() {
		if (instance != null) {
			instance.header.InitButtonFocus();
		}
	}

	public void SetMaskActive(Transform parent) {
		// The original parent is recorded only once, so a second call while the mask is borrowed
		// does not record the borrowed parent.
		if (maskParent == null) {
			maskParent = mask.transform.parent;
		}
		mask.transform.SetParent(parent, false);
		// As first sibling, the mask draws behind the parent's other children.
		mask.transform.SetAsFirstSibling();
		mask.SetActive(true);
	}

	public void SetMaskInactive() {
		// Returns the mask to the parent recorded by SetMaskActive, so that call must come first.
		mask.transform.SetParent(maskParent, false);
		mask.SetActive(false);
	}

	#endregion

	#region ボタン

	/// <summary>コインボタン: ヒヨコ百貨店へ</summary>
	public void OnClickDepart() {
		if (ClickDepartEvent != null) {
			ClickDepartEvent();
		}
		GotoShop(ShopScene.Mode.DEPART);
	}

	/// <summary>ダイヤボタン: ダイヤ購入へ</summary>
	public void OnClickDiamondShop() {
		if (ClickDiamondShopEvent != null) {
			ClickDiamondShopEvent();
		}
		GotoShop(ShopScene.Mode.DIAMOND);
	}

	/// <summary>
	/// ホームの上に重なったシーンは閉じてホームに戻し、それ以外はホームへ遷移する
	/// </summary>
	public void OnClickHome() {
		if (ClickHomeEvent != null) {
			ClickHomeEvent();
		}
		// front is read before any closing starts.
		BaseScene front = SceneController.GetActiveBaseScene();
		int count = SceneController.sceneStack.Count;
		// Example: a stack of Home, Shop and WebView gives count 3, so CloseScene receives 2, the
		// number of entries above Home, before GoHome runs.
		if (count > 0 && SceneController.sceneStack[0] == Constants.SCENE_HOME && HomeScene.GetInstance() != null) {
			if (count > 1) {
				StartCoroutine(front.CloseScene(count - 1));
			}
			HomeScene.GetInstance().GoHome();
			return;
		}
		// Home is not at the bottom of the stack, or it has no instance, so the active scene
		// changes to Home.
		front.ChangeScene(Constants.SCENE_HOME);
	}

	/// <summary>
	/// ショップ表示中ならモードだけ切り替え、そうでなければ指定モードでショップへ遷移する
	/// </summary>
	public static void GotoShop(ShopScene.Mode mode) {
		if (SceneManager.GetActiveScene().name == Constants.SCENE_SHOP && ShopScene.GetInstance() != null) {
			// Picking the mode already shown does nothing.
			if (ShopScene.GetCurrentMode() != mode) {
				ShopScene.GetInstance().SetScreenModeWithWipe(mode);
			}
			return;
		}
		// The mode is stored before the scene change so the shop can open on it.
		ShopScene.SetStartMode(mode);
		SceneController.GetActiveBaseScene().ChangeScene(Constants.SCENE_SHOP);
	}

	#endregion

	#region 獲得演出

	public static void PlayCoinAcquisitionAnimation() {
		if (instance != null) {
			instance.header.PlayCountUpCoinAnimation();
			instance.StartCoroutine(instance.PlayEffect(instance.acquisitionCoinAnimator, "Acquisition"));
		}
	}

	public static void PlayDiamondAcquisitionAnimation() {
		if (instance != null) {
			instance.header.PlayCountUpDiamondAnimation();
			instance.StartCoroutine(instance.PlayEffect(instance.acquisitionDiamondAnimator, "Acquisition"));
		}
	}

	/// <summary>増えた方 (コイン・ダイヤ) の獲得演出を流す</summary>
	public static void PlayAcquisitionAnimation(long lastCoin, long lastDiamond) {
		PlayerData playerData = UserData.GetPlayerData();
		// Each currency is compared with its value from before the change, so both effects can
		// play together and a drop plays neither.
		if (playerData.coin > lastCoin) {
			PlayCoinAcquisitionAnimation();
		}
		if (playerData.diamond > lastDiamond) {
			PlayDiamondAcquisitionAnimation();
		}
	}

	/// <summary>経験値のカウントアップが終わるまで待つ</summary>
	public static IEnumerator PlayExpAcquisitionAnimation() {
		if (instance == null) {
			yield break;
		}
		yield return instance.header.CountUpExpAnimation();
	}

	/// <summary>ソウル変換の演出 (num が空か "0" なら何もしない)</summary>
	public void AwakeSoulSonversion(string num) {
		if (string.IsNullOrEmpty(num) || num == "0") {
			return;
		}
		// Example: num "3" shows ×3.
		soulConversionText.text = "×" + num;
		StartCoroutine(PlayEffect(soulConversionAnimator, "SoulConversion"));
	}

	/// <summary>演出のオブジェクトを出してアニメーションを流し、終われば隠す</summary>
	private IEnumerator PlayEffect(Animator animator, string state) {
		animator.gameObject.SetActive(true);
		animator.Play(state, 0, 0f);
		// Waiting one frame lets the Animator enter the new state before its length is read;
		// reading sooner would give the previous state's length.
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
		animator.gameObject.SetActive(false);
	}

	#endregion
}
