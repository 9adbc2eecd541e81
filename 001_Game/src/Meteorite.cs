/*
 * Places a meteor effect relative to the player and checks it every frame until it reaches a
 * recorded end point, then reports it through endAct and hides it. Init must run before the first
 * Update, since Update reads the effect, fall vector, fall time and callback that Init stores.
 */
#pragma warning disable 0168, 0219, 0414
using System;
using UnityEngine;

public class Meteorite : MonoBehaviour
{
	public void Init(global::UnityEngine.Vector3 playerPosition, global::Effect meteoEffect, float fallTime, System.Action<global::Effect> endAct)
	{
		this.effect = meteoEffect;
		this.effect.transform.SetLocalPositionX(playerPosition.x + 11f);
		// Negating the parent's local y cancels the parent's offset, so the effect sits one unit
		// below the parent's origin level.
		this.effect.transform.SetLocalPositionY(-this.effect.transform.parent.localPosition.y - 1f);
		this.lastPosition = base.transform.localPosition;
		this.effect.transform.SetLocalPosition(this.lastPosition.x + 14f, this.lastPosition.y + 12f, float.NaN);
		this.startPosition = base.transform.localPosition;
		this.fallVec = this.lastPosition - this.startPosition;
		this.fallTime = fallTime;
		this.endAct = endAct;
	}
	private void Update()
	{
		if (base.gameObject.activeInHierarchy)
		{
            // Each frame adds fallVec scaled by deltaTime/fallTime to this object's position; with
            // fallTime 2 at 60 fps, each step is about 1/120 of fallVec.
            this.effect.transform.SetLocalPosition(base.transform.localPosition.x + this.fallVec.x * Time.deltaTime / this.fallTime, base.transform.localPosition.y + this.fallVec.y * Time.deltaTime / this.fallTime, float.NaN);
			// Both axes must be at or below lastPosition before the effect counts as landed.
			if (this.effect.transform.localPosition.x <= this.lastPosition.x && 
				this.effect.transform.localPosition.y <= this.lastPosition.y)
			{
				this.endAct(this.effect);
				this.effect.gameObject.SetActive(false);
			}
		}
	}
	private global::Effect effect;
	private global::UnityEngine.Vector3 startPosition;
	private global::UnityEngine.Vector3 lastPosition;
	private global::UnityEngine.Vector3 fallVec;
	private float fallTime;
	private global::System.Action<global::Effect> endAct;
}
