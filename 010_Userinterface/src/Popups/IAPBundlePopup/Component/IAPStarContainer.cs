/*
 * Draws a row of star icons, one per child display object, sized to the container height and shown
 * lit, dimmed or hidden to reflect a car's rank. On first addition to the stage, and whenever the
 * margin changes, Resize scales every star. The image and alpha properties push their values into
 * each star's "starOn" and "starOff" bitmaps through RefreshStars. SetContent then decides, per
 * star, its visibility, alpha and which of the two bitmaps shows, and re-lays out the row.
 */
using System;
using System.Linq;
using Engine = Ixtarex.Engine;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    [Ixtarex.Engine.UI.Flash.Display.UIAsset("Menus/UITemplates/iap/component/iap_star_container.ui")]
    public class IAPStarContainer : IAPResizableContainer, IRelevant
    {
        [System.ComponentModel.Category("Properties")]
        [Ixtarex.Util.FileName("ButtonBg", "*.png;*.tga")]
        public string StarOnImage 
        {
            get { return _starOnImage; } 
            set 
            { 
                _starOnImage = value;
                RefreshStars();
            } 
        }

        [System.ComponentModel.Category("Properties")]
        [Ixtarex.Util.FileName("ButtonBg", "*.png;*.tga")]
        public string StarOffImage 
        {
            get { return _starOffImage; } 
            set 
            { 
                _starOffImage = value;
                RefreshStars();
            } 
        }

        [System.ComponentModel.Category("Properties")]
        public float StarOnAlpha 
        {
            get { return _starOnAlpha; } 
            set 
            { 
                _starOnAlpha = value;
                RefreshStars();
            } 
        }

        [System.ComponentModel.Category("Properties")]
        public float StarOffAlpha 
        {
            get { return _starOffAlpha; } 
            set 
            { 
                _starOffAlpha = value;
                RefreshStars();
            } 
        }

        public float StarMargin
        {
            get { return _starMargin; }
            set 
            {
                _starMargin = value;
                Resize(_width, _height);
            }
        }

        public RelevantTextField.EDataSource DataSource { get; set; } = RelevantTextField.EDataSource.None;
        public RelevantTextField.EDataProperty DataProperty { get; set; } = RelevantTextField.EDataProperty.None;

        /// <summary>
        /// Writing these underscore fields directly skips RefreshStars, so existing stars keep
        /// their old image or alpha until RefreshStars is called or a property setter runs.
        /// </summary>
        public string _starOnImage = $"Menus/assets/png/{Assets.amp.star_green}";
        public string _starOffImage = $"Menus/assets/png/{Assets.common.icon_star_white_big}";

        public float _starOnAlpha = 1f;
        public float _starOffAlpha = 1f;

        private float _starMargin = 10f;

        public IAPStarContainer()
        {
            AddedToStage += Refresh;
        }

        private void Refresh(object sender, System.EventArgs e)
        {
            // Unsubscribes at once so this sizing runs only on the first AddedToStage, not on
            // later re-additions.
            AddedToStage -= Refresh;
            Resize(_width, _height);
        }

        protected override void Resize(float width, float height)
        {
            base.Resize(width, height);

            var starCount = Children.Count();
            for(var i = 0; i < starCount; ++i)
            {
                // Each star is as tall as the anchor height minus the margin at top and bottom,
                // e.g. height 60 with margin 10 gives 40; copying ScaleY into ScaleX keeps its
                // aspect ratio.
                Children[i].Height = AnchorBounds.Height - _starMargin * 2f;
                Children[i].ScaleX = Children[i].ScaleY;
            }

            UpdateLayout();
        }

        public void RefreshStars()
        {
            var count = (int)Children.Count();
            for(var i = 0; i < count; ++i)
            {
                // Each child is read as a container holding bitmaps named starOn and starOff; a
                // missing or non-bitmap one is skipped.
                var starOn = (Children[i] as Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("starOn") as Controls.BitmapBase;
                if(starOn != null)
                {
                    starOn.Img = _starOnImage;
                    starOn.Alpha = _starOnAlpha;
                }

                var starOff = (Children[i] as Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("starOff") as Controls.BitmapBase;
                if(starOff != null)
                {
                    starOff.Img = StarOffImage;
                    starOff.Alpha = _starOffAlpha;
                }
            }
        }

        public void SetContent(Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo carInfo, bool isUnlock)
        {
            var starCount = (int)Children.Count();
            int rackUpRank = -1;
            for(var i = 0; i < starCount; ++i)
            {
                // Indices below the car's MaxRank are real stars and start with the off bitmap
                // showing; any star at or past MaxRank is hidden.
                if(i < carInfo.Data.MaxRank) // Real star
                {
                    Children[i].Visible = true;
                    (Children[i] as Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("starOn").Visible = false;
                    (Children[i] as Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("starOff").Visible = true;

                    // Stars below the greater of the current rank and MinRank count as earned and
                    // are drawn at full alpha, e.g. Rank 1 and MinRank 3 fill indices 0 to 2.
                    if(i < Math.Max(carInfo.Rank, carInfo.Data.MinRank))
                    {
                        Children[i].Alpha = 1f;
                    }
                    else if(isUnlock == false && (carInfo.Rank == 0 && i == 0 || (carInfo.Data.MinRank != 0 && i == carInfo.Data.MinRank)))
                    {
                        // Reached only when not unlocking and this is the first star past the
                        // earned ones: index 0 for a rank-0 car, or index MinRank when MinRank is
                        // nonzero; that one star shows its on bitmap at full alpha, e.g. Rank 1
                        // and MinRank 3 light index 3.
                        rackUpRank = i;

                        Children[i].Alpha = 1f;
                        (Children[i] as Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("starOn").Visible = true;
                        (Children[i] as Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("starOff").Visible = false;
                    }
                    else
                    {
                        // Every other unearned star stays at 0.4 alpha with the off bitmap, e.g.
                        // Rank 2 and MinRank 0 dim indices 2 up to MaxRank minus one.
                        Children[i].Alpha = 0.4f;
                    }
                }
                else
                {
                    Children[i].Visible = false;
                }
            }
            UpdateLayout();
        }
    }
}
