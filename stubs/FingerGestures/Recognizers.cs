// Stand-in for FingerGestures' gesture recognizers: components that raise OnGesture with each
// gesture they recognize. There is no touch input here: Recognize hands a recognizer a gesture
// (from the host or a test), and an active and enabled recognizer raises its event with it.
using System;
using UnityEngine;

public abstract class GestureRecognizer<T> : MonoBehaviour where T : Gesture
{
    public event Action<T> OnGesture;

    public void Recognize(T gesture)
    {
        if (!isActiveAndEnabled)
            return;

        if (OnGesture != null)
            OnGesture(gesture);
    }
}

public class TapRecognizer : GestureRecognizer<TapGesture> { }

public class LongPressRecognizer : GestureRecognizer<LongPressGesture> { }

public class DragRecognizer : GestureRecognizer<DragGesture> { }

public class PinchRecognizer : GestureRecognizer<PinchGesture> { }
