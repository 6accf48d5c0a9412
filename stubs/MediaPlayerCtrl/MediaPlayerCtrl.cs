// Stand-in for the Easy Movie Texture video player (MediaPlayerCtrl): keeps whether its video is
// ready, playing or paused; there is no video output.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MediaPlayerState
    {
        Ready,
        Playing,
        Paused
    }

    public MediaPlayerState State { get; private set; }

    public void Play()
    {
        State = MediaPlayerState.Playing;
    }

    /// Pauses a playing video; a video that is not playing stays as it is.
    public void Pause()
    {
        if (State == MediaPlayerState.Playing)
            State = MediaPlayerState.Paused;
    }
}
