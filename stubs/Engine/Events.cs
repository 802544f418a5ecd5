// Stand-in for the Unity engine (UnityEngine.Events, UnityEngine.UI): events and the slider. It is not Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [SerializeField]
        private List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
                call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float sliderValue;

        public float minValue { get; set; }
        public float maxValue { get; set; }
        public SliderEvent onValueChanged { get; private set; }

        public Slider()
        {
            maxValue = 1;
            onValueChanged = new SliderEvent();
        }

        public float value
        {
            get { return sliderValue; }
            set
            {
                float clamped = Math.Max(minValue, Math.Min(maxValue, value));
                if (clamped == sliderValue)
                    return;
                sliderValue = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
