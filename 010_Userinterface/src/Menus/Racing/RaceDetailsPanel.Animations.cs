/*
 * Builds the star-race start button (label, key icon and key count) and runs the panel's glow and
 * key animations. Each glow pair of handlers restarts the other through OnComplete, so once
 * started the glow alpha swings between 0 and 1 every 750 ms with no end condition here.
 * StartKeyAnim disables the start button and shrinks the key icon away; ResetKey undoes both using
 * the scale saved at creation, so it needs a button built with a non-null icon.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing;

internal partial class RaceDetailsPanel : ContainerControl, IFastAccess
{

    private FancyButton CreateStarRaceNineSliceButton(float width, float height, string bg, string text, int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.RIGHT, string icon = null, float iconMargins = 0, float textMargins = 0)
    {
        NineSliceSprite upSprite = new NineSliceSprite(bg, width, height, 0f, 26f, 0f, 26f);

        NineSliceSprite downSprite = new NineSliceSprite(bg, width, height, 0f, 26f, 0f, 26f);
        Colorize.Tint(downSprite, 0, .2f);

        // The tinted sprite serves as both the down state and the next state argument.
        FancyButton instance = new FancyButton(upSprite.Width, upSprite.Height, upSprite, downSprite, downSprite, 0, new FancyButton.TapAnimationParams());

        // Created even when text is empty so the icon branch below can still set its width.
        TextBase textBase = new TextBase();
        if (!string.IsNullOrEmpty(text))
        {
            textBase.FontName = "rajdhani_semibold";
            textBase.TextColor = textColor;
            textBase.Align = textAlign;
            textBase.Name = "Label";
            textBase.VAlign = TextFormatVAlign.CENTER;
            textBase.FontSize = fontSize;
            textBase.X = textMargins;
            // The label is inset by the margin on both sides: a 300-wide button with 20 margin
            // gives X 20 and width 260.
            textBase.Width = instance.AnchorBounds.Width - textMargins * 2;
            textBase.Height = instance.AnchorBounds.Height;
            textBase.Multiline = false;
            textBase.AntiSpillType = AntiSpillType.Squeeze;
            textBase.HtmlText = text;
            instance.additionalContent.AddChild(textBase);
        }

        if (icon != null)
        {
            _keyIconImg = new BitmapBase(icon, false, 50, 50) { NormalizedPivot = new Ixtarex.Engine.Vector2(.5f, .5f), Height = height - iconMargins * 2 };
            // Setting Height changed only ScaleY, so copying it to ScaleX keeps the icon's aspect;
            // the scale is saved for ResetKey.
            _keyIconImg.ScaleX = _keyIconImg.ScaleY;
            _keyIconImgScale = _keyIconImg.ScaleX;
            instance.additionalContent.AddChild(_keyIconImg);
            // Replaces the earlier width with the space left of the icon, and right-aligned text
            // loses another icon width.
            textBase.Width = width - textBase.X - _keyIconImg.Width;

            _keyIconImg.X = width - _keyIconImg.Width - 90;
            _keyIconImg.Y = -90;
            if (textAlign == TextFormatAlign.RIGHT)
                textBase.Width -= _keyIconImg.Width;

        }

        _keyQuantity = new TextBase() { FontName = "rajdhani_semibold", TextColor = textColor, Name = "Label", Align = TextFormatAlign.CENTER, VAlign = TextFormatVAlign.CENTER, FontSize = fontSize, Width = 100, Height = instance.AnchorBounds.Height, Multiline = false, AntiSpillType = AntiSpillType.Squeeze };
        _keyQuantity.HtmlText = "5";
        // Places the count just left of the icon, overlapping it by 65; with no icon it stays at X
        // 0.
        if (_keyIconImg != null)
        {
            _keyQuantity.X = _keyIconImg.X - _keyQuantity.Width + 65;
        }
        instance.additionalContent.AddChild(_keyQuantity);

        return instance;

    }

    private void OnFadeInComplete(object sender)
    {
        // Fades the glow out, then OnFadeOutComplete fades it back in, repeating.
        _buttonGlowAnim = Tween.To(this._buttonGlow, 750f, new TweenProperties(new
        {
            Alpha = 0f
        }, 0f, Quartic.EaseOut)
        {
            OnComplete = OnFadeOutComplete
        });
    }


    private void OnFadeOutComplete(object sender)
    {
        _buttonGlowAnim = Tween.To(this._buttonGlow, 750f, new TweenProperties(new
        {
            Alpha = 1f
        }, 0f, Quartic.EaseOut)
        {
            OnComplete = OnFadeInComplete
        });
    }

    private void OnStartFadeInComplete(object sender)
    {
        // The same looping fade as the first glow, applied to the start button's glow.
        _startButtonGlowAnim = Tween.To(this._startRaceBtnGlow, 750f, new TweenProperties(new
        {
            Alpha = 0f
        }, 0f, Quartic.EaseOut)
        {
            OnComplete = OnStartFadeOutComplete
        });
    }

    private void OnStartFadeOutComplete(object sender)
    {
        _startButtonGlowAnim = Tween.To(this._startRaceBtnGlow, 750f, new TweenProperties(new
        {
            Alpha = 1f
        }, 0f, Quartic.EaseOut)
        {
            OnComplete = OnStartFadeInComplete
        });
    }

    public void ResetKey()
    {
        _startRaceBtn.interactable = true;
        _keyIconImg.Visible = true;
        _keyIconImg.Alpha = 1;
        // Restores the creation-time scale, undoing the 0.2 scale left by StartKeyAnim.
        _keyIconImg.ScaleX = _keyIconImg.ScaleY = _keyIconImgScale;
    }

    public void StartKeyAnim()
    {
        _startRaceBtn.interactable = false;
        // Back.EaseIn pulls the icon back slightly before it shrinks to 0.2 scale and 0.2 alpha
        // over 420 ms.
        _keyIconImgAnim = Tween.To(this._keyIconImg, 420f, new TweenProperties(new
        {
            Alpha = 0.2f,
            ScaleX = .2f,
            ScaleY = .2f,
        }, 0f, Back.EaseIn)
        {
            OnComplete = onAnimComplete
        });
    }

    private void onAnimComplete(object sender)
    {
        // Hides the shrunken icon instead of leaving it faint; ResetKey shows it again.
        _keyIconImg.Visible = false;

    }
}
