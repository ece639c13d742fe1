// Stand-in for Unity's UI: UnityEngine.Events (UnityEvent, UnityAction), UnityEngine.EventSystems (pointer
// handlers) and UnityEngine.UI (Graphic, Text, Image, Button, Toggle and ToggleGroup, Slider, LayoutRebuilder).
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;
        public void RemoveListener(UnityAction call) => calls -= call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call) => calls += call;
        public void RemoveListener(UnityAction<T0> call) => calls -= call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public class EventSystem : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        string value = "";

        public virtual string text
        {
            get => value;
            set => this.value = value ?? "";
        }

        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; set; } = new();
    }

    public class Toggle : MonoBehaviour
    {
        bool on;

        public ToggleGroup group { get; set; }
        public UnityEvent<bool> onValueChanged { get; set; } = new();

        // Turning on a toggle of a group first turns the group's others off.
        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    if (on && group)
                    {
                        group.TurnOff(this);
                    }
                    onValueChanged.Invoke(on);
                }
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public void SetAllTogglesOff() => TurnOff(null);

        internal void TurnOff(Toggle except)
        {
            foreach (var t in PlayerLoop.all.OfType<Toggle>().Where(t => t.group == this && t != except).ToArray())
            {
                t.isOn = false;
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }

    public static class LayoutRebuilder
    {
        // Sets the rect's height to the lines of the active Texts under it times the line height (fontSize * 1.2).
        // Each text is wrapped at the rect's width with characters of width fontSize / 2; each of its
        // newline-separated paragraphs takes at least one line, and an empty text none.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            float w = layoutRoot.sizeDelta.x, h = 0;
            foreach (var t in layoutRoot.GetComponentsInChildren<Text>().Where(t => t.text != ""))
            {
                int perLine = System.Math.Max(1, (int)(w / (t.fontSize * 0.5f)));
                h += t.text.Split('\n').Sum(p => System.Math.Max(1, (p.Length + perLine - 1) / perLine)) * t.fontSize * 1.2f;
            }
            layoutRoot.sizeDelta = new Vector2(w, h);
        }
    }
}
