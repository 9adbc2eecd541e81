/*
 * Scrolls the race background so it follows a target inside a range along x. Init sizes the view
 * from the camera, resets positions and restores the last-section images. Setup then gives the
 * target and range and loads this race's sprites. Each LateUpdate clamps the target into that
 * range and moves the camera. It also wraps the course pieces that have left view to the right end
 * and shifts three layers for parallax. The view rect is in units of a hundredth of the camera's
 * local units, hence the ×100 when the camera is placed.
 */
using System.Collections.Generic;
using Game.Core.Data;
using UnityEngine;

public class BgController : MonoBehaviour
{
    [SerializeField] Transform viewport;
    [SerializeField] float courseWidth;

    // 動く左右の背景
    [SerializeField] List<GameObject> courseList = new List<GameObject>();

    // 左右の背景を動かした後(しばらくして動かしているのに左が見えるのでちょっと伸ばしておく)
    float extraLeft = 1.5f;

    // 背景の拡大率
    float viewScale = 100;

    [SerializeField] LoopScrollView sky;
    [SerializeField] LoopScrollView mountain;
    [SerializeField] LoopScrollView grass;
    [SerializeField] List<Transform> daySpriteParents;
    [SerializeField] Camera viewCamera;

    // 背景の幅
    float itemW;

    // カメラが動く際に追尾するターゲットの位置
    Transform target;

    // カメラの移動範囲
    Rect rect;
    // カメラの初期位置に応じた矩形
    Rect initViewRect;
    // カメラの矩形
    Rect viewRect;

    // use this
    void Start()
    {
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Nothing scrolls until Setup or SetTarget gives a target.
        if (target == null)
        {
            return;
        }

        UpdateBgPosition();
    }

    // 初めのセットアップを行う
    public void Init()
    {
        // 背景の幅は基準となる幅をScaleで割ったもの(背景画像はScale100が基準になるのでそれで割る)
        itemW = courseWidth / viewScale;

        // 背景のカメラ表示範囲矩形の初期化
        InitView();

        // 座標を初期化
        Utility.SetLocalPosition(viewport, 0f);

        // 表示位置を範囲矩形の初期位置に設定する
        viewRect = new Rect(initViewRect);

        // カメラの位置を初期位置に
        Utility.SetLocalPosition(viewCamera.transform, viewRect.center.x * 100f);

        // Stops any FadeOut still running so the alpha reset at the end of Init sticks.
        StopAllCoroutines();

        // カメラが移動するエリアに背景を順番に設定する
        for (int i = 0; i < courseList.Count; i++)
        {
            // Pieces start one width to the left of origin: with itemW 10 and three pieces they
            // sit at -10, 0 and 10.
            Utility.SetLocalPosition(courseList[i].transform, itemW * (i - 1));
        }
        sky.Setup();
        mountain.Setup();
        grass.Setup();

        // 末尾の画像を不透明に戻す
        SetLastSpart(false);
    }

    // 背景の表示範囲矩形の初期化
    void InitView()
    {
        // Viewport width in pixels times world height over screen height gives world width, e.g.
        // 1920×1080 with orthographic size 540 gives height 10.8 and width 19.2, centered on
        // origin.
        var width = Screen.width * viewCamera.rect.width;
        var height = this.viewCamera.orthographicSize * 2f / viewScale;
        var initViewWidth = width * height / Screen.height;
        var point = new Vector2(-initViewWidth / 2f, -height / 2f);
        var size = new Vector2(initViewWidth, height);

        initViewRect = new Rect(point, size);
    }

    // セットアップ
    public void Setup(Transform target, Rect rect, float moveY)
    {
        this.target = target;
        this.rect = rect;

        // Centers the view on the range's left edge; viewRect's width comes from Init, which must
        // run first.
        viewRect.x = rect.xMin - viewRect.width / 2f;
        Utility.SetLocalPosition(viewCamera.transform, viewRect.center.x * 100f);

        SetupImages();
    }

    // 背景を追尾する物が変わった際に呼ぶ処理
    public void SetTarget(Transform target)
    {
        this.target = target;
    }


    // カメラの移動範囲を変更する
    public void SetRect(Rect rect)
    {
        this.rect = rect;
    }

    // 背景の位置を更新
    void UpdateBgPosition()
    {
        // カメラの表示位置矩形を移動
        var pos = target.localPosition;
        // The target's x is taken as an offset from xMin and clamped, e.g. range 0 to 50 with
        // target at 60 puts the view center at 50.
        var x = pos.x + rect.xMin;
        if (x < rect.xMin)
        {
            x = rect.xMin;
        }
        if ( x > rect.xMax)
        {
            x = rect.xMax;
        }
        viewRect.x = x - viewRect.width / 2f;
        Utility.SetLocalPosition(viewCamera.transform, x *100f);

        // 背景を移動
        foreach (var course in courseList)
        {
            var p =  (Vector2)course.transform.localPosition;   // 背景位置
            // With itemW 10, three pieces and extraLeft 1.5, the piece at -10 wraps to 20 once the
            // view's left edge passes 1.5.
            if (p.x + itemW + extraLeft < viewRect.xMin)
            {
                // 背景の右端が、カメラの表示位置を超えたら、ループして背景位置を右へ移動する
                var shiftX = p.x + itemW * courseList.Count;  // ずらす位置を計算
                Utility.SetLocalPosition(course.transform, shiftX);
            }
        }

        // Each layer moves by a fraction of the view: sky 9/10, mountain 5/6, grass 1/3. This
        // makes the far layers seem slower against the camera.
        sky.SetPosition(viewRect.x + (-viewRect.x / 10));
        mountain.SetPosition(viewRect.x + (-viewRect.x / 6));
        grass.SetPosition(viewRect.x + (-viewRect.x / 1.5f));
    }

    // 背景の表示位置矩形を取得
    public Rect GetViewRect()
    {
        return viewRect;
    }

    // 各背景にスプライトを設定する
    void SetupImages()
    {
        SetSprites(sky.transform, "background_move", "background_move_last");
        SetSprites(mountain.transform, "background", "background_last");
        SetSprites(grass.transform, "middleground", "middleground_last");
    }

    // 各背景レイヤー内の画像を変更する
    void SetSprites(Transform bgRoot, string dayName, string nightName)
    {
        // Both sprites come from the current race's background id, so race data must be set before
        // Setup.
        var bgId = UserData.GetRaceData().bg;
        var daySprite = AssetData.Get<Sprite>(bgId, dayName);
        var nightSprite = AssetData.Get<Sprite>(bgId, nightName);

        foreach (var bg in bgRoot)
        {
            // Every child of a layer needs "day" and "night" children; inactive renderers under
            // them get the sprite too.
            var dayObj = ((Transform)bg).Find("day");
            foreach (var img in dayObj.gameObject.GetComponentsInChildren<SpriteRenderer>(true))
            {
                img.sprite = daySprite;
            }

            var nightObj = ((Transform)bg).Find("night");
            foreach (var img in nightObj.gameObject.GetComponentsInChildren<SpriteRenderer>(true))
            {
                img.sprite = nightSprite;
            }
        }
    }

    // 末尾の画像の表示状態を行う
    public void SetLastSpart(bool b)
    {
        if (b)
        {
            // true fades the day images out over one second; false makes them fully opaque at
            // once.
            StartCoroutine(FadeOut(1f));
        }
        else
        {
            SetAlphaNow(1);
        }
    }

    // 末尾の画像を薄くしていく
    System.Collections.IEnumerator FadeOut(float time)
    {
        var startTime = Time.timeSinceLevelLoad;
        var t = 0f;
        while (t <= 1f)
        {
            SetAlphaNow(1f - t);

            yield return null;

            // Progress is elapsed time over duration, so the loop ends once it passes 1.
            t = (Time.timeSinceLevelLoad - startTime) / time;
        }
		
		// The loop can end with alpha a little above 0, so it is set to exactly 0 here.
		SetAlphaNow(0f);
    }

    // alphaを設定
    void SetAlphaNow(float a)
    {
        foreach (var day in daySpriteParents)
        {
            // Only active renderers are found here, so hidden day images keep their alpha.
            foreach(var sr in day.GetComponentsInChildren<SpriteRenderer>())
            {
                Utility.SetSpriteAlpha(sr, a);
            }
        }
    }
}
