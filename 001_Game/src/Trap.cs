/*
 * Turns an effect object into a trap that holds an id, an owner, a self-hit flag and a hit
 * callback. Hit passes the target's player and the trap to the callback; if the callback returns
 * true, the callback is dropped and the trap manager removes the trap by id, so later hits do
 * nothing.
 */
using UnityEngine;

public class Trap : MonoBehaviour
{
    RaceController controller;
    int id;
    bool selfHit;
    Character owner;
    System.Func<Player, Trap, bool> hitAction;

    void Awake()
    {
        // The controller is cached on Awake; Hit needs it to reach the trap manager.
        controller = RaceScene.GetGameController();
    }

    public Character Owner
    {
        get
        {
            return owner;
        }
    }

    public int Id
    {
        get
        {
            return id;
        }
    }

    public bool SelfHit
    {
        get
        {
            return selfHit;
        }
    }

    public void Setup(int id, bool selfHit, Character owner = null, System.Func<Player, Trap, bool> hitAction = null)
    {
        this.id = id;
        this.selfHit = selfHit;
        this.owner = owner;
        this.hitAction = hitAction;
    }

    public void Hit(Character target)
    {
        if(hitAction != null && hitAction(target.player, this))
        {
            hitAction = null;
            controller.trapManager.Remove(id);
        }
    }
}
