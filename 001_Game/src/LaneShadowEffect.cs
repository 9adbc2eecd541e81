/*
 * Plays a Spine shadow animation attached to a player. Init parents it to the player at a fixed
 * local offset, plays the fade-in once and, when that completes, switches to the loop if the
 * player's shadow is still alive. Each frame, Update watches the player. When the shadow ends, it
 * plays the fade-out and clears on its completion. When the player has goaled, it clears at once.
 * Clearing hides the mesh and hands the object back to EffectManager.
 */
using UnityEngine;
using Spine;

public class LaneShadowEffect : MonoBehaviour {

    GameController controller;

    MeshRenderer mesh;

    Player player;

	Spine.Unity.SkeletonAnimation skeltonAnimation;

    bool alive;

	private const string animationFadeIn = "Shadow_effect_fade_in";
	private const string animationLoop = "Shadow_effect";
	private const string animationFadeOut = "Shadow_effect_fade_out";

    public void Init(GameController controller, Player player) {
        this.alive = true;
        this.transform.SetParent(player.transform);
        Utility.SetLocalPosition(this.transform, 0.8f, 1.25f, -0.4f);
        this.skeltonAnimation = GetComponent<Spine.Unity.SkeletonAnimation>();
		this.skeltonAnimation.state.SetAnimation(0, animationFadeIn, false);
		// The handler detaches itself, so only the end of the fade-in decides whether to loop.
		this.skeltonAnimation.state.Complete += SetAnimationLoop;
		this.mesh = GetComponent<MeshRenderer>();
        this.player = player;
        this.controller = controller;
    }

	private void SetAnimationLoop(TrackEntry trackEntry){
		// If the shadow ended during the fade-in, no loop is set, and Update's fade-out path
		// handles the end.
		if(this.player.IsAliveLaneShadowEffect()){
			this.skeltonAnimation.state.SetAnimation(0, animationLoop, true);
		}
		this.skeltonAnimation.state.Complete -= SetAnimationLoop;
	}

    void Update() {
        if (this.alive) {
            // Clear disables the mesh before the object goes back to the pool, so it is turned on
            // again here on reuse.
            if (!this.mesh.enabled) {
                this.mesh.enabled = true;
            }
            if (this.player != null) {
                if (!this.player.IsAliveLaneShadowEffect()) {
                    this.alive = false;
					this.skeltonAnimation.state.SetAnimation(0, animationFadeOut, false);
					this.skeltonAnimation.state.Complete += Clear;
                }
                // This check runs after the fade-out check, so goaling clears at once even if a
                // fade-out just started; Clear also detaches the Complete handler.
                if (this.player.isGoaled) {
                    this.alive = false;
                    this.Clear();
                }
            }
        }
    }

	/// <summary>
	/// This overload is the Complete handler for the fade-out; the parameterless one serves the
	/// goal path.
	/// </summary>
	private void Clear(TrackEntry trackEntry) {
        this.player = null;   
		this.skeltonAnimation.state.Complete -= Clear;
		this.mesh.enabled = false;
        this.controller.effectManager.DeleteEffect(this.gameObject);
    }

	private void Clear() {
		this.player = null;
		this.skeltonAnimation.state.Complete -= Clear;
		this.mesh.enabled = false;
		this.controller.effectManager.DeleteEffect(this.gameObject);
	}
}
