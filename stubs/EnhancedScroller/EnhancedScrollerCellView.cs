// Stand-in for EnhancedScroller's EnhancedScrollerCellView: the base behaviour of a scroller row.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScrollerCellView : MonoBehaviour
    {
    }
}
