/*
 * Displays one building token as a round button, built from a nearly transparent 190-pixel
 * background, a 160-pixel icon and a centered caption, all centered on the control's origin.
 * Assigning recipesVO stores the token data and at once calls RefreshData, which sets the icon,
 * copies the locked state, greys out or clears filters, allows dragging only when unlocked and
 * picks the caption text. RefreshData reads isEmpty, but setting isEmpty does not refresh, so
 * isEmpty must be set before recipesVO for the icon and caption to be hidden. The IFastAccess
 * members read and write the same fields and properties by integer token, and btl turns member
 * names into those tokens; unknown names and nonzero levels go to ButtonBase.
 */
using System;
using System.Collections.Generic;
using UserInterface.Components.Info;
using UserInterface.Bridges;
using UserInterface.Bridges.Gameplay.VO;
using UserInterface.Utilities;
using Game.Components.PlayerProfile;
namespace UserInterface.Menus.HUD.Controls
{
    class BuildingTokenItem : UserInterface.Controls.ButtonBase, IToolTippable, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Set directly by fast-access token 4, which skips RefreshData; only the recipesVO setter
        /// redraws.
        /// </summary>
        protected UserInterface.Bridges.Gameplay.VO.TokenVO _recipesVO = null;

        public UserInterface.Components.Info.IToolTipData TooltipData { get; set; }

        public string img_path { get { return img_token.ImagePath; } }

        public UserInterface.Controls.BitmapBase mc_background;

        public UserInterface.Controls.TextBase txt_recipeName;

        protected UserInterface.Controls.ImageLoaderBase img_token;

        protected bool _isBuildingFull;
        protected bool _isEmpty;
        /// <summary>
        /// Overwritten by RefreshData with the inverse of the locked flag, so a value set through
        /// DragEnabled lasts only until the next refresh.
        /// </summary>
        private bool dragEnabled;
        private bool holdEnabled;
        /// <summary>
        /// Has no public setter; RefreshData copies it from the token data, and fast-access token 9
        /// can write it directly.
        /// </summary>
        private bool isLocked;

        /// <summary>
        /// The setter redraws on every assignment, including null, which still applies the isEmpty
        /// visibility before returning early.
        /// </summary>
        public UserInterface.Bridges.Gameplay.VO.TokenVO recipesVO
        {
            set {
                _recipesVO = value;
                RefreshData();
            }
            get { return _recipesVO; }
        }

        public bool IsBuildingFull
        {
            set { _isBuildingFull = value; }
            get { return _isBuildingFull; }
        }

        public bool isEmpty
        {

            set { _isEmpty = value; }
            get { return _isEmpty; }
        }

        public bool DragEnabled
        {
            set { dragEnabled = value; }
            get { return dragEnabled; }
        }

        public bool HoldEnabled
        {
            set { holdEnabled = value; }
            get { return holdEnabled; }
        }

        /// <summary>
        /// Read-only, which is why SetFastValue ignores token 17.
        /// </summary>
        public bool IsLocked { get => isLocked; }

        public UserInterface.Controls.TextBase AssetLabel { get { return txt_recipeName; } }

        public BuildingTokenItem()
        {

            this.mc_background = new UserInterface.Controls.BitmapBase(UserInterface.Assets.common.circle, false, 50, 50);
            this.mc_background.Name = "mc_background";
            this.mc_background.Width = 190;
            this.mc_background.Height = 190;
            // Half the size negated: 190 * -0.5 gives -95 on both axes, so the circle is centered
            // on the control's origin.
            this.mc_background.X = this.mc_background.Width * -0.5f;
            this.mc_background.Y = this.mc_background.Height * -0.5f;
            // Near zero rather than zero, so the background stays in the display list while being
            // practically invisible.
            this.mc_background.Alpha = 0.00001f;
            base.AddChild( ( Ixtarex.Engine.UI.Flash.Display.DisplayObject )this.mc_background);

            this.img_token = new UserInterface.Controls.ImageLoaderBase(160, 160);
            // Half of the 160-pixel loader size, which centers the icon inside the 190-pixel
            // background.
            this.img_token.X = -80;
            this.img_token.Y = -80;
            base.AddChild((Ixtarex.Engine.UI.Flash.Display.DisplayObject)this.img_token);


            this.txt_recipeName = new UserInterface.Controls.TextBase { Text = "", Width = 140 };

            this.txt_recipeName.FontName = "OswaldMedium";
            this.txt_recipeName.Name = "txt_recipeName";
            // With width 140 this gives X = -70, centering the caption horizontally.
            this.txt_recipeName.X = -this.txt_recipeName.Width * 0.5f;
            // 190 * 0.5 - 60 = 35, placing the caption 35 pixels below the center, over the lower
            // part of the icon.
            this.txt_recipeName.Y = this.mc_background.Height * 0.5f - 60;
            this.txt_recipeName.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            this.txt_recipeName.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
            this.txt_recipeName.Filters = UserInterface.Config.TextColors.BasicShadow;
            this.txt_recipeName.Multiline = true;
            base.AddChild( ( Ixtarex.Engine.UI.Flash.Display.DisplayObject )this.txt_recipeName);

        }

        protected virtual void RefreshData()
        {
            // Visibility follows isEmpty even when no token data is set, because the null check
            // comes after it.
            this.txt_recipeName.Visible = !isEmpty;
            this.img_token.Visible = !isEmpty;


            if (_recipesVO == null) return;

            this.img_token.FullImagePath = _recipesVO.Icon;
            isLocked = _recipesVO.Locked;

            // A locked token is desaturated; the else branch replaces Filters with an empty array,
            // so an item that becomes unlocked drops any filters from an earlier refresh.
            if (_recipesVO.Locked)
            {
                Colorize.Desaturate(this);
            }
            else
            {
                this.Filters = new Ixtarex.Engine.UI.Flash.Filters.Filter[0];
            }
            // Locked tokens cannot be dragged, whatever DragEnabled was set to before.
            dragEnabled = !isLocked;
            // Locked icons are drawn at 60% opacity; unlocked ones at full opacity.
            this.img_token.Alpha = _recipesVO.Locked ? 0.6f : 1;
            // The level caption is shown only while the player's level is below the unlock level;
            // for example, locked with player level 3 and UnlockLevel 5 gives "LEVEL 5", while
            // player level 6 skips this branch and falls through to the quantity cases below.
            if (isLocked && ((Game.Data.Economy.LevelProgression)Game.GameDll.World.GetPlayerProfile().Progression).Level < _recipesVO.UnlockLevel)
            {
                this.txt_recipeName.Text = _recipesVO.UnlockLevel > 0 ?
                    string.Format("LEVEL {0}", _recipesVO.UnlockLevel) : "";
            }
            else if (_recipesVO.Action?.HasQuantities == false) {
                // Reached only when Action exists and reports no quantities; a null Action makes
                // the comparison false, so the later branches still run.
                txt_recipeName.Text = "";
            }
            else if (!_recipesVO.IsTool)
            {
                // Non-tool tokens show the available quantity, except the token whose Id is
                // "default", which gets an empty caption.
                this.txt_recipeName.Text = _recipesVO.Id != "default" ? _recipesVO.QuantityAvailable.ToString() : "";
            }
            else
            {
                this.txt_recipeName.Text = "";
            }
        }

        #region FastAccessSupport

        /// <summary>
        /// Level 0 addresses this class's own members; any higher level is passed to the base class
        /// with the level reduced by one.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value) {
            if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
            else switch (token) {
                // Tokens 11, 17 and 18 are the read-only img_path, IsLocked and AssetLabel, so
                // writes to them are silently ignored.
                case ( 11 ): break;
                case ( 17 ): break;
                case ( 18 ): break;

                case ( 1 ): mc_background = (UserInterface.Controls.BitmapBase)value; break;
                case ( 2 ): txt_recipeName = (UserInterface.Controls.TextBase)value; break;
                case ( 3 ): img_token = (UserInterface.Controls.ImageLoaderBase)value; break;
                // Tokens 1 to 9 write backing fields directly, so writing token 4 changes the data
                // without redrawing.
                case ( 4 ): _recipesVO = (UserInterface.Bridges.Gameplay.VO.TokenVO)value; break;
                case ( 5 ): _isBuildingFull = (Boolean)value; break;
                case ( 6 ): _isEmpty = (Boolean)value; break;
                case ( 7 ): dragEnabled = (Boolean)value; break;
                case ( 8 ): holdEnabled = (Boolean)value; break;
                case ( 9 ): isLocked = (Boolean)value; break;
                case ( 10 ): TooltipData = (UserInterface.Components.Info.IToolTipData)value; break;
                // Token 12 goes through the property setter and so triggers RefreshData; tokens 13
                // to 16 also use their setters.
                case ( 12 ): recipesVO = (UserInterface.Bridges.Gameplay.VO.TokenVO)value; break;
                case ( 13 ): IsBuildingFull = (Boolean)value; break;
                case ( 14 ): isEmpty = (Boolean)value; break;
                case ( 15 ): DragEnabled = (Boolean)value; break;
                case ( 16 ): HoldEnabled = (Boolean)value; break;
                // Any token not listed, including 0, throws rather than being ignored.
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level) {
            // Same level rule as SetFastValue; tokens 11, 17 and 18 are readable here even though
            // they cannot be written.
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token) {
                case ( 1 ): return ( System.Object )mc_background;
                case ( 2 ): return ( System.Object )txt_recipeName;
                case ( 3 ): return ( System.Object )img_token;
                case ( 4 ): return ( System.Object )_recipesVO;
                case ( 5 ): return ( System.Object )_isBuildingFull;
                case ( 6 ): return ( System.Object )_isEmpty;
                case ( 7 ): return ( System.Object )dragEnabled;
                case ( 8 ): return ( System.Object )holdEnabled;
                case ( 9 ): return ( System.Object )isLocked;
                case ( 10 ): return ( System.Object )TooltipData;
                case ( 11 ): return ( System.Object )img_path;
                case ( 12 ): return ( System.Object )recipesVO;
                case ( 13 ): return ( System.Object )IsBuildingFull;
                case ( 14 ): return ( System.Object )isEmpty;
                case ( 15 ): return ( System.Object )DragEnabled;
                case ( 16 ): return ( System.Object )HoldEnabled;
                case ( 17 ): return ( System.Object )IsLocked;
                case ( 18 ): return ( System.Object )AssetLabel;
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Built lazily on the first btl call and then shared by all instances.
        /// </summary>
        static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// The Synchronized attribute serializes calls to this static method, so two threads cannot
        /// both build the map; btl returns the token for a member name at a given inheritance
        /// level.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int btl(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) {
            // Capacity 18 matches the 18 entries, one per member that GetFastValue handles.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(18) { 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "mc_background"), 1 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "txt_recipeName"), 2 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "img_token"), 3 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "_recipesVO"), 4 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "_isBuildingFull"), 5 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "_isEmpty"), 6 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "dragEnabled"), 7 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "holdEnabled"), 8 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "isLocked"), 9 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "TooltipData"), 10 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "img_path"), 11 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "recipesVO"), 12 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "IsBuildingFull"), 13 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "isEmpty"), 14 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "DragEnabled"), 15 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "HoldEnabled"), 16 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "IsLocked"), 17 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BuildingTokenItem", "AssetLabel"), 18 }
            };

            int token;
            // Names not declared here are looked up in ButtonBase one level further up.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = UserInterface.Controls.ButtonBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else token |= level << 24;
            // For a local name the level is packed into the top bits: img_token at level 2 gives 3
            // | (2 << 24) = 33554435.
            return token;
        }
        #endregion

    }
}
