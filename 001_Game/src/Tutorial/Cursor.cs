/*
 * Moves the object back and forth along a normalized direction around a saved origin. The offset
 * is amplitude × sin(2π·t / priod), where t is the elapsed time from UnscaledTime, restarted on
 * each enable.
 */
using UnityEngine;

namespace Tutorial
{
    /// <summary>
    /// 振動演出用.
    /// </summary>
    [RequireComponent(typeof(UnscaledTime))]
    public class Cursor : MonoBehaviour
    {
        [SerializeField] private float priod = 1f;
        [SerializeField] private float amplitude = 10f;
        [SerializeField] private Vector2 direction = new Vector2(0, -1);
        [SerializeField] private bool isLocalPosition = false;

        private Vector2 origin;
        private UnscaledTime unscaledTime;

        public void SetDirection(Vector2 direction)
        {
            // Normalizing makes amplitude the peak distance whatever the length of the input
            // vector; the origin is captured again afterwards.
            this.direction = direction;
            this.direction.Normalize();
            SetPosition();
        }

        /// <summary>
        /// Call this after moving the object, because Update overwrites the position from origin
        /// every frame.
        /// </summary>
        public void SetPosition()
        {
            if (isLocalPosition)
                origin = transform.localPosition;
            else
                origin = transform.position;
        }

        private void Awake()
        {
            SetPosition();
            direction.Normalize();
            unscaledTime = GetComponent<UnscaledTime>();
        }

        private void OnEnable()
        {
            // Restarting the clock makes each activation begin at phase zero, exactly at the
            // origin.
            unscaledTime.StartTime();
        }

        private void Update()
        {
            Vector3 position = Vector3.zero;
            // Example with priod 1, amplitude 10 and direction (0,-1): at t=0.25 s, y is origin
            // −10; at 0.5 s it is back at the origin; at 0.75 s it is origin +10.
            float distance = amplitude * Mathf.Sin(unscaledTime.GetElapsedTime() * 2f * Mathf.PI / priod);
            position.x = distance * direction.x + origin.x;
            position.y = distance * direction.y + origin.y;

            if (isLocalPosition)
            {
                position.z = transform.localPosition.z;
                transform.localPosition = position;
            }
            else
            {
                position.z = transform.position.z;
                transform.position = position;
            }
        }
    }
}
