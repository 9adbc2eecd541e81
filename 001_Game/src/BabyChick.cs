/*
 * Drops a chick onto a target: Run saves the start height and starts the fall, Update moves it by
 * state, and Hit sends it back up until it is hidden.
 */
using UnityEngine;

public class BabyChick : MonoBehaviour {
		
		public enum State {
				READY,
				ATTACK,
				DISSIPATION,
		}
		
		private GameObject target;
		[SerializeField] private float speed = 400.0f;
		private float vy;
		/// <summary>
		/// Defaults to READY, where Update leaves the position unchanged.
		/// </summary>
		private State state;
		private float initY;
		
		public void Run(
		GameObject target
		) {
				this.target = target;
				
				initY = transform.position.y;
				state = State.ATTACK;
		}
		
		void Update() {
				var p = transform.position;
				switch(state) {
						case State.ATTACK:
								// Follows the target's x while vy drops by speed per second, so
								// the fall speeds up.
								p.x = target.transform.position.x;
								
								vy -= speed * Time.deltaTime;
								p.y += vy * Time.deltaTime;
								break;
						case State.DISSIPATION:
								// Rises from rest (Hit zeroed vy) back to the height saved in Run.
								vy += speed * Time.deltaTime;
								p.y += vy * Time.deltaTime;
								
								if(p.y >= initY) {
										gameObject.SetActive(false);
										state = State.READY;
								}
								break;
				}
				
				transform.position = p;
		}


		public GameObject Target {get{return target;}}
		
		public void Hit() {
				vy = 0;
				state = State.DISSIPATION;
		}
		
}
