/*
 * Declares video callback ids, capture encoder and container choices, playback event ids, and the
 * structures that carry an event with its timestamp or an info string.
 */
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    public enum VideoCallbacks
    {
        Load = 0,
        Unload = 1,
        Start = 2,
        Stop = 3,
        GetPosition = 4
    }

    /// <summary>
    /// The values are explicit and not in declaration order. Jpeg is 1 though it is listed last,
    /// and H264, at 0, is the default.
    /// </summary>
    public enum VideoCaptureEncoder
    {
        H264 = 0,
        ProRes442Proxy = 2,
        ProRes442 = 3,
        ProRes442LT = 4,
        ProRes442HQ = 5,
        Jpeg = 1
    }

    /// <summary>
    /// No member has the value 0, so default(VideoCaptureFormat) is an unnamed value.
    /// </summary>
    public enum VideoCaptureFormat
    {
        Avi = 2,
        Mov = 1
    }

    public struct VideoEvent
    {
        public VideoEventID uid;
        public double timestamp;
    }

    public struct VideoEventData
    {
        /// <summary>
        /// Marshals info as a pointer to a null-terminated ANSI string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string info;
    }

    public enum VideoEventID
    {
        Invalid = 0,
        PlaybackStarted = 1,
        PlaybackStopped = 2,
        PlaybackPaused = 3,
        PlaybackResumed = 4,
        ErrorLoad = 5,
        ErrorDecode = 6,
        ErrorAudio = 7,
        Starving = 8,
        BufferFull = 9,
        Timestamp = 10
    }
}
