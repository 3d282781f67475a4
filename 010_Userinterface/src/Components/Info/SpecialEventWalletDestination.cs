/*
 * A slide-in badge: a metal disc holds one of two icons, chosen by token type. Show slides the
 * badge in from the right, Bump pulses the icon and plays a one-shot blast effect, and Hide slides
 * it back out and then hides it and frees the effect. Child controls are built when the badge is
 * added to the stage and released when it is removed, so Show, Bump and Hide need Init to have run
 * first. Both slide tweens are measured from _posX, which RegisterX records from the current X.
 * The IFastAccess members read and write the fields by integer token.
 */
using System;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using Tween = Ixtarex.Engine.UI.Animation.Tween;
using static UserInterface.Assets.shop;

namespace UserInterface.Components.Info
{
    public class SpecialEventWalletDestination : ContainerControl, IFastAccess
    {
        private BitmapBase _bgMetal;
        private BitmapBase _blueprintShopIco;
        private BitmapBase _specialEventIco;

        /// <summary>
        /// Resting scale of the visible icon; Bump enlarges the icon and then tweens it back to
        /// this value.
        /// </summary>
        private float _oScale;
        /// <summary>
        /// Resting X from RegisterX. Show tweens to it, and Hide tweens to _posX + Width + 250.
        /// </summary>
        private float _posX;

        private Tween _animBump;
        private Tween _animPosition;
        /// <summary>
        /// Guards Show and Hide so that repeated calls do not restart a slide already under way.
        /// </summary>
        private bool _isShown = false;

        private WorldDisplay mc_ModelsHolder;
        private VFX _blinkVfx;

        public SpecialEventWalletDestination()
        {
            // Children are built only once the badge is on stage. Each handler unsubscribes
            // itself, so it runs at most once.
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;

            MenuUtils.UnloadImages(this);

            // The effect may still be loaded here if Hide's completion never ran before removal.
            if (_blinkVfx != null)
            {
                this.UnloadVFX(ref _blinkVfx);
                _blinkVfx = null;
            }

            mc_ModelsHolder?.Dispose();
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;

            // Width 260, with ScaleY copied from ScaleX to keep the aspect ratio. The disc's size
            // later sets the icon centre and AnchorBounds.
            _bgMetal = new BitmapBase(notification.circle3Dshadow, false, 50, 50);
            _bgMetal.Width = 260;
            _bgMetal.ScaleY = _bgMetal.ScaleX;
            AddChild(_bgMetal);

            mc_ModelsHolder = new WorldDisplay();
            mc_ModelsHolder.Name = "mc_vfxHolder";
            mc_ModelsHolder.MouseChildren = false;
            mc_ModelsHolder.MouseEnabled = false;
            AddChild(mc_ModelsHolder);

            // Icons must be created after _bgMetal, because CreateIco centres them on its size.
            // The blueprint icon shows by default.
            _blueprintShopIco = CreateIco(shop_menu_blueprint_shop);
            _specialEventIco  = CreateIco(shop_event_calendar);
            _specialEventIco.Visible = false;

            // Taken from the blueprint icon for now. Show re-reads it from whichever icon it
            // selects.
            _oScale = _blueprintShopIco.ScaleX;

            AnchorBounds = new Rectangle(
                0,
                0,
                _bgMetal.Width,
                _bgMetal.Height);
        }

        private BitmapBase CreateIco(string path)
        {
            var ico = new BitmapBase();
            ico.Img = "";
            ico.Img = path;
            // Icons are sized to 176 wide with a matched ScaleY. They are then centred on the
            // disc: for a disc 260 wide, X = 130.
            ico.Width = 176;
            ico.ScaleY = ico.ScaleX;
            ico.Center();
            AddChild(ico);

            ico.X = _bgMetal.Width * 0.5f;
            ico.Y = _bgMetal.Height * 0.5f;

            return ico;
        }

        private BitmapBase GetVisibleIco()
        {
            // Returns the special event icon whenever the blueprint icon is hidden.
            return _blueprintShopIco.Visible ? _blueprintShopIco : _specialEventIco;
        }

        public void RegisterX()
        {
            _posX = X;
        }

        public void Bump()
        {
            var ico = GetVisibleIco();
            // Jumps to 0.2 above the resting scale, for example 0.5 to 0.7, then eases back to
            // _oScale over 375.
            ico.ScaleY = ico.ScaleX = _oScale + 0.2f;
            _animBump = Tween.To(ico, 375, new TweenProperties(new {scaleX = _oScale, scaleY = _oScale},
                0, Exponential.EaseOut));

            // vfx
            _blinkVfx = this.LoadVFX("3d/VFX/ui/UI_collect_reachblast_01.tx");
            // The effect restarts from time 0 at 1.8 scale and plays once without looping. The
            // holder is made visible so it can be seen.
            _blinkVfx.AnimatorComponent.TimeScale = 1;
            _blinkVfx.Time = 0;
            _blinkVfx.UniformScale = 1.8F;
            _blinkVfx.Loop = false;
            mc_ModelsHolder.AddChild(_blinkVfx);
            mc_ModelsHolder.Visible = true;
        }

        public void Show(Token token)
        {
            // Every token type other than special_event shows the blueprint icon.
            _blueprintShopIco.Visible = token.Type != Token.EType.special_event;
            _specialEventIco.Visible = !_blueprintShopIco.Visible;
            var ico = GetVisibleIco();
            _oScale = ico.ScaleX;

            // The effect holder sits on the icon centre, shifted 3 to the left.
            mc_ModelsHolder.X = ico.X - 3;
            mc_ModelsHolder.Y = ico.Y;

            // The icon choice and holder position update even when the badge is already shown.
            // Only the slide-in is skipped.
            if (_isShown)
                return;

            _isShown = true;
            // The badge jumps Width + 250 to the right of where it is now, then tweens back to
            // _posX. Stopping the old tween first keeps Hide's tween from fighting this one.
            X += Width + 250;
            Visible = true;
            _animPosition?.Stop();
            _animPosition = Tween.To(this, 475, new TweenProperties(new {x = _posX},
                0, Quartic.EaseOut));
        }

        public void Hide()
        {
            if (!_isShown)
                return;

            _isShown = false;
            _animPosition?.Stop();
            // The target is the same off-screen offset from _posX that Show slides in from.
            _animPosition = Tween.To(this, 475, new TweenProperties(new {x = _posX + Width + 250},
                425, Quartic.EaseOut)
            {
                OnComplete = OnAnimComplete
            });
        }

        private void OnAnimComplete(object sender)
        {
            // Runs when the slide-out finishes. It hides the control and releases the effect, so
            // the next Bump loads it again.
            Visible = false;
            if (_blinkVfx != null)
            {
                this.UnloadVFX(ref _blinkVfx);
                _blinkVfx = null;
            }
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Tokens 1 to 10 map to the fields in declaration order. Any other token is passed to
            // the base class with level lowered by one, and throws once level reaches 0.
            switch (token)
            {
            case 1:
                _bgMetal = (global::UserInterface.Controls.BitmapBase)value; break;
            case 2:
                _blueprintShopIco = (global::UserInterface.Controls.BitmapBase)value; break;
            case 3:
                _specialEventIco = (global::UserInterface.Controls.BitmapBase)value; break;
            case 4:
                _oScale = (global::System.Single)value; break;
            case 5:
                _posX = (global::System.Single)value; break;
            case 6:
                _animBump = (global::Ixtarex.Engine.UI.Animation.Tween)value; break;
            case 7:
                _animPosition = (global::Ixtarex.Engine.UI.Animation.Tween)value; break;
            case 8:
                _isShown = (global::System.Boolean)value; break;
            case 9:
                mc_ModelsHolder = (global::Ixtarex.Engine.UI.Flash.Media.WorldDisplay)value; break;
            case 10:
                _blinkVfx = (global::Ixtarex.Engine.UI.VFX.VFX)value; break;
            default:
                if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
                else throw new FastAccessException(token);
                break;
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            // Uses the same token numbering as SetFastValue.
            switch (token)
            {
            case 1:
                return _bgMetal;
            case 2:
                return _blueprintShopIco;
            case 3:
                return _specialEventIco;
            case 4:
                return _oScale;
            case 5:
                return _posX;
            case 6:
                return _animBump;
            case 7:
                return _animPosition;
            case 8:
                return _isShown;
            case 9:
                return mc_ModelsHolder;
            case 10:
                return _blinkVfx;
            default:
                if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
                else throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Map from type and field name to token, built on first use.
        /// </summary>
        static global::System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized on a static method locks on the type, so only one thread can build or read
        /// the map at a time.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            var map = __FastAccessMap;
            if (map == null)
                __FastAccessMap = map = new global::System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>(10)
                {
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_bgMetal"), 1 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_blueprintShopIco"), 2 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_specialEventIco"), 3 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_oScale"), 4 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_posX"), 5 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_animBump"), 6 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_animPosition"), 7 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_isShown"), 8 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"mc_ModelsHolder"), 9 },
                    { new FastTokenKey(@"[UserInterface.dll]UserInterface.Components.Info.SpecialEventWalletDestination", @"_blinkVfx"), 10 },
                };
            int token;
            // A found token gets the level packed into bit 24 and above: token 3 at level 1 gives
            // 3 | 1 << 24 = 16777219. A key not found here is looked up in ContainerControl at
            // level + 1.
            if (!map.TryGetValue(fastTokenKey, out token))
                token = global::Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }
    }
}
