/*
 * Shows black item icons for a single-race checkpoint mission, one per entry in the controller's
 * item list, and GetItem turns the icon at a given index white.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CheckPointView : MonoBehaviour
{
    [SerializeField]
    private List<Image> itemIcons;
    private RaceController controller;
    public void Init()
    {
        // Hidden first so every early return leaves the view off.
        gameObject.SetActive(false);
        controller = RaceScene.GetGameController();
        RaceData raceData = UserData.GetRaceData();
        if (!raceData.IsSingle() || controller == null)
        {
            return;
        }

        if (!raceData.IsCheckPointMission())
        {
            return;
        }
        gameObject.SetActive(true);

        var list = controller.countItemManager.ItemList;
        int index = 0;
        // All slots are hidden so slots beyond the item count stay off.
        for(int i = 0;i < itemIcons.Count; i++)
        {
            itemIcons[i].gameObject.SetActive(false);
        }
        foreach(var val in list)
        {
            // Items past the last slot get no icon, so with 3 slots and 5 items only the first 3
            // show.
            if(index >= itemIcons.Count)
            {
                break;
            }
            itemIcons[index].gameObject.SetActive(true);
            itemIcons[index].sprite = val.Key.sprite;
            itemIcons[index].color = Color.black;
            index++;
        }
    }
    public void GetItem(int id)
    {
        // Out-of-range ids are ignored rather than throwing.
        if(id < 0 || id >= itemIcons.Count)
        {
            return;
        }
        itemIcons[id].color = Color.white;
    }
}
