/*
 * Extends the engine's selection choice with a second parsed expression, the lucky condition, kept
 * beside the ordinary condition that goes to the base class. Both constructors pass everything
 * except the lucky expression to the base constructor, store it in a field and expose it read-only
 * through LuckyExp.
 */
using UnityEngine;
using Utage;

//AdvSelectionを拡張してラッキーの条件式を持たせる
public class AdvLuckySelection : AdvSelection
{
    //Utage.ExpressionParser型の変数
    ExpressionParser luckyExp;
    
    //selectionコマンドの中で使われているクラスを踏襲したluckyを使う
    public AdvLuckySelection(string jumpLabel, string text, ExpressionParser luckyExp,ExpressionParser exp, string prefabName, float? x, float? y, StringGridRow row)
        : base(jumpLabel, text,exp,prefabName,x,y,row)
    {
        //渡されたluckyExpを保存
        this.luckyExp = luckyExp;
    }
    
    //同じく踏襲
    public AdvLuckySelection(string jumpLabel, string spriteName, bool isPolygon, ExpressionParser luckyExp,ExpressionParser exp, StringGridRow row)
        : base(jumpLabel, spriteName, isPolygon, exp, row)
    {
        this.luckyExp = luckyExp;
    }

    //読み込み専用
    public ExpressionParser LuckyExp
    {
        get { return luckyExp; }
    }
}
