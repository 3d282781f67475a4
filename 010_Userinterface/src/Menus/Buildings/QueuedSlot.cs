/*
 * Drives one slot of a production queue as a button that can show an open numbered slot, a queued
 * token's icon, a locked slot, or a purchasable unlock with its cost. The sized constructor builds
 * the background, empty-slot icon, glow and masked icon layers in code, while the parameterless
 * one only defers border setup to Init once the slot reaches the stage. SetContent works out which
 * of these sprites and containers are visible from the token, lock flag and unlock cost, records
 * the visible state child and wires the click handler; ResetContent returns the slot to its open
 * numbered state. Hover methods tint and tween the border, and the IFastAccess members read and
 * write fields by integer token, resolved by a lazily built name map that falls back to the base
 * class.
 */
using System;
using System.ComponentModel;
using Game;
using Game.Data;
using Game.Engine;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Buildings
{
    /// <summary>
    /// An individual slot in the QueueContainer (where models are visible)
    /// </summary>
    [UIAsset("Menus/UITemplates/production/queued_slot.ui")]
    internal class QueuedSlot : FancyButtonAnimated, IToolTippable, IFastAccess
    {
        #region Constants

        private const float _iconMargins = 15f;

        #endregion

        #region PUBLIC Fields

        /// <summary>
        /// Index of the slot in the QueueContainer
        /// </summary>
        private int index;

        #endregion

        #region Variables

        private BitmapBase _empty;
        private BitmapBase _icon;
        private BitmapBase _icoGlow;
        private SkewedMask _icoMask;
        private VFX _particleTrail;

        private WorldDisplay mc_ModelsHolder;

        /// <summary>
        /// Last visible child of StatesContainer found by SetContent; kept unchanged when none is
        /// visible.
        /// </summary>
        private DisplayObject currentState;

        /// <summary>
        /// Name-to-token map shared by every instance, built on the first GetQueuedSlotFastToken
        /// call.
        /// </summary>
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        #endregion

        #region PUBLIC Properties

        [Category("Sprites")]
        public BitmapBase TokenSprite { get; set; }
        [Category("Sprites")]
        public BitmapBase EmptySprite { get; set; }
        [Category("Sprites")]
        public ContainerControl BuyContent { get; set; }

        [Category("Sprites")]
        public ContainerControl NumberContainer { get; set; }
        [Category("Sprites")]
        public TextBase CurrencyText { get; set; }

        public int Index
        {
            get => index;
            // The label shows a one-based number, so index 0 displays "1" and index 4 displays
            // "5".
            set
            {
                index = value;
                Label.Text = (index + 1).ToString();
            }
        }

        public Token data { get; private set; }
        private bool _isEmpty = true;

        public IToolTipData TooltipData { get; private set; }

        public bool IsEmpty => _isEmpty;

        #endregion

        #region Initialization

        /// <summary>
        /// Only subscribes Init; this path neither builds the code-made layers nor subscribes
        /// OnRemoved, so those children and that cleanup exist only for the sized constructor.
        /// </summary>
        public QueuedSlot()
        {
            AddedToStage += Init;
        }

        public QueuedSlot(float width, float height)
        {
            Name = "QueuedSlot";
            // Cleanup of the particle trail and model holder hangs on this handler.
            RemovedFromStage += OnRemoved;

            AnchorBounds = new Rectangle(0, 0, width, height);
            MouseChildren = false;

            #region Background

            BitmapBase selection_bg = new BitmapBase(Assets.wheelmenu.img_bottom_slot_highlight)
            {
                X = -6,
                Y = -12
            };
            AddChild(selection_bg);

            #endregion

            #region Empty

            _empty = new BitmapBase(Assets.wheelmenu.icon_available);
            // Centred horizontally, then pushed 22 units right; with width 150 and a 40-wide
            // image, X = (150 - 40) / 2 + 22 = 77.
            _empty.X = (width - _empty.Width) / 2 + 22;
            _empty.Y = (height - _empty.Height) / 2;
            _empty.MouseEnabled = false;
            AddChild(_empty);

            #endregion

            #region Glow Bitmap

            _icoGlow = new BitmapBase
            {
                Img = Assets.common.radial_gradient
            };
            _icoGlow.Tint(0x0989E0u, 1f);
            _icoGlow.BlendMode = BlendMode.Add;
            _icoGlow.MouseEnabled = false;
            _icoGlow.Visible = false;
            AddChild(_icoGlow);

            #endregion

            #region Icon Bitmap

            // Offset from the gap between height and width; width 150 and height 160 give Y = (160
            // - 150 + 30) / 2 = 20.
            _icon = new BitmapBase { Y = (height - width + 30) / 2 };
            AddChild(_icon);

            #endregion

            #region Mask for particle preloading

            _icoMask = new SkewedMask(144f, 155f, -36, false, 0xffffff)
            {
                X = 38,
                Y = -5
            };
            // The skewed mask clips the icon, so the icon only shows inside its area and the mask
            // must stay a child of the slot too.
            _icon.Mask = _icoMask;
            AddChild(_icoMask);

            #endregion
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            // UnloadVFX takes the field by ref; the field is cleared afterwards in either case so
            // a later removal does not unload it again.
            if (_particleTrail != null)
                this.UnloadVFX(ref _particleTrail);
            _particleTrail = null;

            mc_ModelsHolder?.Dispose();
        }

        #endregion

        #region Public

        /// <summary>
        /// Visibility rules, traced: a non-null cost shows BuyContent with the amount and makes the
        /// slot clickable; a null cost with locked shows EmptySprite and hides StatesContainer; a
        /// null cost, unlocked and null token leaves the slot empty with its number shown;
        /// otherwise the token icon is shown. The cost case wins over the token branch, so its icon
        /// is not updated there.
        /// </summary>
        public void SetContent(Token token, bool init, OnClick onUnlock,
            bool locked = false, ITokenTableEntry costToUnlock = null)
        {
            // Checked before _isEmpty is overwritten below, so it fires only when a slot that was
            // empty gets a later, non-initial update that stays unlocked and free of cost.
            if (!init && _isEmpty && costToUnlock == null && !locked)
            {
                PlayVfx();
            }

            // Chained assignment: the number is shown exactly when the slot counts as empty.
            NumberContainer.Visible = _isEmpty = costToUnlock == null && !locked && token == null;
            TokenSprite.Visible = token != null;
            EmptySprite.Visible = locked && costToUnlock == null;
            StatesContainer.Visible = !EmptySprite.Visible;

            // Clickability follows the unlock cost alone; a slot holding a token with no cost is
            // not interactable.
            BuyContent.Visible = interactable = !(costToUnlock == null); // interactable only if costToPay not null

            if (costToUnlock != null)
            {
                CurrencyText.Text = costToUnlock.Amount.ToString();
            }
            else if (token != null)
            {
                TokenSprite.Img = token.ProductionWheelIcon;
                data = token;

                NumberContainer.Visible = false;

                // Repair consumables get a fixed 140 by 70 icon, a 2:1 shape, instead of the
                // image's own size.
                if (token.Type == Token.EType.Consumable_BuildingUpgradeRepair)
                {
                    TokenSprite.Width = 140f;
                    TokenSprite.Height = TokenSprite.Width / 2f;
                }


                // Placed after the resize so the centre uses the final size; X = sprite X + half
                // its width, so a 140-wide sprite at X 10 centres at 80.
                if (mc_ModelsHolder != null)
                {
                    //Center the models
                    mc_ModelsHolder.X =
                        TokenSprite.X + TokenSprite.Width * 0.5f;
                    mc_ModelsHolder.Y =
                        TokenSprite.Y + TokenSprite.Height * 0.5f;
                }
            }

            // Each visible child overwrites the previous pick, so when several are visible the
            // last one in child order wins.
            foreach (DisplayObject child in StatesContainer.Children)
            {
                currentState = child.Visible ? child : currentState;
            }

            // Removing before adding keeps repeated calls with the same delegate from stacking it;
            // a different handler from an earlier call stays subscribed.
            onClick -= onUnlock;
            onClick += onUnlock;

            UpdateLayout();
        }

        /// <summary>
        /// Clears the token and tooltip and restores the open numbered look without touching
        /// currentState or the click handler.
        /// </summary>
        public void ResetContent()
        {
            data = null;
            _isEmpty = true;

            TooltipData = null;

            NumberContainer.Visible = true;
            BuyContent.Visible = false;
            TokenSprite.Visible = false;
            EmptySprite.Visible = false;
            StateContainer.Visible = true;

            interactable = false;
        }

        private void PlayVfx()
        {
        }

        #endregion

        #region Hover and Press behavior

        /// <summary>
        /// Caches the border's size only when a Border exists at the time the slot is added to the
        /// stage.
        /// </summary>
        protected override void Init(object sender, EventArgs e)
        {
            if (Border != null)
            {
                _borderRealWidth = Border.Width;
                _borderRealHeight = Border.Height;
            }
        }

        protected override void SetInteractability(bool value)
        {
            base.SetInteractability(value);

            // A hidden border (alpha 0) marks a non-interactable slot; HoverStart relies on that
            // alpha.
            if (!value)
                Border.Alpha = 0f;
            else
                Border.Tint(0x58BF5Eu, 100);
        }

        public void HoverStart()
        {
            // Only a border at alpha 0 is tinted and animated, so a slot whose border is already
            // showing keeps its look while hovered.
            if (Border.Alpha == 0f)
            {
                Border.Tint(0x19F2FFu, 100);
                PlayIdleAnim();
            }
        }

        public void HoverEnd()
        {
            // Stops running animations first so the fade-out tween is not fought by the idle
            // animation.
            KillAllAnim();
            _borderAnim = Tween.To(Border, 200f, new TweenProperties(new { Alpha = 0f }));
        }

        #endregion

        #region IFastAccess implementation

        /// <summary>
        /// A non-zero level means the token belongs to an ancestor, so the call is passed to the
        /// base with one level removed; level 0 is handled here.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    // 0x0012 is the read-only IsEmpty, so a write with this token is accepted and
                    // changes nothing.
                    case 0x0012:
                        break;
                    case 0x0001:
                        // Writes the raw field without updating the label, unlike 0x000F, which
                        // goes through the Index setter.
                        this.index = (int) value;
                        break;
                    case 0x0002:
                        this._empty = (BitmapBase) value;
                        break;
                    case 0x0003:
                        this._icon = (BitmapBase) value;
                        break;
                    case 0x0004:
                        this._icoGlow = (BitmapBase) value;
                        break;
                    case 0x0005:
                        this._icoMask = (SkewedMask) value;
                        break;
                    case 0x0006:
                        this._particleTrail = (VFX) value;
                        break;
                    case 0x0007:
                        this.mc_ModelsHolder = (WorldDisplay) value;
                        break;
                    case 0x0008:
                        this.currentState = (DisplayObject) value;
                        break;
                    case 0x0009:
                        this._isEmpty = (bool) value;
                        break;
                    case 0x000A:
                        this.TokenSprite = (BitmapBase) value;
                        break;
                    case 0x000B:
                        this.EmptySprite = (BitmapBase) value;
                        break;
                    case 0x000C:
                        this.BuyContent = (ContainerControl) value;
                        break;
                    case 0x000D:
                        this.NumberContainer = (ContainerControl) value;
                        break;
                    case 0x000E:
                        this.CurrencyText = (TextBase) value;
                        break;
                    case 0x000F:
                        this.Index = (int) value;
                        break;
                    case 0x0010:
                        this.data = (Token) value;
                        break;
                    case 0x0011:
                        this.TooltipData = (IToolTipData) value;
                        break;
                    default:
                        // Any token outside 0x0001 to 0x0012 at this level throws.
                        throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Mirrors SetFastValue: non-zero levels go to the base with one level removed, and 0x0012
        /// returns IsEmpty, which reflects the same state as 0x0009.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 0x0001:
                        return this.index;
                    case 0x0002:
                        return this._empty;
                    case 0x0003:
                        return this._icon;
                    case 0x0004:
                        return this._icoGlow;
                    case 0x0005:
                        return this._icoMask;
                    case 0x0006:
                        return this._particleTrail;
                    case 0x0007:
                        return this.mc_ModelsHolder;
                    case 0x0008:
                        return this.currentState;
                    case 0x0009:
                        return this._isEmpty;
                    case 0x000A:
                        return this.TokenSprite;
                    case 0x000B:
                        return this.EmptySprite;
                    case 0x000C:
                        return this.BuyContent;
                    case 0x000D:
                        return this.NumberContainer;
                    case 0x000E:
                        return this.CurrencyText;
                    case 0x000F:
                        return this.Index;
                    case 0x0010:
                        return this.data;
                    case 0x0011:
                        return this.TooltipData;
                    case 0x0012:
                        return this.IsEmpty;
                    default:
                        throw new FastAccessException(token);
                }
            }
        }

        #endregion

        /// <summary>
        /// Synchronized so concurrent first calls cannot build the static map twice or read it half
        /// built.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int GetQueuedSlotFastToken(FastTokenKey fastTokenKey, int level)
        {
            // The map is built once with its 18 entries and reused for every later lookup.
            if (QueuedSlot.__FastAccessMap == null)
            {
                QueuedSlot.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(18)
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "index")] = 0x0001,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "_empty")] = 0x0002,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "_icon")] = 0x0003,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "_icoGlow")] = 0x0004,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "_icoMask")] = 0x0005,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "_particleTrail")] = 0x0006,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "mc_ModelsHolder")] = 0x0007,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "currentState")] = 0x0008,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "_isEmpty")] = 0x0009,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "TokenSprite")] = 0x000A,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "EmptySprite")] = 0x000B,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "BuyContent")] = 0x000C,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "NumberContainer")] = 0x000D,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "CurrencyText")] = 0x000E,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "Index")] = 0x000F,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "data")] = 0x0010,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "TooltipData")] = 0x0011,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.QueuedSlot", "IsEmpty")] = 0x0012,
                };
            }
            // Names not found here are asked of the FancyButtonAnimated table with level + 1, so
            // the result records how many classes up the chain the name was found.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out int result))
            {
                result = FancyButtonAnimated.GetFancyButtonFastToken(fastTokenKey, level + 1);
            }
            else
            {
                // A local hit stores the level in bits 24 and up; _icon at level 1 gives 0x0003 |
                // (1 << 24) = 0x01000003.
                result |= level << 24;
            }

            return result;
        }
    }
}
