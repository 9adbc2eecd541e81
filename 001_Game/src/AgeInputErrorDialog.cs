/*
 * Error dialog for invalid birthday input; all behaviour comes from MessageBox.
 */
using UnityEngine;

public class AgeInputErrorDialog : MessageBox {

	void Start () 
	{
	
	}
	
	void Update ()
	{
	
	}
}
