/*
 * Draws a long value with one child Image per character. Filling starts at the rightmost child,
 * and a comma sprite can follow every three digits. SetValue hides every child, then shows only as
 * many as the value needs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalLayoutGroup))]
public class NumericalValueView : MonoBehaviour
{
    [SerializeField]
    private Sprite[] digitSprite = new Sprite[10];
    [SerializeField]
    private Sprite commaSprite;

    private HorizontalLayoutGroup group;

    private List<Image> imageList;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetValue(long value, bool enabledComma = false)
    {
        InitComponets();

        foreach (var it in imageList)
            it.gameObject.SetActive(false);

        for (int i = 0; i < imageList.Count; i++)
        {
            // Slots 3, 7 and 11 hold commas without consuming a digit, so 1234567 reads 7,6,5 then
            // a comma, 4,3,2 then a comma, then 1; a value of 0 shows a single zero.
            bool isComma = enabledComma && i % 4 == 3;
            var target = imageList[i];
            target.sprite = isComma ? commaSprite : digitSprite[value % 10L];
            target.gameObject.SetActive(true);
            target.SetNativeSize();

            if (isComma == true)
                continue;
            value /= 10L;
            if (value == 0)
                break;
        }
    }

    private void InitComponets()
    {
        if (imageList != null)
            return;

        group = GetComponent<HorizontalLayoutGroup>();
        imageList = new List<Image>(group.GetComponentsInChildren<Image>(true));
        // A descending sibling index puts the last child, the ones place, at index 0.
        imageList.Sort((a, b) =>
        {
            return b.transform.GetSiblingIndex() - a.transform.GetSiblingIndex();
        });
    }
}
