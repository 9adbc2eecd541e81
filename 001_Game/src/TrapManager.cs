using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attaches Trap components to effect objects and numbers them with ids that keep increasing.
/// Unless the trap is the pudding type, it is placed in its lane with a default circle collider.
/// The list supports lookup and removal by id.
/// </summary>
public class TrapManager : MonoBehaviour
{
    [SerializeField]
    Transform gameParent;

    /// <summary>
    /// Starts at 1 and is not reset by Init, so ids stay distinct across calls to Init.
    /// </summary>
    int trapIndex = 1;
    List<Trap> trapList = new List<Trap>();

    public void Init()
    {
        trapList.Clear();
    }

    public void Remove(int id)
    {
        // Removes only the list entry; the GameObject is not destroyed.
        trapList.RemoveAll(t => t.Id == id);
    }

    public void SetTrap(Effect effect, int laneNum, bool selfHit, Character owner = null, System.Func<Player, Trap, bool> hitAction = null, bool isPudding = false, bool isLog = false)
    {
        if (effect == null) return;
        // Any lane outside 0 to 3 falls back to lane 0.
        if (laneNum < 0 || laneNum > 3) laneNum = 0;

        var t = effect.gameObject.AddComponent<Trap>();
        t.tag = "Trap";
        t.transform.SetParent(gameParent);
        t.Setup(trapIndex, selfHit, owner, hitAction);
        trapList.Add(t);
        trapIndex++;

        //ディープ・ピューティング対策として該当タイプの場合はスキップ。
        if (!isPudding)
        {
            // Puts the trap 1.003 in front of the gimmick depth; for example, a gimmickZ of 5
            // gives 3.997.
            float z = GameController.gimmickZ[laneNum] - 1f - 0.003f;
            float y = isLog ? GameController.laneCenterY[laneNum] : GameController.laneY[laneNum];
            Utility.SetLocalPosition(t.transform, float.NaN, y, z);

            // A radius-0.6 collider is added only if the effect has no CircleCollider2D, so an
            // existing collider keeps its own size.
            if (!t.gameObject.GetComponent<CircleCollider2D>())
            {
                var coll2d = t.gameObject.AddComponent<CircleCollider2D>();
                coll2d.radius = 0.6f;
            }
        }
    }

    public Trap GetTrap(int id)
    {
        return trapList.Find(t => t.Id == id);
    }
}
