/*
 * Mirrors Unity log messages received through Application.logMessageReceived into the debug window
 * as timestamped, color-coded lines, and shows a short message for errors while the window is
 * hidden.
 */
using UnityEngine;

public class LogView : MonoBehaviour 
{
    static readonly int TEXT_MAX = 200;
    [SerializeField] private DebugWindow debugWindow;
    [SerializeField] private DebugMessage debugMessage;

    // Use this for initialization
    void Awake ()
    {
		// Subscribed in Awake and removed in OnDestroy so the handler does not outlive this
		// object.
		Application.logMessageReceived += HandleLog;
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= HandleLog;
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update () {
	
	}

    void HandleLog(string condition, string stackTrace, LogType type)
    {
        var color = "white";
        if( type == LogType.Warning) color = "yellow";
        if( IsError(type)) color = "red";

        string addinfo = string.Empty;
        // Only warnings and the error types carry the stack trace, placed after a newline.
        if( type == LogType.Warning || IsError(type))
        {
            addinfo = "\n" + stackTrace;
        }
        var dateTime = System.DateTime.Now.ToString("hh:mm:ss");
        // The message and the stack part are each cut to at most 200 characters; the stack part's
        // length includes its leading newline.
        condition = condition.Substring(0, System.Math.Min(condition.Length, TEXT_MAX));
        addinfo = addinfo.Substring(0, System.Math.Min(addinfo.Length, TEXT_MAX));
        var text = string.Format("{0} <color={1}>{2}{3}</color>\n", dateTime, color, condition,addinfo);
        debugWindow.Enqueue(text);
        if( IsError(type) && !debugWindow.gameObject.activeInHierarchy )
        {
            debugMessage.SetMessage(condition);
        }
    }

    static bool IsError( LogType type )
    {
        return ( type == LogType.Error || type == LogType.Exception || type == LogType.Assert );
    }
}
