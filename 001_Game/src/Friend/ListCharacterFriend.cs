/*
 * Displays one character icon in a friend's character list and forwards clicks through onClick.
 * Setup stores the character data and rarity, calls Refresh to apply them, and replaces any
 * earlier click listener. Refresh hides the lock, new and notice icons and the experience display.
 */
using UnityEngine;
using Farm;

namespace Friend
{
public class ListCharacterFriend : MonoBehaviour {
    [SerializeField]
    private GameObject maskTarget;
    [SerializeField]
    private UnityEngine.UI.Image setImage;
    [SerializeField]
    private UnityEngine.UI.Image characterImage;
    [SerializeField]
    private CharacterAttibute attibute;
    [SerializeField]
    private UnityEngine.UI.Image lockImage;
    [SerializeField]
    private UnityEngine.UI.Image newImage;
    [SerializeField]
    private UnityEngine.UI.Image noticeImage;
    [SerializeField]
    private CharacterExpGauge expGauge;
    [System.NonSerialized]
    public CharacterData characterData;
    /// <summary>
    /// Rarity passed to Setup, kept so that Refresh can re-initialise the experience gauge with it.
    /// </summary>
    private int miRare;

    public CustomEvent<int> onClick = new CustomEvent<int>();

	void Start () {
	    
	}
	
	void Update () {
	    
	}

     /// <summary>
    /// キャラクターデータを設定する
    /// </summary>
    /// <param name="data"></param>
    public void Setup(CharacterData data, int rare, UnityEngine.Events.UnityAction<int> call = null)
    {
        characterData = data;
        characterImage.sprite = Game.Core.Data.AssetData.GetCharacterIcon(data.characterId);    // サムネイル
    
        miRare = rare;
        Refresh();

        // Clearing first keeps a reused item from stacking callbacks; with a null call, no
        // listener remains.
        onClick.RemoveAllListeners();

        if (call != null)
        {
            onClick.AddListener(call);
        }
    }

     /// <summary>
    /// キャラクターデータを表示に反映する
    /// </summary>
    public void Refresh()
    {
        attibute.Setup(characterData);

        expGauge.InitFriend(miRare);
        lockImage.gameObject.SetActive(false);
        // Refresh always hides the new icon, so activeNewIcon must be called after Setup or
        // Refresh to show it.
        newImage.gameObject.SetActive(false);
        noticeImage.gameObject.SetActive(false);
        expGauge.setActiveExp(false);
       
      
    }

    public void activeNewIcon(bool active)
    {
        newImage.gameObject.SetActive(active);
    }

    public void OnClick()
    {
   
    }
}
}
