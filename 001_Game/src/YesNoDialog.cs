/*
 * Two-button message box that closes through CloseRoutine, then calls Final and passes 1 for yes
 * or 0 for no to onClose when it is set.
 */
using UnityEngine;

public class YesNoDialog : MessageBox {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

	}

    public void OnClickYes() {
        StartCoroutine(CloseRoutine(() => {
            Final();
            if (onClose != null) {
                onClose(1);
            }
        }));
    }

    public void OnClickNo() {
        StartCoroutine(CloseRoutine(() => {
            Final();
            if (onClose != null) {
                onClose(0);
            }
        }));
    }
}
