/*
 * Plays a video file full-screen as a popup. Show lays an invisible tap-catching background, sizes
 * a Video to cover the viewport at 16:9, tells the audio tracker a cutscene is playing and hides
 * the showcase layer. Hide, reached by a tap or by playback stopping, undoes both before the base
 * popup closes.
 */
namespace UserInterface.Popups
{
    using Ixtarex;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Media;
    using System;
    using System.Runtime.CompilerServices;
    using UserInterface.Utilities;

    internal class VideoPopup : PopupBase
    {
        private const Double _videoAspectRatio = 16.0/9;

        public VideoPopup()
        {
            this.Name = nameof(VideoPopup);
        }

        public override void Show(PopupData data)
        {
            base.Show(data);

            String videoFileName = data.Data as String;
            // The back button does not close this popup, so a tap or the end of playback are the
            // ways out.
            data.closeOnBackButton = false;   
            Rectangle viewport = LocalViewport;
            Sprite background = new Sprite();
            AddChild(background);
            Draw.DrawRectangle(viewport, 0x00000000, background);
            // The near-zero alpha leaves the rectangle effectively unseen while its TouchTap
            // handler still closes the popup.
            background.Alpha = 0.00001f;
            background.TouchTap += (s, e) => Hide();

            // calc video viewport
            Double viewportAspect = viewport.Width/viewport.Height;
            Double width = viewport.Width;
            Double height = viewport.Height;
            // The video is scaled to cover the viewport, not fit inside it. For example, a
            // 1000x1000 viewport has aspect 1.0, below 16/9, so the width grows to about 1777.8
            // and the height stays 1000.
            if (_videoAspectRatio < viewportAspect)
                height = width/_videoAspectRatio;
            else if (_videoAspectRatio > viewportAspect)
                width = height*_videoAspectRatio;

            // Any missing link in this chain yields null, and the tracker notice is then skipped.
            Game.Components.Audio.AudioHUDTrackerComponent track = GameApplication.Instance?.World?.Root.
                GetChildByName("Audio", false)?.
                GetComponent<Game.Components.Audio.AudioHUDTrackerComponent>();

            if(track != null)
            {
                track.OnCutscenePlayed(true, videoFileName.GetFilenameWithoutExtension());
            }
             // video jitter, give it a bit more space
            width = Math.Ceiling(width) + 8;
            height = Math.Ceiling(height) + 8;
            
            // create the video object
            Video video = new Video((Int32)width, (Int32)height);
            // This centres the video; when it is larger than the viewport the offset is negative.
            // For example, (1000 - 1786) / 2 gives -393.
            video.X = (Single)(viewport.X + ((viewport.Width - width)/2));
            video.Y = (Single)(viewport.Y + ((viewport.Height - height)/2));
            AddChild(video);
            video.File = "Menus/video/" + videoFileName;
            video.PlaybackChanged += (sender, videoEvent) =>
            {
                if (videoEvent.Code == VideoPlaybackEventArgs.StatusCode.Stop)
                    Hide();
            };

            Root.SetShowCaseLayerVisibility(false);
        }

        public override void Hide()
        {
            Game.Components.Audio.AudioHUDTrackerComponent track = GameApplication.Instance?.World?.Root.
                GetChildByName("Audio", false)?.
                GetComponent<Game.Components.Audio.AudioHUDTrackerComponent>();

            if (track != null)
            {
                track.OnCutscenePlayed(false, "");
            }
            // This restores the layer that Show hid.
            Root.SetShowCaseLayerVisibility(true);
            base.Hide();
        }
    }
}
