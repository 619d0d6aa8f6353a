// Stand-in for the Unity engine: events (UnityEngine.Events), buttons and sliders (UnityEngine.UI),
// the selected object (UnityEngine.EventSystems) and TextMesh Pro texts (TMPro).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent { }
    }

    public class Slider : Selectable
    {
        private float value_;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        /// <summary>Clamped to the range (and rounded with wholeNumbers); a change calls onValueChanged.</summary>
        public float value
        {
            get => value_;
            set
            {
                float newValue = Mathf.Clamp(wholeNumbers ? MathF.Round(value) : value, minValue, maxValue);
                if (newValue == value_) return;
                value_ = newValue;
                onValueChanged.Invoke(newValue);
            }
        }

        public class SliderEvent : UnityEvent<float> { }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object, unlike Unity's EventSystem, which also sends deselect and select
        /// events to the old and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void Awake() => current = this;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
