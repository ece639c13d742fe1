/*
 * Adds to the engine's selection manager a way to append choices that carry a lucky condition,
 * built with the text-and-position AdvLuckySelection constructor.
 */
using UnityEngine;
using Utage;

//SelectionSystemの流用と拡張
public class AdvSelectionManagerEx : AdvSelectionManager
{
    public AdvSelectionManagerEx() 
    {
    }

    //ラッキー付きの選択肢を追加する
    public void AddLuckySelection(string label, string text, ExpressionParser luckyExp,ExpressionParser exp, string prefabName, float? x, float? y, StringGridRow row)
    {
        //選択肢リストに追加
        Selections.Add(new AdvLuckySelection(label, text,luckyExp ,exp, prefabName, x, y, row));
    }
}
