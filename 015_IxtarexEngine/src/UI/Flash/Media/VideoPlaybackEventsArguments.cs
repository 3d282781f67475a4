/*
 * Handler delegates for video error and playback events, each taking a sender and its arguments.
 */
namespace Ixtarex.Engine.UI.Flash.Media
{
    public delegate void VideoErrorEventHandler(object sender, VideoErrorEventArgs videoEvent);
    public delegate void VideoPlaybackEventHandler(object sender, VideoPlaybackEventArgs videoEvent);
}
