/*
 * Shows a hint popup: a dimming layer over the viewport, a character image on its bottom edge and
 * a hint bubble right of centre. Show subscribes to stage-wide touch taps, and any tap hides the
 * popup; RemoveBaseEventListeners unsubscribes.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using UserInterface.Popups.HintEditMode;
using UserInterface.Controls;
using UserInterface.Assets;
using Ixtarex.Aspects;


namespace UserInterface.Popups
{
    [FastAccessProvider]
	public class PopupHintEdit : PopupBase
    {
        BitmapBase _charImage;
        RectangleSprite _blocker;
        HintBubble _hintBubble;

		public PopupHintEdit() : base()
        {

		}

		protected override void ElementsSetup() 
		{
            base.ElementsSetup();

            Rectangle viewport = LocalViewport;
            
            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black, 1, -1, -1);
            AddChild(_blocker);
            _blocker.Alpha = 0.5f;

            _charImage = new BitmapBase();
            _charImage.Img = tutorial.menuchar_gwen;
            AddChild(_charImage);
            _charImage.Height = viewport.Height * 0.85f;
            // Setting Height changes ScaleY, so copying it to ScaleX keeps the image's aspect
            // ratio.
            _charImage.ScaleX = _charImage.ScaleY;
            // Puts the image's bottom edge on the viewport's bottom edge.
            _charImage.Y = viewport.Y + viewport.Height - _charImage.Height;

            _hintBubble = new HintBubble();

            AddChild(_hintBubble);
            // Centres the bubble, then shifts it 315 right; with viewport X 0, width 1000 and
            // bubble width 400, X = 500 - 200 + 315 = 615.
            _hintBubble.X = viewport.X + viewport.Width * 0.5f - _hintBubble.Width * 0.5f + 315;
            _hintBubble.Y = viewport.Y + viewport.Height * 0.5f - _hintBubble.Height * 0.5f;

            AlignAssets();
		}


        public override void Show(PopupData data)
        {
            base.Show(data);
            Stage.CaptureTouchTap += OnTouch;
        }

		protected override void AddBaseEventListeners() 
		{
            base.AddBaseEventListeners();
		}


		protected override void RemoveBaseEventListeners() 
		{
            base.RemoveBaseEventListeners();
            // Without a stage there is no handler to detach.
            if (Stage != null)
            { 
                Stage.CaptureTouchTap -= OnTouch;
            }
		}

		private void OnTouch(object sender, TouchEventArgs touchEvent) 
		{ 
             Hide();
		}

		private void AlignAssets() 
		{ 

		}
	}

}
