// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events) and TextMesh Pro (TMPro):
// plain components that hold what a screen would show, with events that the host can invoke.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void Invoke() { foreach (var l in Listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var l in Listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public float fillAmount = 1;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Slider : MonoBehaviour
    {
        public float minValue, maxValue = 1;
        public bool wholeNumbers;
        [SerializeField] float Value;
        /// <summary>
        /// Unlike Unity's Slider, setting value here fires no onValueChanged event; only the
        /// rounding and the clamp are kept.
        /// </summary>
        public float value
        {
            get => Value;
            set => Value = Mathf.Clamp(wholeNumbers ? Mathf.RoundToInt(value) : value, minValue, maxValue);
        }
    }

    public class Dropdown : MonoBehaviour
    {
        public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] int Value;
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
        /// <summary>
        /// This property can only be set, while Unity's Dropdown value can also be read; with no
        /// options list here, every new int is stored and fired, where Unity clamps it to the
        /// options.
        /// </summary>
        public int value
        {
            set { if (value == Value) return; Value = value; onValueChanged.Invoke(value); }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_InputField : MonoBehaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] string Text = "";
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        // As in the engine, setting the text fires onValueChanged when it changes.
        public string text
        {
            get => Text;
            set { if (value == Text) return; Text = value ?? ""; onValueChanged.Invoke(Text); }
        }
    }
}
