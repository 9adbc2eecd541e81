/*
 * Screen helpers. They narrow the cameras when the display is wider than the reference aspect,
 * capture a blurred screenshot cropped to that aspect, set resolution and frame rate, and fade an
 * Image's alpha.
 */
using System.Collections;
using Base;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Game.Util {
    public class ScreenUtil {

        /// <summary>
        /// 画面が既定のアスペクトより横長の場合、カメラの表示範囲を調整
        /// </summary>
        public static void AdjustScreen(Component component) {
            // Compares width/height with SCREEN_WIDTH/SCREEN_HEIGHT by cross-multiplying; screens
            // that are equal or taller are left unchanged.
            int aspectMax = Screen.width * Constants.SCREEN_HEIGHT;
            int aspectCurrent = Screen.height * Constants.SCREEN_WIDTH;
            if (aspectMax <= aspectCurrent) return;

            // For a 16:9 reference on a 2:1 screen, the ratio is 16/18 ≈ 0.889 and each side gets
            // a margin of about 0.056.
            float ratioWidth = (float)aspectCurrent / aspectMax;
            float ratioX = (1f - ratioWidth) / 2;
            foreach (Canvas canvas in component.GetComponentsInChildren<Canvas>(true)) {
                if (canvas.worldCamera == null) continue;
                var rect = canvas.worldCamera.rect;
                rect.width = ratioWidth;
                rect.x = ratioX;
                canvas.worldCamera.rect = rect;

                var scaler = canvas.GetComponent<CanvasScaler>();
                if (scaler == null) continue;
                // Matching height keeps the UI scale tied to screen height inside the narrowed
                // viewport.
                scaler.matchWidthOrHeight = 1f;
            }
        }

        /// <summary>
        /// スクリーンショットを撮影
        /// </summary>
        public static Texture2D CaptureScreen(BlurOptimized blur, params Camera[] cameras) {
            // 既定のアスペクトより横長の場合は横幅を調整
            int aspectMax = Screen.width * Constants.SCREEN_HEIGHT;
            int aspectCurrent = Screen.height * Constants.SCREEN_WIDTH;
            int w = Screen.width;
            if (aspectMax > aspectCurrent) {
                // Same aspect test as AdjustScreen; the capture width shrinks to the reference
                // aspect.
                w = (int)(w * (float)aspectCurrent / aspectMax);
            }

            Texture2D screenShot = new Texture2D(w, Screen.height, TextureFormat.RGB24, false);
            RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height, 24);

            //ぼかし
            blur.enabled = true;

            //対象となるカメラ
            foreach (Camera camera in cameras) {
                RenderTexture tempTexture = camera.targetTexture;

                camera.targetTexture = renderTexture;
                camera.Render();
                // Each camera gets its own target back after drawing, so all given cameras render
                // in order onto the one shared texture.
                camera.targetTexture = tempTexture;
            }

            //ぼかしを消す
            blur.enabled = false;

            //レンダリングしたテクスチャをアクティブにしてスクショ作成
            RenderTexture.active = renderTexture;
            // ReadPixels reads from RenderTexture.active, and the x offset centers the w-wide
            // strip.
            screenShot.ReadPixels(new Rect((int)(Screen.width - w) / 2, 0, w, Screen.height), 0, 0);
            screenShot.Apply();

            //撮ったらレンダリングテクスチャは不要
            RenderTexture.active = null;
            Object.Destroy(renderTexture);

            return screenShot;
        }

        public static void SetScreenResolution(bool high) {
            int width = high ? DeviceInfo.screenWidth : Constants.LOW_SCREEN_WIDTH;
            // The ratio is capped at 1, so the resolution never scales up; e.g. a 1080x1920 device
            // with a low width of 720 gives 720x1280.
            float ratio = Mathf.Min(1f, (float)width / DeviceInfo.screenWidth);
            int height = Mathf.RoundToInt(DeviceInfo.screenHeight * ratio);

            Debug.Log("SetResolution(" + width + " x " + height + ")");
            Screen.SetResolution(width, height, true);
        }

        public static void SetFrameRate(bool high) {
            Application.targetFrameRate = high ? Constants.FPS : Constants.LOW_FPS;
        }
        public static IEnumerator Fade(Image mask, Color color, float a0, float a1, float t = 0.1f) {
            float t0 = Time.timeSinceLevelLoad;

            mask.gameObject.SetActive(true);
            mask.color = color;
            // dt is the elapsed fraction of t; once it passes 1 the loop exits, and alpha is then
            // set exactly to a1.
            for (float dt = 0f; dt <= 1f; dt = (Time.timeSinceLevelLoad - t0) / t) {
                Utility.SetImageAlpha(mask, Mathf.Lerp(a0, a1, dt));
                yield return null;
            }

            Utility.SetImageAlpha(mask, a1);

            if (a1 == 0f) {
                // 透明になったので非表示にする
                mask.gameObject.SetActive(false);
            }
        }
    }
}
