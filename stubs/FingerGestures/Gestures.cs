// Stand-in for FingerGestures' gestures: what a recognizer hands to its listeners (none here: there
// is no touch input). A continuous gesture's Phase follows from its State.
using UnityEngine;

public enum GestureRecognitionState
{
    Ready,
    Started,
    InProgress,
    Ended
}

public enum ContinuousGesturePhase
{
    None,
    Started,
    Updated,
    Ended
}

public abstract class Gesture
{
    public GestureRecognitionState State { get; set; }
}

public abstract class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase
    {
        get
        {
            switch (State)
            {
                case GestureRecognitionState.Started: return ContinuousGesturePhase.Started;
                case GestureRecognitionState.InProgress: return ContinuousGesturePhase.Updated;
                case GestureRecognitionState.Ended: return ContinuousGesturePhase.Ended;
                default: return ContinuousGesturePhase.None;
            }
        }
    }
}

public class TapGesture : Gesture { }

public class LongPressGesture : Gesture { }

public class DragGesture : ContinuousGesture
{
    /// Screen pixels moved since the last update.
    public Vector2 DeltaMove { get; set; }
}

public class PinchGesture : ContinuousGesture
{
    /// Change of the fingers' gap since the last update.
    public float Delta { get; set; }
}
