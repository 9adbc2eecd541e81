/*
 * Scrolls a background container by moving it away from its start position by up to one part size
 * plus spacing, then wrapping back at the start of each cycle.
 */
using UnityEngine;

namespace EventMenu
{
    public class BackgroundScroll : MonoBehaviour
    {

        [SerializeField] private RectTransform part;
        [SerializeField] private RectTransform overall;

        [SerializeField] private Vector2 partSpacing = new Vector2(0, -2);
        [SerializeField] private Vector2 sign = new Vector2(-1, -1);
        [SerializeField] private float duration = 2;

        private float startTime;
        private Vector3 initOverallPosition;

        // Use this for initialization
        void Start()
        {
            initOverallPosition = overall.localPosition;
            startTime = Time.time;
        }

        // Update is called once per frame
        void Update()
        {
            // The step ramps from 0 to 1 every duration seconds; with part width 100, spacing 0,
            // sign -1 and duration 2, x is offset by -50 after 1 s and back to 0 at 2 s.
            float step = Mathf.Repeat((Time.time - startTime) / duration, 1);
            var position = overall.localPosition;
            position.x = sign.x * (part.sizeDelta.x + partSpacing.x) * step + initOverallPosition.x;
            position.y = sign.y * (part.sizeDelta.y + partSpacing.y) * step + initOverallPosition.y;
            overall.localPosition = position;
        }
    }
}
