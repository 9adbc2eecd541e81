/*
 * Easing curves for tweening: each function maps elapsed time t over duration d to a value that
 * starts at b and reaches b + c when t equals d.
 */
using UnityEngine;

namespace Base.Util {
    // イージング関数

    // 使い方
    // transform.localPosition = new Vector3(Easing.easeInCubic(0.0f, 0.0f, 100.0f, 6.0f), 0);
    // transform.localPosition = new Vector3(Easing.easeOutQuad(0.0f, 0.0f, 100.0f, 6.0f), 0);
    public class Easing {

        // 別の角度で戻ってくるバックイージング
        public static float easeOutBack(float t, float b, float c, float d) {
            float s = 1.70158f;
            // t is rewritten as t/d - 1, so it runs from -1 to 0, and s sets how far the value
            // overshoots b + c before settling.
            return c * ((t = t / d - 1) * t * ((s + 1) * t + s) + 1) + b;
        }

        // だんだん速くなるような動きをするイージング
        public static float easeInCubic(float t, float b, float c, float d) {
            // Halfway through, t/d is 0.5, which gives b + 0.125c.
            return c * (t /= d) * t * t + b;
        }

        // だんだん遅くなるような動きをするイージング
        public static float easeOutQuad(float t, float b, float c, float d) {
            return -c * (t /= d) * (t - 2) + b;
        }

        // 指数関数的にだんだん遅くなるような動きをするイージング
        public static float easeOutExpo(float t, float b, float c, float d) {
            // The end value is returned exactly, because the formula alone reaches only 1 - 1/1024
            // of c at t = d.
            return (t == d) ? b + c : c * (-Mathf.Pow(2, -10 * t / d) + 1) + b;
        }

        // 動き一定
        public static float easeLinear(float t, float b, float c, float d) {
            return c * t / d + b;
        }

        // 何回かバウンドするイージング
        public static float easeOutBounce(float t, float b, float c, float d) {
            // Four parabolic arcs over t/d, split at 1/2.75, 2/2.75 and 2.5/2.75; the last arc
            // ends at t/d = 1 with 0.015625 + 0.984375 = 1, so the curve lands on b + c.
            if ((t /= d) < (1 / 2.75f)) {
                return c * (7.5625f * t * t) + b;
            }
            else if (t < (2 / 2.75f)) {
                return c * (7.5625f * (t -= (1.5f / 2.75f)) * t + 0.75f) + b;
            }
            else if (t < (2.5 / 2.75)) {
                return c * (7.5625f * (t -= (2.25f / 2.75f)) * t + 0.9375f) + b;
            }
            else {
                return c * (7.5625f * (t -= (2.625f / 2.75f)) * t + 0.984375f) + b;
            }
        }

        // リバウンド
        public static float easeInBounce(float t, float b, float c, float d) {
            return c - easeOutBounce(d - t, 0, c, d) + b;
        }

        /**
         * powerで指定した累乗速度でイージング
         */
        public static float easeIn(float power, float t, float b, float c, float d) {
            return c * Mathf.Pow(t / d, power) + b;
        }

        /**
         * powerで指定した累乗速度でイージング(减速的效果)
         */
        public static float easeOut(float power, float t, float b, float c, float d) {
            // Abs keeps odd powers falling the right way, so power 3 at t/d = 0.5 gives b +
            // 0.875c; a non-integer power gives NaN before the end, because t/d - 1 is negative.
            return c * (1 - Mathf.Abs(Mathf.Pow(t / d - 1, power))) + b;
        }
    }
}
