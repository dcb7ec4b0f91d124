/*
 * Lays out active children in rows from the top-left of its rect, wrapping when one would cross
 * the right edge; rows are as tall as their tallest child. Example: width 560, children 100 wide,
 * spacing 10: five fit, the sixth wraps.
 */
using UnityEngine;

public class CollectionLayout : MonoBehaviour {
    public float spacing = 10;

    public void doLayout() {
        Rect area = ((RectTransform)transform).rect;
        float x = area.xMin;
        float y = area.yMax;
        float rowHeight = 0;

        for (int i = 0; i < transform.childCount; i++) {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
                continue;

            RectTransform rt = (RectTransform)child;
            Vector2 size = rt.sizeDelta;
            if (x > area.xMin && x + size.x > area.xMax) {
                x = area.xMin;
                y -= rowHeight + spacing;
                rowHeight = 0;
            }
            rt.anchoredPosition = new Vector2(x + size.x / 2, y - size.y / 2);
            x += size.x + spacing;
            if (size.y > rowHeight)
                rowHeight = size.y;
        }
    }
}
