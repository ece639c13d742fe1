/*
 * Sets the color of the Graphic on this object, either from a Color or from a string parsed by
 * ColorUtil.ParseColor. Calls do nothing when there is no Graphic.
 */
using UnityEngine;
using UnityEngine.UI;
using Utage;

public class SetColor : MonoBehaviour
{
    Graphic graphic;

    void Awake()
    {
        graphic = GetComponent<Graphic>();
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
    }

    public void SetGraphicColor(string color)
    {
        SetGraphicColor(ColorUtil.ParseColor(color));
    }

    public void SetGraphicColor(Color color)
    {
        if (null != graphic)
        {
            graphic.color = color;
        }
    }
}
