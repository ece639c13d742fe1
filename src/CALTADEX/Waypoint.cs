using UnityEngine;

namespace CALTADEX
{
    /// <summary>
    /// One mark on the compass bar: its icon template, the transform it points at, the icon placed
    /// on the bar and that icon's fading group.
    /// </summary>
    public class Waypoint
    {
        public Transform icon;

        public Transform target;

        public Transform obj;

        public CanvasGroup grp;
    }
}
