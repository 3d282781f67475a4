/*
 * Builds one tile of the level-up reward popup and fills it from a level-up info record. The
 * constructor lays out a fixed 300 by 300 tile. SetContent picks the picture, the "new" marker or
 * the amount badge, and sizes the picture to fit the tile. StartAnimation then fades a glow out
 * and plays a reveal effect on top. Both removal handlers stop the tween and release the effect.
 * The remaining members map field names to numeric tokens and read or write fields by token,
 * handing unknown levels to the base class.
 */
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.VFX;
using System;
using System.Runtime.CompilerServices;
using UserInterface.Assets;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Popups.LevelUp
{
    public class LevelUpUnlockedItem : Sprite, IToolTippable, IFastAccess
    {
        /// <summary>
        /// Null until SetContent runs; afterwards it holds an UnlockableToolTipData for the current
        /// record, with the description shown.
        /// </summary>
        public IToolTipData TooltipData { get; private set; }

        public Sprite bounds;
        private Sprite _bg;
        private TextBase _unlockLabel;
        private BitmapBase _tokenImage;
        private Notification _notification;
        private BitmapBase _quantityBG;
        private BitmapBase _glow;
        private TextBase _quantity;
        private Tween _anim;

        /// <summary>
        /// Kept so ScaleAndPlaceImage can check whether the record is an avatar token.
        /// </summary>
        private PlayerProfileComponent.ILevelUpInfo _data;

        private WorldDisplay mc_ModelsHolder;
        private VFX _rewardRevealVfx;

        /// <summary>
        /// Shared by all instances and built lazily on the first token lookup; maps a (type,
        /// member) key to this class's token 1 to 14.
        /// </summary>
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// The starting 30 is always replaced by ScaleAndPlaceImage with 120 or 20 before it is
        /// used.
        /// </summary>
        private float _icoMargin = 30f;

        public LevelUpUnlockedItem()
        {
            Init();

            // Added after the handler that Init attaches, so on removal that handler runs first
            // (stop tween, unload effect) and Destroy runs second.
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            this.UnloadVFX(ref _rewardRevealVfx);
            _rewardRevealVfx = null;
            // Frees the display that StartAnimation adds the reveal effect into.
            mc_ModelsHolder.Dispose();
        }

        public void StartAnimation(float delay)
        {
            // The glow fades from 1 to 0 over this duration, in the tween's time unit, starting
            // after delay.
            int time = 750;
            _glow.Alpha = 1f;
            // Only OnStart makes the tile visible, so it becomes visible when the delay ends. The
            // method never hides the tile itself.
            _anim = Tween.To(_glow, time, new TweenProperties(new { Alpha = 0f }, delay, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut) { OnStart = SetVisible });

            // The effect is placed only if loading returns an object; otherwise only the glow fade
            // plays.
            _rewardRevealVfx = this.LoadVFX("3d/VFX/ui/UI_reward.tx");
            if (_rewardRevealVfx != null)
            {
                // Centres the effect in the tile, at (150, 150) for the 300 by 300 bounds.
                _rewardRevealVfx.X = bounds.Width * 0.5f;
                _rewardRevealVfx.Y = bounds.Height * 0.5f;
                _rewardRevealVfx.NeedsAdvance = true;
                // Normal speed and time zero make the effect play from its start each time it is
                // added.
                _rewardRevealVfx.AnimatorComponent.TimeScale = 1f;
                _rewardRevealVfx.AnimatorComponent.Time = 0f;
                mc_ModelsHolder.AddChild(_rewardRevealVfx);
            }
        }

        private void SetVisible(object sender)
        {
            this.Visible = true;
        }

        public void SetContent(PlayerProfileComponent.ILevelUpInfo data)
        {
            // Replaces the tooltip on every call, so re-filling the tile with another record
            // updates its tooltip too.
            TooltipData = new UnlockableToolTipData(data) { ShowDesc = true };
            _data = data;
            // New items show the unlock label and notification; items already owned show the
            // amount badge instead.
            _unlockLabel.Visible = data.IsNew;
            _notification.SetValue(data.IsNew);

            // The image is assigned before ScaleAndPlaceImage runs, because that method sizes the
            // tile from _tokenImage's width and height.
            _tokenImage.Img = "";
            _tokenImage.Img = data.Image;
            _quantity.Visible = _quantityBG.Visible = !data.IsNew;
            // For example, an Amount of 3 gives "X3"; the text is set even when hidden.
            _quantity.Text = "X" + data.Amount;
            ScaleAndPlaceImage();
        }

        /// <summary>
        /// Fits the picture inside the 300 by 300 bounds minus a margin, keeping its aspect ratio,
        /// then centres it. Example: a non-avatar 400 by 200 image is wider, so its width becomes
        /// 300 - 20 = 280. ScaleY copies ScaleX, so its height becomes 140. It lands at X = 150 -
        /// 140 = 10 and Y = 150 - 70 = 80.
        /// </summary>
        private void ScaleAndPlaceImage()
        {
            // Avatar tokens get the larger 120 margin, so their picture fits a 180 square; every
            // other record gets 20, for a 280 square.
            if (_data is PlayerProfileComponent.TokenInfo && (_data as PlayerProfileComponent.TokenInfo).Type == Token.EType.Avatar)
            {
                _icoMargin = 120f;
            }
            else
            {
                _icoMargin = 20f;
            }
            // Square images take the else branch and are fitted by height.
            if (_tokenImage.Width > _tokenImage.Height)
            {
                _tokenImage.Width = bounds.Width - _icoMargin;
                // Copying the scale to the other axis keeps the image's proportions after one side
                // is forced to the target size.
                _tokenImage.ScaleY = _tokenImage.ScaleX;
            }
            else
            {
                _tokenImage.Height = bounds.Height - _icoMargin;
                _tokenImage.ScaleX = _tokenImage.ScaleY;
            }
            _tokenImage.X = bounds.Width * 0.5f - _tokenImage.Width * 0.5f;
            _tokenImage.Y = bounds.Height * 0.5f - _tokenImage.Height * 0.5f;
        }

        private void Init()
        {
            this.RemovedFromStage += LevelUpUnlockedItem_RemovedFromStage;
            // Children take no mouse input, so the tile acts as one hover target for its tooltip.
            MouseChildren = false;

            // An invisible black rectangle that fixes the 300 by 300 layout area; every other size
            // and position here is taken from it.
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x000000);
            bounds.Graphics.DrawRect(0f, 0f, 300f, 300f);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            _bg = new Sprite();
            _bg.Graphics.BeginFill(0x27313E);
            _bg.Graphics.DrawRect(0, 0, bounds.Width, bounds.Height);
            _bg.Graphics.EndFill();
            AddChild(_bg);

            _tokenImage = new BitmapBase();
            AddChild(_tokenImage);

            _quantityBG = new BitmapBase();
            _quantityBG.Img = Hud.icn_lvl;
            _quantityBG.Width = 54;
            // Sets the width to 54, then copies the scale so the badge icon keeps its proportions.
            _quantityBG.ScaleY = _quantityBG.ScaleX;
            AddChild(_quantityBG);

            Colorize.Tint(_quantityBG, 0x2E475F, 1f);

            _quantity = new TextBase();
            _quantity.Name = "_quantity";
            _quantity.Width = 54;
            _quantity.FontName = "rajdhani_semibold";
            _quantity.Align = TextFormatAlign.Center;
            _quantity.TextColor = 0xffffff;
            // Placeholder text, replaced by SetContent.
            _quantity.Text = "99";
            _quantity.FontSize = 32;
            AddChild(_quantity);

            _unlockLabel = new TextBase();
            _unlockLabel.Name = "_unlockLabel";
            _unlockLabel.Width = bounds.Width;
            _unlockLabel.FontName = "rajdhani_semibold";
            _unlockLabel.Align = TextFormatAlign.Center;
            _unlockLabel.TextColor = 0xB0E2EA;
            _unlockLabel.Text = "menu.unlock".LocString();
            _unlockLabel.FontSize = 32;
            AddChild(_unlockLabel);

            // Two glows on the unlock label: a wide soft one (blur 50, strength 2) under a tight
            // stronger one (blur 5, strength 3.5).
            GlowFilter _gl = new GlowFilter(new Ixtarex.Engine.Color32((byte)14, (byte)125, (byte)188, (byte)255), 6f, 6f, 2f);
            _gl.BlurX = 50f;
            _gl.BlurY = 50f;
            _gl.Strength = 2f;
            GlowFilter _gl2 = new GlowFilter(new Ixtarex.Engine.Color32((byte)21, (byte)72, (byte)255, (byte)255), 6f, 6f, 2f);
            _gl2.BlurX = 5f;
            _gl2.BlurY = 5f;
            _gl2.Strength = 3.5f;

            _unlockLabel.Filters = new Filter[]
            {
                _gl,
                _gl2
            };

            _notification = new Notification(50f, -1, "rajdhani_semibold", false, 0u, 0);
            AddChild(_notification);

            // Additive glow laid over the whole background. StartAnimation sets its alpha to 1 and
            // fades it to 0.
            _glow = new BitmapBase();
            _glow.Img = levelup.mfx_glow_slot;
            _glow.Width = _bg.Width;
            _glow.Height = _bg.Height;
            _glow.BlendMode = BlendMode.Add;
            AddChild(_glow);

            // Added last, so the reveal effect draws above every other child. Mouse input is
            // disabled so it never blocks the tile's tooltip.
            mc_ModelsHolder = new WorldDisplay();
            mc_ModelsHolder.Name = "mc_vfxHolder";
            mc_ModelsHolder.MouseChildren = false;
            mc_ModelsHolder.MouseEnabled = false;
            AddChild(mc_ModelsHolder);

            AlignAssets();
        }

        private void LevelUpUnlockedItem_RemovedFromStage(object sender, EventArgs e)
        {
            // The tween is stopped only if StartAnimation has run and created it.
            if (_anim != null)
            {
                _anim.Stop();
            }

            if (_rewardRevealVfx != null)
            {
                this.UnloadVFX(ref _rewardRevealVfx);
                _rewardRevealVfx = null;
            }
        }

        /// <summary>
        /// Fixed positions inside the 300 by 300 tile. The badge's X is 300 - 54 - 15 = 231, and
        /// its Y sits 50 above the bottom edge.
        /// </summary>
        private void AlignAssets()
        {
            _unlockLabel.Y = 8;

            _quantityBG.X = bounds.Width - _quantityBG.Width - 15;
            _quantityBG.Y = bounds.Height - _quantityBG.Height - 50f;

            // Centres the amount text on the badge; both are 54 wide, so the text's X equals the
            // badge's X, 231.
            _quantity.X = _quantityBG.X + _quantityBG.Width * .5f - _quantity.Width * .5f;
            _quantity.Y = _quantityBG.Y + _quantityBG.Height * .5f - _quantity.Height * .5f;

            // Aligns the notification's anchor area with the tile's right edge, slightly above its
            // top.
            _notification.X = bounds.Width - _notification.AnchorBounds.Width;
            _notification.Y = -5f;
        }

        /// <summary>
        /// Level 0 addresses this class's own fields with tokens 1 to 14, matching the map below. A
        /// higher level is passed to the base class with the level lowered by one. An unknown token
        /// at level 0 throws FastAccessException. A value of the wrong type fails its cast; token
        /// 10 needs a boxed float exactly.
        /// </summary>
        private void SetFastValueCore(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 1: // bounds
                        this.bounds = (Sprite)value;
                        return;
                    case 2: // _bg
                        this._bg = (Sprite)value;
                        return;
                    case 3: // _unlockLabel
                        this._unlockLabel = (TextBase)value;
                        return;
                    case 4: // _tokenImage
                        this._tokenImage = (BitmapBase)value;
                        return;
                    case 5: // _notification
                        this._notification = (Notification)value;
                        return;
                    case 6: // _quantityBG
                        this._quantityBG = (BitmapBase)value;
                        return;
                    case 7: // _glow
                        this._glow = (BitmapBase)value;
                        return;
                    case 8: // _quantity
                        this._quantity = (TextBase)value;
                        return;
                    case 9: // _anim
                        this._anim = (Tween)value;
                        return;
                    case 10: // _icoMargin
                        this._icoMargin = (float)value;
                        return;
                    case 11: // _data
                        this._data = (PlayerProfileComponent.ILevelUpInfo)value;
                        return;
                    case 12: // mc_ModelsHolder
                        this.mc_ModelsHolder = (WorldDisplay)value;
                        return;
                    case 13: // _rewardRevealVfx
                        this._rewardRevealVfx = (VFX)value;
                        return;
                    case 14: // TooltipData
                        this.TooltipData = (IToolTipData)value;
                        return;
                }
            }
            else
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }
            throw new FastAccessException(token);
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            SetFastValueCore(token, level, value);
        }

        /// <summary>
        /// Mirror of SetFastValueCore: level 0 returns this class's field for the token, higher
        /// levels go to the base class, and unknown tokens at level 0 throw.
        /// </summary>
        private object GetFastValueCore(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 1: // bounds
                        return this.bounds;
                    case 2: // _bg
                        return this._bg;
                    case 3: // _unlockLabel
                        return this._unlockLabel;
                    case 4: // _tokenImage
                        return this._tokenImage;
                    case 5: // _notification
                        return this._notification;
                    case 6: // _quantityBG
                        return this._quantityBG;
                    case 7: // _glow
                        return this._glow;
                    case 8: // _quantity
                        return this._quantity;
                    case 9: // _anim
                        return this._anim;
                    case 10: // _icoMargin
                        return this._icoMargin;
                    case 11: // _data
                        return this._data;
                    case 12: // mc_ModelsHolder
                        return this.mc_ModelsHolder;
                    case 13: // _rewardRevealVfx
                        return this._rewardRevealVfx;
                    case 14: // TooltipData
                        return this.TooltipData;
                }
            }
            else
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            throw new FastAccessException(token);
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            return GetFastValueCore(token, level);
        }
        /// <summary>
        /// Synchronized makes callers run one at a time, so the lazy map is built by only one of
        /// them. Known members return their token with the level in bits 24 and up. For example,
        /// _glow asked at level 2 gives 7 | (2 &lt;&lt; 24) = 33554439. Unknown members are looked
        /// up in Sprite with the level raised by one.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetLevelUpUnlockedItemFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(14)
                {
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "bounds"),
                        1
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_bg"),
                        2
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_unlockLabel"),
                        3
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_tokenImage"),
                        4
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_notification"),
                        5
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_quantityBG"),
                        6
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_glow"),
                        7
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_quantity"),
                        8
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_anim"),
                        9
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_icoMargin"),
                        10
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_data"),
                        11
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "mc_ModelsHolder"),
                        12
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "_rewardRevealVfx"),
                        13
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LevelUp.LevelUpUnlockedItem", "TooltipData"),
                        14
                    }
                };
            }
            int result;
            if (__FastAccessMap.TryGetValue(fastTokenKey, out result))
            {
                return result | level << 24;
            }
            else
                return Sprite.GetFastTokenAtLevel(fastTokenKey, level + 1);
        }
    }
}
