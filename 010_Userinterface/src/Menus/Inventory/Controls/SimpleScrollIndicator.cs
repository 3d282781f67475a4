/*
 * Draws a scroll indicator as a track rectangle with a thumb rectangle stacked above it.
 * SetProperties sets the position range and the thumb's share of the track, and SetPosition clamps
 * a value into that range. Neither of them moves anything on screen. Only RefreshThumb resizes and
 * places the thumb from the stored values, so it must be called after either of them.
 */
using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;


namespace UserInterface.Menus.Inventory.Controls
{
    public class SimpleScrollIndicator : Sprite
    {
        private float _position = 0;
        private float _minPosition = 0;
        private float _maxPosition = 100;
        private float _thumbPercent = 100;
        private Sprite mc_track;
        private Sprite mc_thumb;

        public float Position
        {
            get => _position;
            private set => _position = value;
        }

        public Sprite Track
        {
            get => mc_track;
            set
            {
                if (mc_track != null) RemoveChild(mc_track);
                mc_track = value;
                // Adds the thumb again after the new track so the thumb stays after the track in
                // child order.
                AddChild(mc_track);
                AddChild(mc_thumb);
            }
        }

        public Sprite Thumb
        {
            get => mc_thumb;
            set
            {
                if (mc_thumb != null) RemoveChild(mc_thumb);
                mc_thumb = value;
                AddChild(mc_thumb);
            }
        }

        public bool FixesThumbHeight { get; set; }


        public SimpleScrollIndicator(float trackWidth = 9, float trackHeight = 9)
        {
            mc_track = UserInterface.Utilities.Draw.DrawRectangle(0, 0, trackWidth, trackHeight, 0x272D45, null);
            mc_thumb = UserInterface.Utilities.Draw.DrawRectangle(0, 0, trackWidth, trackHeight, 0x8892C8, null);
            AddChild(mc_track);
            AddChild(mc_thumb);
        }

        public void SetProperties(float minPos, float maxPos, float thumbPercent)
        {
            _minPosition = minPos;
            _maxPosition = maxPos;
            _thumbPercent = thumbPercent;
        }

        public void SetPosition(float position)
        {
            // Clamps into the current range: with min 0 and max 100, 150 becomes 100 and -5
            // becomes 0. A later SetProperties does not clamp the stored position again.
            _position = Math.Min(Math.Max(position, _minPosition), _maxPosition);
        }

        public void RefreshThumb()
        {
            var trackHeight = mc_track.Height;
            // thumbPercent is used as a fraction of the track height. When FixesThumbHeight is
            // set, the thumb keeps whatever height it already has.
            if (!FixesThumbHeight) mc_thumb.Height = _thumbPercent * trackHeight;
            var thumbHeight = mc_thumb.Height;
            var heigtOffset = trackHeight - thumbHeight;
            // Maps the position onto the free track space. With track 200, fraction 0.25, and
            // position 50 in 0..100, the thumb is 50 tall, the offset is 150, t is 0.5, and Y is
            // 75.
            var t = (_position - _minPosition) / (_maxPosition - _minPosition);
            mc_thumb.Y = t * heigtOffset;
        }
    }
}
