/*
 * Shows one ticker message with inline emoji. Setup measures a space in the text's font and
 * replaces each img tag with enough spaces to cover the emoji's width. The emoji image comes from
 * the controller. The item is sized to the text width plus a margin, and one frame later each
 * emoji is moved to the x of the first space that stands in for it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Collections;
using System.Text;

public class TickerItem : MonoBehaviour {
    /// <summary>
    /// Pairs an emoji image with the index, in the rewritten text, of the first space reserved for
    /// it.
    /// </summary>
    struct EmojiInfo
    {
        public Image image;
        public int position;
        public EmojiInfo(Image image, int position)
        {
            this.image = image;
            this.position = position;
        }
    }
    /// <summary>
    /// ticker-controllerへの参照
    /// </summary>
    [SerializeField]
    private TickerController controller = null;

    [SerializeField]
    private Text tickertext = null;
    private float spaceWidth = 0f;
    private StringBuilder builder = new StringBuilder();
    private List<EmojiInfo> infoList = new List<EmojiInfo>();
    /// <summary>
    /// 最小幅
    /// </summary>
    private float minWidth = 220f;

    void Start() {
    }

    void Update() {
    }

    /// <summary>
    /// ティッカーを設定
    /// </summary>
    public void Setup(string text)
    {
        TextGenerator generator = new TextGenerator();
        spaceWidth = generator.GetPreferredWidth(" ", tickertext.GetGenerationSettings(tickertext.rectTransform.rect.size));
        // Converted to the same units as preferredWidth and the vertex positions used later.
        spaceWidth /= tickertext.pixelsPerUnit;
        // img　タグチェック
        tickertext.text = CheckImgTag(text);
        Vector2 size = GetComponent<RectTransform>().sizeDelta;
        // For example, text 500 wide gives an item 720 wide, which is the width TickerController
        // waits to scroll off.
        size.x = tickertext.preferredWidth + minWidth;
        GetComponent<RectTransform>().sizeDelta = size;
        StartCoroutine(SetEmoji());
    }

    /// <summary>
    /// 横幅を取得
    /// </summary>
    public float GetWidth()
    {
        return GetComponent<RectTransform>().sizeDelta.x;
    }

    IEnumerator SetEmoji()
    {
        // Waits one frame so that the cached text generator holds the layout of the new text.
        yield return null;
        TextGenerator generator = tickertext.cachedTextGenerator;
        foreach(EmojiInfo info in infoList)
        {
            Vector3 set;
            // The generator has four vertices per character, so index position times 4 is the
            // first vertex of the first reserved space.
            set = generator.verts[info.position * 4].position.x * Vector3.right / tickertext.pixelsPerUnit;
            info.image.transform.localPosition = set;
        }
    }

    /// <summary>
    /// img　タグチェック
    /// </summary>
    private string CheckImgTag(string text)
    {
        int first = 0;
        // Reset on each call; a second Setup does not destroy emoji created by the first.
        builder.Length = 0;
        infoList.Clear();
        // The non-greedy group captures the emoji name between the quotes of each tag.
        MatchCollection matchCollection = Regex.Matches(text, "<img src=\"(.*?)\"/>");
        foreach (Match match in matchCollection)
        {
            builder.Append(text.Substring(first, match.Index - first));
            Image emoji = CreateEmoji(match.Groups[1].Value);
            // Recorded before the spaces are appended, so it points at the first of them.
            infoList.Add(new EmojiInfo(emoji, builder.Length));
            float width = emoji.rectTransform.sizeDelta.x;
            // Rounded up so the spaces cover the emoji: a width of 40 with 10-unit spaces gives 4,
            // and 45 gives 5.
            int length = Mathf.CeilToInt(width / spaceWidth);
            for (int i = 0; i < length; i++)
            {
                builder.Append(" ");
            }
            first = match.Index + match.Length;
        }
        // Appends the text after the last tag, or the whole text when there are no tags.
        builder.Append(text.Substring(first));
        return builder.ToString();
    }
    /// <summary>
    /// 絵文字を生成
    /// </summary>
    private Image CreateEmoji(string name)
    {
        Image image = controller.GetEmoji(name);
        image.transform.SetParent(tickertext.transform);
        // Parented to the text and placed at its origin; SetEmoji later sets the final x.
        image.transform.localPosition = Vector3.zero;
        return image;
    }
}
