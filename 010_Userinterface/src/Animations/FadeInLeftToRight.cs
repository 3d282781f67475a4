/*
 * Reveals an image from left to right by sliding a mask bitmap across it. The constructor builds a
 * ClipSequence of a delay followed by a 0-to-1 tween. The tween's OnUpdate moves the mask and
 * toggles visibility, and its finish raises onFinished. Play rewinds the sequence and asks to be
 * advanced. Each Advance then feeds the frame time into the sequence until it reports that it is
 * done, and Stop clears the flags.
 */
using System;

using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI;

using Game.Motion;

using UserInterface.Controls;
using UserInterface.Assets;

namespace UserInterface.Animations
{
    class FadeInLeftToRight : Control
    {
        BitmapBase _mask;
        DisplayObject _image;
        bool _isPlaying;
        ClipSequence _sequence;

        public FadeInLeftToRight(DisplayObject image, TimeSpan duration, TimeSpan delay, Tween.EaseDelegate easing)
        {
            _image = image;
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _image.Width, _image.Height);

            _mask = new BitmapBase(common.fade_in_mask);
            // The mask is 1.5 times the image width and 10 taller. It starts just left of the
            // image, at X equal to minus its width, so nothing shows.
            _mask.Width = _image.Width * 1.5f;
            _mask.Height = _image.Height + 10f;
            _mask.X = -_mask.Width;
            _mask.CacheAsBitmap = true;
            AddChild(_mask);

            _image.CacheAsBitmap = true;
            _image.Visible = false;
            _image.Mask = _mask;
            AddChild(_image);

            _sequence = new ClipSequence();
            _sequence.Append(new Silence(delay));
            var tween = new Tween<float>(duration, 0, 1, Interpolation.Lerp, easing);
            tween.OnUpdate += this.OnUpdate;
            tween.OnFinish += () =>
            {
                onFinished?.Invoke();
            };
            _sequence.Append(tween);
        }

        public void Play()
        {
            _sequence.Seek(0);
            _image.Visible = false;
            _mask.Visible = true;
            _isPlaying = true;
            NeedsAdvance = true;
        }

        public void Stop()
        {
            _isPlaying = false;
            NeedsAdvance = false;
        }

        public override void Advance(ref TimeSpan dt)
        {
            // Advance is requested again on every call; when the sequence ends, the Stop below
            // clears the request within the same call.
            NeedsAdvance = true;

            if (_isPlaying)
            {
                if (!_sequence.Play(dt))
                {
                    Stop();
                }
            }
        }

        void OnUpdate(float value, float progress)
        {
            // For an image 100 wide the mask is 150 wide. At progress 0 this gives X = -150, and
            // at progress 1 it gives (100 + 45) - 150 = -5.
            _mask.X = (AnchorBounds.Width + _mask.Width * 0.3f) * progress - _mask.Width;

            // The image stays hidden through the delay, until the tween first reports progress
            // above 0. The mask is hidden once progress reaches 1.
            _image.Visible = progress > 0;
            _mask.Visible = progress < 1;
        }

        public delegate void OnFinished();
        public event OnFinished onFinished;
    }
}
