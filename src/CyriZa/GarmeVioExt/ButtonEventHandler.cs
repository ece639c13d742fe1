using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyriZa.GarmeVioExt
{
    /// <summary>
    /// Raises an event when a pointer presses the object and one when it lets go, for buttons that
    /// act while held.
    /// </summary>
    public class ButtonEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public event Action OnPointerDownEvent;

        public event Action OnPointerUpEvent;

        public void OnPointerDown(PointerEventData eventData)
        {
            OnPointerDownEvent?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpEvent?.Invoke();
        }
    }
}
