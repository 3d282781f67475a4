/*
 * Draws one resource cost of a production recipe as a round token: the resource icon, an
 * "owned/required" count and a tooltip hit zone, with a green or red background for sufficient or
 * insufficient stock. The sized constructor builds all children itself. SetContent and
 * SetContentEmpty instead work on AmountText and StatesContainer, which that constructor never
 * assigns, so they need an instance whose sprites come from elsewhere. When stock is short, a
 * delayed call starts a loop: KeepGettingJiggy, then KeepGettingJiggyPart2, which schedules
 * KeepGettingJiggy again. Meanwhile a red copy of the icon flashes in and fades out.
 */
using System.ComponentModel;
using UserInterface;
using UserInterface.Components;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Menus.Buildings
{
    [UIAsset("Menus/UITemplates/production/recipe.ui")]
    internal class RecipeCostToken : FancyButtonAnimated
    {
        /// <summary>
        /// Subtracted on each side of the icon, so a 150 token gets a 90 wide icon.
        /// </summary>
        private const float _iconMargins = 30.0f;

        [Category("Sprites")]
        public BitmapBase _icoToken { get; set; }

        [Category("Sprites")]
        public TextBase AmountText { get; set; }

        private ToolTipHitZone _toolTipHitZone;
        private bool _hasEnough;

        private Tween _getJiggy;
        private Tween _bgFade;
        private Tween _getFadin;
        private Tween _icoFindBump;
        private Tween _delay;

        private ContainerControl _icoContainer;
        private BitmapBase _icoTokenRed;
        private BitmapBase _icoFind;
        private BitmapBase _bg;
        private float _icoFindScale;
        private float _icoContainerScale;

        private Token _token;
        private Stage storedStage;

        public RecipeCostToken()
        {

        }

        public RecipeCostToken(float size, Token token, int requiredAmount, int ownedAmount, float angle)
        {
            Name = "EnoughRecipeCost";
            AnchorBounds = new Rectangle(0.0f, 0.0f, size, size);

            // Equal amounts count as enough.
            _hasEnough = ownedAmount >= requiredAmount;

            _bg = new BitmapBase(_hasEnough ? Assets.wheelmenu.img_wheel_resource_sufficient : Assets.wheelmenu.img_wheel_resource_insufficient);
            _bg.Width = size;
            // Width was set directly, so copying ScaleX into ScaleY keeps the image's aspect
            // ratio.
            _bg.ScaleY = _bg.ScaleX;
            _bg.NormalizedPivot = new Vector2(0.5f, 0.5f);
            _bg.RotationZ = angle;
            AddChild(_bg);


            // Both icon copies sit in this container, so the wiggle rotation turns them together
            // around its centre.
            _icoContainer = new ContainerControl();
            _icoContainer.NormalizedPivot = new Vector2(0.5f, 0.5f);
            AddChild(_icoContainer);

            _icoToken = new BitmapBase(token.ProductionWheelIcon);
            _icoToken.Width = size - _iconMargins*2;
            _icoToken.ScaleY = _icoToken.ScaleX;
            _icoToken.NormalizedPivot = new Vector2(0.5f, 0.5f);
            _icoContainer.AnchorBounds = new Rectangle(0.0f,0.0f,_icoToken.Width, _icoToken.Height);
            _icoContainer.AddChild(_icoToken);

            // A second copy of the icon, tinted red and kept invisible. Only the shortage branch
            // shows it, and the animation then fades its alpha in and out over the normal icon.
            _icoTokenRed = new BitmapBase(token.ProductionWheelIcon);
            _icoTokenRed.Width = size - _iconMargins*2;
            _icoTokenRed.ScaleY = _icoTokenRed.ScaleX;
            _icoTokenRed.NormalizedPivot = new Vector2(0.5f, 0.5f);
            _icoContainer.AddChild(_icoTokenRed);
            _icoTokenRed.Alpha = 0;
            _icoTokenRed.Visible = false;
            Colorize.Tint(_icoTokenRed, 0xCC0000, 0.75f);
            
            // The 35 offset matches the text's X of -35, so icon and count shift left together.
            _icoContainer.X = size*0.5f - _icoContainer.Width- 35.0f;
            _icoContainer.Y = size*0.5f - _icoContainer.Height;

            TextASlashB text = new TextASlashB(size, size, 20, "rajdhani_semibold", 35, TextFormatAlign.Center, TextFormatVAlign.Center);
            text.X = -35.0f;
            AddChild(text);
            text.SetValues(ownedAmount.ToString(), requiredAmount.ToString());

            TokenToolTipData tooltipData = new TokenToolTipData(token);
            if (!_hasEnough)
            {
                Name = "NotEnoughRecipeCost";
                _icoFind = new BitmapBase("Menus/assets/png/" + Assets.common.icon_find_small);
                _icoFind.Height = 45.0f;
                // The chain stores the scale produced by setting Height, copies it to ScaleX and
                // keeps it as the resting scale that the bump tween returns to.
                _icoFindScale = _icoFind.ScaleX = _icoFind.ScaleY;
                AddChild(_icoFind);
                _icoFind.NormalizedPivot = new Vector2(0.5f, 0.5f);
                _icoFind.X = -_icoFind.Width * 0.5f - 5.0f;
                _icoFind.Y = AnchorBounds.Height - _icoFind.Height;

                // The first wiggle comes 1.5 s after construction, and the loop continues from
                // there.
                _delay = Tween.DelayedCall(1500.0f, KeepGettingJiggy);
                _icoTokenRed.Visible = true;
                // Starts the background transparent so it fades in over 600 ms.
                _bg.Alpha = 0.0f;
                _bgFade = Tween.To(_bg, 600.0f, new TweenProperties(new { Alpha = 1.0f }, 0.0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
			}

            // The same test as _hasEnough; only the colour of the owned value changes.
            if (requiredAmount <= ownedAmount)
                text.SetColors(0x43D4EA, 0xEAECF6, 0xEAECF6);
            else
                text.SetColors(0xff0000, 0xEAECF6, 0xEAECF6);

            // The three currency IDs hide the find and duration parts of the tooltip; every other
            // token shows them.
            if (tooltipData.Data.ID == Constants.CURRENCYID_SOFT ||
                tooltipData.Data.ID == Constants.CURRENCYID_KEYS ||
                tooltipData.Data.ID == Constants.CURRENCYID_HARD)
            {
                tooltipData.ShowFind = false;
                tooltipData.ShowDuration = false;
            }
            else
            {
                tooltipData.ShowFind = true;
                tooltipData.ShowDuration = true;
            }

            tooltipData.ShowDesc = true;

            // The hit zone is 20% taller than the icon. It copies Name, so it carries the enough
            // or not-enough label chosen above.
            _toolTipHitZone = new ToolTipHitZone(_icoToken.Width, _icoToken.Height * 1.2f, tooltipData);
            _toolTipHitZone.X = _icoToken.X;
            _toolTipHitZone.Y = _icoToken.Y;
            _toolTipHitZone.Name = Name;

            AddChild(_toolTipHitZone);
        }

        /// <summary>
        /// Each call adds Redirect to onClick again, and SetContentEmpty removes it once.
        /// </summary>
        public void SetContent(Token token, int requiredAmount, int ownedAmount, Stage stage)
        {
            StatesContainer.Visible = true;
            _icoToken.Img = token.ProductionWheelIcon;

            string color = ownedAmount >= requiredAmount ? "#63ff58" : "#ae5151";
            AmountText.HtmlText = "<font Color='" + color + "'>" + ownedAmount.ToString() + "</font>/" + requiredAmount.ToString();

            // Clicking is enabled only when the player is short, and that click leads through
            // Redirect.
            interactable = ownedAmount < requiredAmount;
            AmountText.Visible = true;
            _icoToken.Visible = true;

            _token = token;
            storedStage = stage;
            onClick += Redirect;
        }

        /// <summary>
        /// Uses the token and stage stored by SetContent.
        /// </summary>
        private void Redirect()
        {
            MenuUtils.RedirectFromToken(_token, storedStage);
        }

        /// <summary>
        /// Hides the whole visual state and turns clicking off, leaving an empty slot.
        /// </summary>
        public void SetContentEmpty()
        {
            onClick -= Redirect;

            interactable = false;
            Released.Visible = false;

            AmountText.Visible = false;
            _icoToken.Visible = false;

            StatesContainer.Visible = false;
        }

        /// <summary>
        /// Relies on _icoFind, which exists only when the shortage branch created it; only that
        /// branch schedules this call. With a resting scale of 0.5, the find icon jumps to 1.25 and
        /// eases back over 500 ms.
        /// </summary>
        private void KeepGettingJiggy(object sender)
        {
            _icoContainer.RotationZ = -20.0f;
            _icoFind.ScaleX = _icoFind.ScaleY = _icoFindScale + 0.75f;
            _icoFindBump = Tween.To(_icoFind, 500.0f, new TweenProperties(new { ScaleX = _icoFindScale, ScaleY = _icoFindScale }, 0.0f, Ixtarex.Engine.UI.Animation.Easing.Back.EaseOut));

            // Swings from -20 back to 0 along Elastok's overshooting curve, then continues in
            // KeepGettingJiggyPart2.
            _getJiggy = Tween.To(_icoContainer, 500.0f, new TweenProperties(new { RotationZ = 0 }, 0.0f, Elastok)
			{
				OnComplete = KeepGettingJiggyPart2
			});
            // After a 120 ms delay the red copy fades in over 200 ms, and FadeRed then fades it
            // out over 800 ms.
            _getFadin = Tween.To(_icoTokenRed, 200.0f, new TweenProperties(new { Alpha = 1.0f }, 120.0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
			{
				OnComplete = FadeRed
			});
        }

        private void FadeRed(object sender)
        {
            _getFadin = Tween.To(_icoTokenRed, 800.0f, new TweenProperties(new { Alpha = 0.0f }, 0.0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
        }

        private void KeepGettingJiggyPart2(object sender)
        {
            // Tweens the rotation to 0 once more over 300 ms, then schedules the next cycle 1.5 s
            // later.
            _getJiggy = Tween.To(_icoContainer, 300.0f, new TweenProperties(new { RotationZ = 0 }, 0.0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
            _delay = Tween.DelayedCall(1500.0f, KeepGettingJiggy);
        }


        /// <summary>
        /// Easing with the usual signature: elapsed t, start b, change c, duration d. For p = t/d
        /// it returns b plus c times the polynomial 59.845p^5 - 179.7825p^4 + 196.38p^3 - 93.49p^2
        /// + 18.0475p, which is 0 at p = 0 and 1 at p = 1. At p = 0.2 it gives about 1.17, so the
        /// rotation passes its target before settling.
        /// </summary>
        private double Elastok(double t, double b, double c, double d)
        {
            double normalized = t / d;
            t = normalized;
            // Since t now holds p, squared is p^2 and cubed is p^3, so cubed*squared and
            // squared*squared give p^5 and p^4.
            double squared = normalized * t;
            double cubed = squared * t;

            return b + c * (59.845 * cubed * squared + -179.7825 * squared * squared + 196.38 * cubed + -93.49 * squared + 18.0475 * t);
        }

        /// <summary>
        /// The border is shown only while interactable and is tinted red when it turns on.
        /// </summary>
        protected override void SetInteractability(bool value)
        {
            base.SetInteractability(value);

            if (value)
            {
                Colorize.Tint(Border, 0xEA5151, 100.0f);
            }

            Border.Visible = value;
        }
    }
}
