using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 入力エラー画面のクラス
/// </summary>
public class InputErrorDialog : MessageBox
{
	[SerializeField]
	private List<GameObject> contents;
	[SerializeField]
	private Tutorial.NameInputScreen nameInputScreen;

	/// <summary>
	/// 表示するタイプ
	/// </summary>
	public enum Type
	{
		ERROR1,
		ERROR2,
		ERROR3,
		COPY
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
	}

	/// <summary>
	/// 開く
	/// </summary>
	public void Open(Type type)
	{
		// Resets the base message box before showing one content entry.
		Init();

		for (int i = 0; i < contents.Count; i++)
		{
			// Shows only the child whose index equals the enum value, so contents must follow the
			// Type order.
			contents[i].SetActive(i == (int)type);
		}

		// Closing always hands control back to the name-input screen.
		onClose = (o) => {
			nameInputScreen.OnClickMessageBoxClose();
		};
	}
}
