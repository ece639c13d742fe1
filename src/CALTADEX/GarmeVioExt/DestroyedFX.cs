using UnityEngine;
using UnityEngine.UI;

namespace CALTADEX.GarmeVioExt
{
    /// <summary>
    /// Dissolves its object: Destroyed runs from 0, whole, to 1, gone, and fades the object's
    /// CanvasGroup, or else its Graphic, to match.
    /// </summary>
    public class DestroyedFX : MonoBehaviour
    {
        float destroyed;

        public float Destroyed
        {
            get { return destroyed; }
            set
            {
                destroyed = Mathf.Clamp01(value);
                CanvasGroup group = GetComponent<CanvasGroup>();
                Graphic graphic = GetComponent<Graphic>();
                if (group != null)
                {
                    group.alpha = 1 - destroyed;
                }
                else if (graphic != null)
                {
                    Color color = graphic.color;
                    color.a = 1 - destroyed;
                    graphic.color = color;
                }
            }
        }
    }
}
