// Stand-in for FingerGestures' gesture recognizers: components whose listeners wait on OnGesture.
// There is no touch input here, so no recognizer raises it.
using System;
using UnityEngine;

public abstract class GestureRecognizer<T> : MonoBehaviour where T : Gesture
{
    public event Action<T> OnGesture;
}

public class TapRecognizer : GestureRecognizer<TapGesture> { }

public class LongPressRecognizer : GestureRecognizer<LongPressGesture> { }

public class DragRecognizer : GestureRecognizer<DragGesture> { }

public class PinchRecognizer : GestureRecognizer<PinchGesture> { }
