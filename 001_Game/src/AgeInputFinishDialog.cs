/*
 * Finish dialog shown after a birthday is registered; whenever it is disabled it clears the shop's
 * open-birthday-dialogs flag.
 */
using UnityEngine;

public class AgeInputFinishDialog : MessageBox 
{
	void OnDisable()
	{
		ShopScene.GetInstance().SetIsOpenSetBirthdayDialogs(false);
	}

	void Start () 
	{
	
	}
	
	void Update ()
	{
	
	}
}
