/*
 * Fills a scroll cell with a result's title and preview, rebuilds its layout at once, and saves
 * the measured height in data.cellSize.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using Utage;
using DG.Tweening;

public class SearchView : EnhancedScrollerCellView
{
    public UguiNovelText title;

    public UguiNovelText preview;

    public void SetData(SearchData data)
    {
        title.text = data.title;
        preview.text = data.preview;

        RectTransform rect = transform as RectTransform;

        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        data.cellSize = rect.rect.height;
    }
}
