/*
 * Hides an object for one frame by moving it 2000 units along its local up, waiting a frame, and
 * moving it back.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

namespace Game.Util {
    public class SpineUtil {
        /// <summary>
        /// 遠くに移動させて最初の1フレームを非表示にする
        /// </summary>
        public static IEnumerator HideOneFrame(Transform trans) {
            trans.Translate(Vector3.up * 2000f);
            yield return null;
            trans.Translate(Vector3.down * 2000f);
        }
    }
}
