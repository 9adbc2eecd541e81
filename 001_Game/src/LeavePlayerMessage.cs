/*
 * Shows a notice that a numbered player has left or rejoined the race, but only while the race has
 * not yet reached its goal.
 */
using UnityEngine;
using UnityEngine.UI;
public class LeavePlayerMessage : MonoBehaviour
{
    //メッセージテキスト
    [SerializeField]
    private Text text;
    [SerializeField]
    private Text textBack;

    public LeavePlayerMessage()
    {
    }

    public void SetMessage(int playerNum, string playerName, bool isLeave)
    {
        GameController mRaceGameCon = RaceScene.GetGameController();
        if (!mRaceGameCon.isGoaled)
        {
            //テキスト表示
            gameObject.SetActive(false);
            gameObject.SetActive(true);
            text.text = playerNum + "P " + playerName + " ";
            text.rectTransform.sizeDelta = new Vector2(text.preferredWidth, text.preferredHeight);
            textBack.text = isLeave ? "が退出しました。" : "が復帰しました。";
        }

    }
}
