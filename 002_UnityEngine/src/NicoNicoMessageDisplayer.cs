/*
 * Keeps a bounded list of timestamped messages and echoes each one to the Unity log. When display
 * is on, it draws them joined by newlines as one label anchored at the lower left of the screen.
 * DisplayAll uses GUILayout, so it must be called from OnGUI.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The class to display message on Logcat/NSLog/OnGUI.
/// </summary>
public class NicoNicoMessageDisplayer
{
	public bool display;
	
	private int maxMessageLine;
	private int fontSize;
	private ArrayList messageLines;
	private GUIStyle style;
	
	public NicoNicoMessageDisplayer(int maxMessageLine, int fontSize)
	{
		this.maxMessageLine = maxMessageLine;
		this.fontSize = fontSize;
		messageLines = new ArrayList();
		display = false;
	}
	
	public void Display(String message)
	{
		// Removes the oldest line before adding, so the list stays at maxMessageLine. With a limit
		// of zero or less, it settles at one line.
		if (messageLines.Count > 0 && messageLines.Count >= maxMessageLine) {
			messageLines.RemoveAt(0);
		}
		loggingMessage(message);
	}

	public void DisplayAll()
	{
		if (display == false || messageLines.Count == 0) {
			return;
		}
		
		// Display player's message for debugging.
		if (style == null) {
			// The style is built lazily because GUI.skin can only be read inside OnGUI.
			style = new GUIStyle(GUI.skin.button);
			style.fontSize = fontSize;
			style.alignment = TextAnchor.LowerLeft;
		}
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		String text = string.Empty;
		foreach (string message in messageLines) {
			if (text.Length != 0) {
				text += "\n";
			}
			text += message;
		}
		GUILayout.Label(text, style);
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	private void loggingMessage(string message)
	{
		string date = DateTime.Now.ToString("MM/dd HH:mm:ss");
		string log = date + " " + message;
		messageLines.Add(log);
		// The Unity log gets the bare message, and only the on-screen copy carries the timestamp.
		Debug.Log(message);
	}
}
