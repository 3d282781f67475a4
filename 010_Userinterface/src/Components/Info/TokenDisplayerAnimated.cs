/*
 * Shows a floating token reward or cost: an icon (or a blueprint card for blueprint tokens) with a
 * signed, coloured quantity label, placed over a screen point that may come from a world position
 * through the main camera. Child sprites are built only when the instance is added to the stage,
 * so a caller adds it first, then calls a refresh method, sets the position and YOffset, and calls
 * Show. A plain display rises or sinks and fades. A deposit display first moves vertically, then
 * flies with a particle trail to a HUD or screen-corner target picked by Destination. Every path
 * ends in onAnimComplete, which removes the sprite and raises AnimationDone.
 */
using System.Runtime.CompilerServices;
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.VFX;
using Game;
using Game.Data;
using Game.Online;
using Game.Utils;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus.EventMenu;
using UserInterface.Menus.FuelDepot;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using Game.Utils.TokenTables;

namespace UserInterface.Components.Info
{
    public class TokenDisplayerAnimated: Sprite, IFastAccess
    {
        /// <summary>
        /// Raised once by onAnimComplete with the finishing instance, including when the animation
        /// is cut short through Destroy.
        /// </summary>
        public delegate void OnAnimationDone(TokenDisplayerAnimated tokenDisplayer);

        /// <summary>
        /// Read only in the deposit path. It picks the fly-to target in onAnimPart1Complete and the
        /// trail asset in AddParticleTrail. XP has no target branch of its own and uses the
        /// fallback corner.
        /// </summary>
        public enum DestinationType
        {
            StorageBar = 0,
            SoftCurrency = 1,
            HardCurrency = 2,
            Keys = 3,
            Fuel = 4,
            SpecialEvent = 5,
            Shop = 6,
            XP = 7,
        }

        /// <summary>
        /// Held in global (stage) coordinates. PlaceSelf converts it into the parent's local space.
        /// </summary>
        private Vector2 _startingPosition;
        public OnAnimationDone AnimationDone;
        private DestinationType _destination = DestinationType.StorageBar;
        float yOffset = 0;
        private Vector3 buildingPosition;
        public Vector2 StartingPosition
        {
            set { _startingPosition = value; }
        }
        public DestinationType Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        public float YOffset
        {
            get { return yOffset; }
            set
            {
                yOffset = value;
                PlaceSelf(value);
            }
        }
        /// <summary>
        /// Projects the world position to screen coordinates using the main camera and the global
        /// viewport size. If the camera is not found, the previous starting position is kept. The
        /// sprite is not moved here, so setting YOffset afterwards is what applies the new
        /// position.
        /// </summary>
        public Vector3 BuildingPosition
        {
            set
            {
                buildingPosition = value;
                Vector2 stageSize = Stage.GlobalViewportSize;
                CameraComponent cam = Stage.World.Root.FindComponent<CameraComponent>(MenuUtils.MainCameraPath);

                if (cam != null)
                {
                    _startingPosition = cam.WorldToScreen(buildingPosition, stageSize);
                }
            }
        }
        int currentIndex = 0;
        public int CurrentIndex
        {
            set
            {
                currentIndex = value;
            }
        }

        public BitmapBase img_token;
        public TextBase txt_quantity;
        private Tween anim;
        private Tween animX;

        /// <summary>
        /// Added to Y in PlaceSelf. Every refresh method sets it to -100, which lifts the display
        /// 100 units above the starting point.
        /// </summary>
        int _startingPointOffset = 0;
        /// <summary>
        /// When true, Show runs the two-phase fly-to-target animation with a trail; otherwise a
        /// single rise-and-fade.
        /// </summary>
        public bool IsDeposit = false;

        private VFX _particleTrail;

        private WorldDisplay mc_ModelsHolder;
        private MediumBlueprint _blueprintAsset;
        public Token Token;
        /// <summary>
        /// The Y value that the first tween of Show moves toward: -displacement for gains and
        /// +displacement for costs.
        /// </summary>
        public float direction;
        float displacement;
        public int TokenAmount;

        public bool ContextAllowOverflow = false;

        /// <summary>
        /// Child sprites are not created here. Init builds them once the sprite reaches the stage,
        /// and the refresh methods rely on that.
        /// </summary>
        public TokenDisplayerAnimated()
            : base()
        {
            displacement = 150;
            Name = "TokenDisplayerAnimated";
            MouseChildren = MouseEnabled = false;
            this.AddedToStage += Init;
         
        }
        /// <summary>
        /// Stops both tweens; either may be null when Show or the second phase has not run yet.
        /// </summary>
        public void KillAnimation()
        {
            anim?.Stop();
            animX?.Stop();
        }

        /// <summary>
        /// Unsubscribes itself first, so a later re-add to the stage does not build a second set of
        /// children.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;

            ElementsSetup();

            AddBaseEventListener();
            this.RemovedFromStage += UnInit;
        }

        /// <summary>
        /// Drops the load-request subscription so a removed display is no longer torn down by later
        /// loads.
        /// </summary>
        private void UnInit(object sender, EventArgs e)
        {
            this.RemovedFromStage -= UnInit;
            GameClientComponent.LoadRequested -= OnLoadRequestedEvent;
        }

        /// <summary>
        /// A load request tears down any display still in flight, which also fires AnimationDone.
        /// </summary>
        private void OnLoadRequestedEvent(object sender, GameClientComponent.LoadRequestArgs args)
        {
            Destroy();
        }
        

        ~TokenDisplayerAnimated()
        {
            MenuUtils.UnloadImages(this);
        }

        /// <summary>
        /// Stops the tweens and then runs the normal completion path with a null sender. Listeners
        /// get AnimationDone exactly as if the animation had finished.
        /// </summary>
        public void Destroy()
        {
            KillAnimation();
            onAnimComplete(null);
        }

        /// <summary>
        /// Child order sets draw order: the trail holder is at the back, then the icon, then the
        /// hidden blueprint card, with the label on top. The label sits at Y 175, below the
        /// 150-high icon, and is 150 wide so centred text lines up with it.
        /// </summary>
        private void ElementsSetup()
        {
            {
                mc_ModelsHolder = new WorldDisplay()
                {
                    Name = "mc_vfxHolder",
                    MouseChildren = false,
                    MouseEnabled = false,
                };
                this.AddChild(mc_ModelsHolder);
                {
                    img_token = new BitmapBase();
                    this.AddChild(img_token);
                    img_token.MouseEnabled = false;
                    img_token.MouseChildren = false;
                }
                {
                    _blueprintAsset = new MediumBlueprint();
                    this.AddChild(_blueprintAsset);
                    _blueprintAsset.Visible = false;
                    _blueprintAsset.MouseChildren = _blueprintAsset.MouseEnabled = false;
                }

                {
                    txt_quantity = new TextBase()
                    {
                        X = 0,
                        Y = 175,
                        FontSize = 75,
                        Width = 150,
                        Filters = new Filter[] { new DropShadowFilter(4, (float)Math.PI / 4, 1, false) },
                        Align = TextFormatAlign.Center,
                    };
                    this.AddChild(txt_quantity);
                    txt_quantity.MouseEnabled = false;
                }
            }
        }

        private void AddBaseEventListener()
        {
            GameClientComponent.LoadRequested += OnLoadRequestedEvent;
        }

        /// <summary>
        /// A gain gets a light colour, a "+" prefix and direction -150; a cost gets red, "-" and
        /// +150. For example, amount 5 as a gain shows "+5" and moves up to -150. Non-blueprint
        /// tokens use the icon, and blueprints use the card. Neither branch hides the other child.
        /// With a null token, only Token and the offset change and the label keeps its old text.
        /// </summary>
        public void refreshDataFromToken(Token token, int amount, bool isCost = false)
        {
            Token = token;
            _startingPointOffset = -100;

            if (token != null)
            {
                String color = "#eaecf6";
                direction = -displacement;
                string prefix = "+";

                if (isCost)
                {
                    _startingPointOffset = -100;
                    direction = displacement;
                    color = "#FF0000";
                    prefix = "-";
                }

                TokenAmount = amount;
                txt_quantity.Text = "<font color='" + color + "'>"+prefix+ amount.LocNumber() + "</font>";

                if (token.Type != Token.EType.Blueprint)
                {
                    img_token.Visible = true;
                    // The height is fixed at 150, and copying ScaleY into ScaleX keeps the image's
                    // aspect ratio.
                    img_token.Img = token.ProductionWheelIcon;
                    img_token.Height = 150;
                    img_token.ScaleX = img_token.ScaleY;
                }
                else
                {
                    _blueprintAsset.Visible = true;
                    _blueprintAsset.SetContent(token, false);
                    _blueprintAsset.Height = 150;
                    _blueprintAsset.ScaleX = _blueprintAsset.ScaleY;
                }
            }
        }

        /// <summary>
        /// XP uses the 00 trail and every other destination uses 01. The trail is loaded disabled,
        /// with time scale 0 and looping off, so it stays frozen until StartParticleTrail. The
        /// position 75,75 is the centre of the 150-high icon.
        /// </summary>
        private void AddParticleTrail()
        {
            if (_destination == DestinationType.XP)
            {
                _particleTrail = this.LoadVFX("3d/VFX/ui/UI_collect_trail_00.tx");
            }
            else
            {
                _particleTrail = this.LoadVFX("3d/VFX/ui/UI_collect_trail_01.tx");
            }
            if (_particleTrail != null)
            {
                _particleTrail.GameObject.Enabled = false;


                _particleTrail.X = 75;
                _particleTrail.Y = 75;
                _particleTrail.AnimatorComponent.TimeScale = 0;
                _particleTrail.AnimatorComponent.CurrentClipName = "loop";
                _particleTrail.Loop = false;
                mc_ModelsHolder.AddChild(_particleTrail);
                mc_ModelsHolder.MouseChildren = mc_ModelsHolder.MouseEnabled = false;
            }
        }
        /// <summary>
        /// Skips a trail that failed to load or whose game object was already disposed. Otherwise
        /// it enables the trail, restarts its clip from time 0 at normal speed and turns on
        /// looping.
        /// </summary>
        private void StartParticleTrail()
        {
            if ( _particleTrail != null && !_particleTrail.GameObject.IsDisposed() )
            {
                _particleTrail.GameObject.Enabled = true;

                // Presumably advances the animator once at zero delta so the first visible frame
                // is the start of the clip; the clip is not otherwise moved here.
                _particleTrail.AnimatorComponent.FakeUpdate(0);
                _particleTrail.NeedsAdvance = true;
                _particleTrail.AnimatorComponent.TimeScale = 1;
                _particleTrail.AnimatorComponent.Time = 0;
                _particleTrail.Loop = true;
            }
        }

        /// <summary>
        /// Always a cost display: red "-" label, downward direction. The amount is formatted with
        /// string.Format rather than LocNumber, unlike the other overload. The icon is always used,
        /// so blueprint tokens show no card here.
        /// </summary>
        public void refreshDataFromRecipeToken(ITokenTableEntry recipeToken)
        {
            if (recipeToken != null)
            {

                String color = "#FF0000";
                _startingPointOffset = -100;
                direction = displacement;

                TokenAmount = recipeToken.Amount;
                txt_quantity.Text = "<font color='" + color + string.Format("'>-{0}</font>", recipeToken.Amount);

                Token = recipeToken.Token;
                img_token.Img = recipeToken.Token.ProductionWheelIcon;
                img_token.Height = 150;
                img_token.ScaleX = img_token.ScaleY;
            }
        }
        /// <summary>
        /// Same as the table-entry overload, except the amount is formatted through LocNumber.
        /// </summary>
        public void refreshDataFromRecipeToken(RecipeToken recipeToken)
        {
            if (recipeToken != null)
            {

                String color = "#FF0000";
                _startingPointOffset = -100;
                direction = displacement;

                TokenAmount = recipeToken.Amount;
                txt_quantity.Text = "<font color='" + color + "'>-" + recipeToken.Amount.LocNumber() + "</font>";

                Token = recipeToken.Token;
                img_token.Img = recipeToken.Token.ProductionWheelIcon;
                img_token.Height = 150;
                img_token.ScaleX = img_token.ScaleY;
            }
        }

        /// <summary>
        /// Hidden until the tween actually starts, so it does not appear during the delay. Both
        /// modes run for 850 ms. A deposit eases in vertically and then chains into the second
        /// phase; a plain display eases out while fading to alpha 0.2 and then completes.
        /// </summary>
        public void Show(float delay = 0)
        {
            Visible = false;
            int time = 850;
            if (IsDeposit)
            {
                AddParticleTrail();
                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = direction,
                }, delay, Easing.Cubic.EaseIn)
                {
                    OnStart = onStartAnim,
                    OnComplete = onAnimPart1Complete
                });
            }
            else
            {
                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Alpha = 0.2f,
                    Y = direction,
                }, delay, Easing.Circular.EaseOut)
                {
                    OnStart = onStartAnim,
                    OnComplete = onAnimComplete
                });
            }
        }

        private void onStartAnim(object sender)
        {
            Visible = true;
        }

        /// <summary>
        /// Easing in the (time, start, change, duration) form used by Tween. It normalises t by d
        /// and evaluates a fifth-degree polynomial. At t = d the coefficients sum to 1, so it ends
        /// at b + c. At t/d = 0.1 the polynomial is about -0.26, so the value first moves away from
        /// the target.
        /// </summary>
        public double reverseBack(double t, double b, double c, double d)
        {

            double tfrac = (t /= d);
            double tsqr = tfrac * (t);
            double tcub = tsqr * (t);
            return b + c * (0.550000000000001d * tcub * tsqr + 7.0000000000000d * tsqr * tsqr + -12.4000000000000d * tcub + 9.2000000000000d * tsqr + -3.3500000000000d * t);
        }

        /// <summary>
        /// Second deposit phase. Y tweens for 420 ms with reverseBack toward the chosen target; X,
        /// alpha and size tween for 445 ms. For Scrap tokens, dest delays the X tween and the
        /// StorageBar Y tween by 750 ms, while the other Y tweens start immediately.
        /// </summary>
        private void onAnimPart1Complete(object sender)
        {
            Vector2 endGlobal = new Vector2(0, 0);
            int time = 420;
            int dest = 0;

            if (Token.Type == Token.EType.Scrap )
            {
                dest = 750;
            }

            // Called before any target lookup. A null trail from AddParticleTrail is skipped
            // there.
            StartParticleTrail();
            // The visible viewport in the parent's coordinates, used for targets given as fixed
            // offsets from screen edges.
            Rectangle rect = Parent.GlobalToLocal(Stage.GlobalViewport);
            RootAction r = Stage.GetRoot() as RootAction;
            // Keys, HardCurrency and SoftCurrency dereference this HUD, so those destinations
            // expect a HUD menu on the stack.
            HUD _hud = r.MenuStack.GetMenuByType(typeof(HUD)) as HUD;

            // Non-null only when the topmost menu is an EventMenu. The null-conditional test below
            // then falls through to the generic SpecialEvent branch.
            EventMenu evMenu = (r.MenuStack.Top as EventMenu);
            if (_destination == DestinationType.Keys)
            {
                // Targets the centre of the button: its position plus half its anchor bounds.
                endGlobal.X = _hud.KeysButton.X + _hud.KeysButton.AnchorBounds.Width * 0.5f;
                endGlobal.Y = _hud.KeysButton.Y + _hud.KeysButton.AnchorBounds.Height * 0.5f;

                // The point goes from the button's parent space to global, then into this sprite's
                // parent space.
                endGlobal = _hud.KeysButton.Parent.LocalToGlobal(endGlobal);
                endGlobal = Parent.GlobalToLocal(endGlobal);
                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }
            else if (_destination == DestinationType.Fuel)
            {
                FuelDepotMenu fdl = r.MenuStack.GetMenuByType(typeof(FuelDepotMenu)) as FuelDepotMenu;
                if (fdl == null)
                {
                    // Without an open fuel depot menu, it flies to the top-left corner, 70 by 40
                    // units in from the viewport edge.
                    endGlobal.X = rect.X + 70;
                    endGlobal.Y = rect.Y + 40;
                }
                else
                {

                    endGlobal.X = fdl.FuelDisplay.X + fdl.FuelDisplay.AnchorBounds.Width * 0.5f;
                    endGlobal.Y = fdl.FuelDisplay.Y + fdl.FuelDisplay.AnchorBounds.Height * 0.5f;

                    endGlobal = fdl.FuelDisplay.Parent.LocalToGlobal(endGlobal);
                    endGlobal = Parent.GlobalToLocal(endGlobal);
                }
                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }
            else if (_destination == DestinationType.SpecialEvent && Token == evMenu?.CurrentEvent?.ScoreToken)
            {
                // Aims 150 units below the origin of the tickets progress bar.
                endGlobal = evMenu.TicketsProgressBar.LocalToGlobal(new Vector2(0, 150));
                endGlobal = Parent.GlobalToLocal(endGlobal);
                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }
            else if (_destination == DestinationType.Shop)
            {
                // Near the bottom-left: 100 in from the left edge and 250 above the bottom.
                endGlobal.X = rect.X + 100;
                endGlobal.Y =rect.Y + rect.Height - 250;
                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }
            else if (_destination == DestinationType.HardCurrency)
            {
                endGlobal.X = _hud.GemsButton.X + _hud.GemsButton.AnchorBounds.Width * 0.5f;
                endGlobal.Y = _hud.GemsButton.Y + _hud.GemsButton.AnchorBounds.Height * 0.5f;

                endGlobal = _hud.GemsButton.Parent.LocalToGlobal(endGlobal);
                endGlobal = Parent.GlobalToLocal(endGlobal);

                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }
            else if (_destination == DestinationType.SoftCurrency)
            {
                endGlobal.X = _hud.CoinButton.X + _hud.CoinButton.AnchorBounds.Width * 0.5f;
                endGlobal.Y = _hud.CoinButton.Y + _hud.CoinButton.AnchorBounds.Height * 0.5f;

                endGlobal = _hud.CoinButton.Parent.LocalToGlobal(endGlobal);
                endGlobal = Parent.GlobalToLocal(endGlobal);

                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }
            else if (_destination == DestinationType.StorageBar)
            {
                // Near the top-right. For a 1920 by 1080 viewport at the origin, the target is X
                // 1695, Y 129.6.
                endGlobal.X = rect.X + rect.Width - 225;
                endGlobal.Y = rect.Y + rect.Height * 0.12f;

                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, dest, reverseBack));
            }
            else if (_destination == DestinationType.SpecialEvent)
            {
                // Reached by SpecialEvent displays whose token is not the current event's score
                // token, or when no event menu is on top. For a 1080-high viewport at the origin,
                // Y is 270.
                endGlobal.X = rect.X + rect.Width - 225;
                endGlobal.Y = rect.Y + rect.Height * 0.5f - 270;

                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }
            else
            {
                // Fallback, also used for XP: top-left corner, 70 by 40 units in.
                endGlobal.X = rect.X + 70;
                endGlobal.Y = rect.Y + 40;
                anim = Tween.To(this, time, new TweenProperties(new
                {
                    Y = endGlobal.Y,
                }, 0, reverseBack));
            }


            // Only this tween carries the completion callback. It is 25 ms longer than the Y
            // tween, so with equal delays the sprite lands before it is removed. The sprite fades
            // to alpha 0.2 and shrinks to a width and height of 0.2 while moving horizontally to
            // the target.
            animX = Tween.To(this, time + 25, new TweenProperties(new
            {

                Alpha = 0.2f,
                Width = 0.2f,
                Height = 0.2f,
                X = endGlobal.X,

            }, dest, Easing.Quadratic.EaseOut)
            {
                OnComplete = onAnimComplete
            });
        }

        /// <summary>
        /// Shared end of every path, and also run by Destroy with a null sender. It unloads the
        /// trail, disposes the trail holder and detaches from the parent only while on stage. Then
        /// it notifies listeners and hides the sprite.
        /// </summary>
        public void onAnimComplete(object sender)
        {
            if (_particleTrail != null)
            {
                this.UnloadVFX(ref _particleTrail);
            }
            _particleTrail = null;
            mc_ModelsHolder?.Dispose();
            if (Stage != null)
            { 
                Parent?.RemoveChild(this);
            }
            AnimationDone?.Invoke(this);
            Visible = false;
        }

        /// <summary>
        /// Converts the global starting point to parent space and adds the offsets. For example, a
        /// start of (400, 300), a parent at the origin, an offset of -100 and a yOffset of 20 give
        /// X 400 and Y 220. Off stage, nothing moves.
        /// </summary>
        private void PlaceSelf(float yOffset)
        {
            if ( Stage != null )
            {
                Vector2 transalation = Parent.GlobalToLocal(new Vector2(_startingPosition.X, _startingPosition.Y));
                X = transalation.X;
                Y = transalation.Y + _startingPointOffset + yOffset;
            }
        }
    }
}
