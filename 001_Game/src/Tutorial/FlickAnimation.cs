/*
 * Loops a finger object downward along its local y axis, timed by the required UnscaledTime
 * component. SetDirection flips the whole object vertically when the flick is on.
 */
using UnityEngine;

namespace Tutorial {
[RequireComponent(typeof(UnscaledTime))]
public class FlickAnimation: MonoBehaviour {
    [SerializeField] private GameObject finger;
    [SerializeField] private GameObject arrow;

    private float period = 0.75f;
    private float length = 500f;
    private float originY;
    private UnscaledTime unscaledTime;
    private bool isFlickOn;

    public bool IsFlickOn {
        get {
            return isFlickOn;
        }
    }

    void Awake() {
        originY = finger.transform.localPosition.y;
        SetDirection(isFlickOn);
        unscaledTime = GetComponent<UnscaledTime>();
    }

    void OnEnable() {
        unscaledTime.StartTime();
    }

    public void SetDirection(bool isFlickOn) {
        this.isFlickOn = isFlickOn;
        Vector3 s = transform.localScale;
        s.y = isFlickOn ? -1 : 1;
        transform.localScale = s;
    }

    void Update() {
        // Mathf.Repeat wraps elapsed time divided by period into the range from 0 up to 1. At 0.9
        // s with a period of 0.75, rate is 0.2, so the finger sits 100 units below originY.
        float rate = Mathf.Repeat(unscaledTime.GetElapsedTime() / period, 1);
        Vector3 p = finger.transform.localPosition;
        p.y = originY - rate * length;
        finger.transform.localPosition = p;
    }
}
}
