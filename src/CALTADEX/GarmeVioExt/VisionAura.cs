using UnityEngine;

namespace CALTADEX.GarmeVioExt
{
    /// <summary>
    /// Camera image effect that tints and twists the view. Only its settings are kept, as there is
    /// no renderer to draw it.
    /// </summary>
    public class VisionAura : MonoBehaviour
    {
        // The tint of the aura.
        public Color Color = Color.white;

        // How far the view is twisted, 0 for none.
        public float Twist;
    }
}
