/*
 * Keeps an on-screen log of up to 200 lines, each a cloned Text object; Enqueue evicts the oldest
 * line once full, and after each addition or re-enable the view is scrolled a frame later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class DebugWindow : MonoBehaviour
{
    static readonly int LOG_CAPACITY = 200;
    [SerializeField] private Text text;
    [SerializeField] private RectTransform scrollView;
    [SerializeField] private RectTransform content;
    [SerializeField] private DebugMessage debugMessage;

    private Queue<GameObject> textList = new Queue<GameObject>( LOG_CAPACITY );

	void Start () {
	
	}
	
	void Update () {
	
	}

    public void Enqueue(string s)
    {
        // At capacity, the oldest line object is destroyed before the new one is added, so the
        // queue never grows past LOG_CAPACITY.
        if (textList.Count >= LOG_CAPACITY)
        {
            Dequeue();
        }
        // Trailing newlines, such as the one LogView appends, are stripped before the text is
        // shown.
        s = s.TrimEnd(new char[]{'\n','\r'});
        var textObj = Utility.CreateGameObject<Text>(text.gameObject, text.transform.parent);
        textObj.text = s;
        textObj.gameObject.SetActive(true);
        textList.Enqueue(textObj.gameObject);
        
        StartCoroutine(AdjustScrollPosition());
    }
    
    public void Dequeue()
    {
        Object.Destroy( textList.Dequeue() );
    }

    void OnEnable()
    {
        debugMessage.gameObject.SetActive(false);
        StartCoroutine(AdjustScrollPosition());
    }
    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    public void OnDrag(BaseEventData eventData)
    {
        transform.position += (Vector3)((PointerEventData)eventData).delta;
    }
    private IEnumerator AdjustScrollPosition()
    {
        // Waits one frame so the content size includes the new line; with content 900 tall and the
        // view 600, content moves to y 300, and shorter content is left alone.
        yield return null;
        
        if (content.sizeDelta.y < scrollView.sizeDelta.y)
        {
            yield break;
        }
        Utility.SetAnchoredPosition(content, float.NaN, content.sizeDelta.y - scrollView.sizeDelta.y);
    }
}
