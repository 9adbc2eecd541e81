using UnityEngine;
using UnityEngine.UI;

public class DebugMessage : MonoBehaviour {

    [SerializeField] private Text infoText;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SetMessage(string message)
    {
        gameObject.SetActive(true);
        infoText.text = message;
        // A new message restarts the 3-second timer, so the pop-up stays up until 3 s after the
        // latest one.
        CancelInvoke();
        Invoke("Invisible", 3.0f);
    }

    private void Invisible()
    {
        gameObject.SetActive(false);
    }
}
