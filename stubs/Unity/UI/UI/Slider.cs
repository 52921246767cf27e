// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A value kept in [minValue, maxValue] (rounded when wholeNumbers); setting it raises onValueChanged when it
    /// changes. Fill and handle are kept as set (nothing is drawn).
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        private float current;

        public float value
        {
            get { return current; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
                v = Mathf.Round(v);
            if (v == current)
                return;
            current = v;
            if (notify)
                onValueChanged.Invoke(v);
        }
    }
}
