// The engine's stand-in, not Unity: the UI controls and events that src/ calls. A click is
// Button.onClick.Invoke(); a drag sets Slider.value. See README.md.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void RemoveListener(UnityAction<T0> call) => calls -= call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image;
        /// <summary>
        /// This starts as a default struct here, with colorMultiplier 0. Unity's Selectable starts
        /// from ColorBlock.defaultColorBlock, whose multiplier is 1.
        /// </summary>
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        float min, max = 1f, current;
        public RectTransform fillRect;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }

        // Clamped to minValue..maxValue; a change invokes onValueChanged, as a drag does.
        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Min(Mathf.Max(value, min), max);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }

    // text is what the user typed.
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text = "";
    }
}
