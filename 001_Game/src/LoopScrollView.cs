/*
 * Lays the child objects of this transform side by side along world X, with the first left edge at
 * the camera's left viewport edge minus extraLeft. Each child's width comes from its sprite
 * renderers' bounds. After SetPosition moves the strip, any child that has scrolled fully past
 * that left limit is moved to sit right after the current last child, so the strip repeats without
 * end. Setup must run first, because it fills the list and picks the last child.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoopScrollView : MonoBehaviour
{
	private class ContentInfo
	{
		public GameObject content;

		public float width;

		public float dx;
	}

	[SerializeField]
	private Camera viewCamera;

	private List<ContentInfo> contentinfo = new List<ContentInfo>();

	private ContentInfo lastContent;

	private Color color;

	private float extraLeft;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void Setup()
	{
		Utility.SetLocalPosition(base.transform, 0f, float.NaN, float.NaN);
		float x = viewCamera.ViewportToWorldPoint(new Vector2(0f, 0f)).x;
		contentinfo.Clear();
		float nextLeft = x - extraLeft;
		foreach (Transform item in base.transform)
		{
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.content = item.gameObject;
			float minX = float.NaN;
			float maxX = float.NaN;
			foreach (SpriteRenderer spriteRenderer in item.GetComponentsInChildren<SpriteRenderer>())
			{
				if (float.IsNaN(minX) || spriteRenderer.bounds.min.x < minX)
				{
					minX = spriteRenderer.bounds.min.x;
					// dx is half the width of the renderer with the leftmost edge; later code
					// treats position.x - dx as the child's left edge.
					contentInfo.dx = spriteRenderer.bounds.extents.x;
				}
				if (!float.IsNaN(maxX) && !(spriteRenderer.bounds.max.x > maxX))
				{
					continue;
				}
				maxX = spriteRenderer.bounds.max.x;
			}
			contentInfo.width = maxX - minX;
			Vector3 position = contentInfo.content.transform.position;
			// The pivot is set dx right of nextLeft so the left edge lands on nextLeft, e.g.
			// nextLeft -5, dx 1, width 2 gives x -4 and moves nextLeft to -3.
			position.x = nextLeft + contentInfo.dx;
			contentInfo.content.transform.position = position;
			nextLeft += contentInfo.width;
			contentinfo.Add(contentInfo);
		}
		// Needs at least one child; with none, indexing at -1 throws.
		lastContent = contentinfo[contentinfo.Count - 1];
	}

	public void SetPosition(float x)
	{
		Utility.SetLocalPosition(base.transform, x, float.NaN, float.NaN);
		CheckPosition();
	}

	private void CheckPosition()
	{
		float x = viewCamera.ViewportToWorldPoint(new Vector2(0f, 0f)).x;
		foreach (ContentInfo item in contentinfo)
		{
			// position.x - dx + width is the child's right edge; the child wraps only when that
			// edge is past the limit.
			if (item.content.transform.position.x - item.dx + item.width < x - extraLeft)
			{
				Vector3 position = item.content.transform.position;
				// Places this child's left edge on the right edge of lastContent, then makes it
				// the new last child so the next wrapped child goes after it.
				position.x = lastContent.content.transform.position.x + lastContent.width - lastContent.dx + item.dx;
				item.content.transform.position = position;
				lastContent = item;
			}
		}
	}
}
