/*
 * Shows a car blueprint token reward as the car's localized short name, its preview image and a
 * quantity label.
 */
using Game.Data.Extensions;
using Game.Utils;

using UserInterface.Controls;

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Store.PremiumPass
{
    [UIAsset("Menus/UITemplates/iap/premium_pass_bundles/components/TokenCarHintView.ui")]
    class TokenCarHintView : ContainerControl
    {
        // Properties.
        TextBase _carNameLabel =>
            GetChildByName("HintLabel") as TextBase;
        BitmapBase _carBitmap =>
            GetChildByName("CarBitmap") as BitmapBase;
        TextBase _uptoLabel =>
            GetChildByName("UptoLabel") as TextBase;
        TextBase _quantityLabel =>
            GetChildByName("QuantityLabel") as TextBase;
        // Methods.
        /// <summary>
        /// Sets the content.
        /// </summary>
        public void SetContent(string bpTokenID, int value)
        {
            // Unlike TokenBpHintView, this method has no null check, so bpTokenID is expected to
            // resolve to a token with a car blueprint; the same lookup runs again for the image.
            _carNameLabel.Text = bpTokenID.ToToken().ToCarBP().ShortName.LocString(false);
            _carBitmap.Img = bpTokenID.ToToken().ToCarBP().ImagePreviewPath;
            _quantityLabel.Text = $"x{value}";
        }
    }
}
