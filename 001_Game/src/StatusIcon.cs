/*
 * Shows a player's status effects as an icon inside a small balloon. Update compares the player's
 * status count with the last seen count and restarts the display when it changes. ViewStatus then
 * cycles the icons one per second, or sets a single status once and stops.
 */
using UnityEngine;
using System.Collections;

public class StatusIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject      balloon;
    [SerializeField]
    private UnityEngine.UI.Image        iconImage;
    
    [SerializeField]
    private Sprite[]        statusSprites = new Sprite[1];

    private Player          player;
    private int             statusCount;



    void Start()
    {
    }



    void Update()
    {
        if (this.player == null)
        {   return;
        }
        // Only a change in count triggers a restart. Swapping one status for another leaves the
        // count the same and does not.
        if (this.statusCount != this.player.status.Count)
        {   StartStatusView();
        }
        this.statusCount = player.status.Count;
    }



    public void Setup(Player player)
    {
        this.player = player;
        this.statusCount = player.status.Count;
        this.balloon.SetActive(false);
    }



    private void StartStatusView()
    {
        var isView = this.player.status.Count > 0;
        this.balloon.SetActive(isView);
        if (isView == false){
            return;
        }
        StopAllCoroutines();
        StartCoroutine(ViewStatus());
    }



    private IEnumerator ViewStatus()
    {
        while (true)
        {
            foreach (var status in this.player.status)
            {
                // Each status value is cast to int and reduced by 1, so value 1 maps to
                // statusSprites[0]. The array must cover every value in use.
                this.iconImage.sprite = statusSprites[(int)status - 1];
                // With exactly one status the icon is set once and the coroutine ends. Otherwise
                // it keeps looping until StartStatusView stops it.
                if (this.player.status.Count == 1)
                {   yield break;
                }
                yield return new WaitForSeconds(1f);
            }
        }
    }
}
