using System.Collections;
using UnityEngine;

/// <summary>
/// シーン遷移演出の基底. InactiveEffect covers the screen, ActiveEffect uncovers it.
/// </summary>
public abstract class AbstractTransition : MonoBehaviour {
	public abstract IEnumerator InactiveEffect();

	public abstract IEnumerator ActiveEffect();

	public abstract void Reset();
}
