/*
 * Builds one row of the market's friend list, showing an avatar, a name and a level badge for a
 * player or a plain name. Init creates every child once, and SetContent later fills them in and
 * decides the selected look. SetContent also subscribes the touch handlers that brighten the row
 * while pressed, and removal from the stage unsubscribes them. The Selected and IsMe setters only
 * change the visibility and colour of children that Init built.
 */
using System;
using Game.Social;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using EngineOnline.OnlinePlatform;
using Game;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace UserInterface.Menus.Market
{
    public class MarketFriendsView : ContainerControl
    {
        #region Class Veriables      
        private NineSliceSprite _bg;
        private NineSliceSprite _bgSelected;
        private BitmapBase _imageFriends;
        private TextBase _friendName;
        private BitmapBase _friendLevelbg;
        private TextBase _friendLevel;
        
        private bool _selected = false;
        private bool _isMe = false;
        #endregion
        /// <summary>
        /// Setting this swaps which of the two background sprites shows and picks the name colour.
        /// Until it is first set, both backgrounds are visible and the name keeps the colour from
        /// Init.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                _bg.Visible =!_selected;
                _bgSelected.Visible = _selected;
                _friendName.TextColor = _selected? (uint)0x193654:(uint)0x617B9D;
            }
        }

        /// <summary>
        /// A true value hides both the level badge and its number.
        /// </summary>
        public bool IsMe
        {
            get => _isMe;
            set
            {
                _isMe = value;
                _friendLevelbg.Visible = _friendLevel.Visible = !_isMe;
            }
        }

        #region Constructor
        public MarketFriendsView ()
        {            
            Init ();
        }
        #endregion
        
        public void SetContent(string name)
        {
            _friendName.Text = name;
        }
        
        /// <summary>
        /// Fills the row from a player and marks it selected when it is the player being visited.
        /// Without an AI visit, that is the player whose FedId equals the current credential.
        /// During an AI visit, only the player with the AI friend id is selected.
        /// </summary>
        public void SetContent (Game.Social.Player player, Credential currentPlayerCreds, bool visitAi)
        {
            // Removes any handlers left by an earlier call first, so calling SetContent again does
            // not attach each touch handler twice.
            OnRemoveFromStage(null, null);
            // Selected friend should be the one who I am visiting. 
            Selected = (currentPlayerCreds.FormattedCredential == player.info.FedId && !visitAi) || (visitAi && player.info.FedId == "none:AI_FRIEND");
            // A null display name falls back to the localized default empire name, and a null
            // avatar falls back to the generic friend image.
            _friendName.Text = player.info.DisplayName == null?  "menu.DEFAULT_EMPIRE_NAME".LocString(false) : player.info.DisplayName;
            _friendLevel.Text = player.info.Level.ToString();
            _imageFriends.Img = player.info.Avatar == null ? friends.img_friend_generic : player.info.Avatar;
            
            TouchBegin += OntouchBegin;
            TouchEnd += OntouchEnd;
            TouchOut += OntouchEnd;
            // Handlers stay attached until the row leaves the stage, and that handler also
            // detaches itself.
            RemovedFromStage += OnRemoveFromStage;
        }
        #region Initialization
        private void Init ()
        {
            // Both background sprites are 440x96, larger than these 420x80 anchor bounds.
            this.AnchorBounds = new Rectangle (0, 0, 420, 80);
            
            _bg = new NineSliceSprite ("Menus/assets/png/" + common.tab_notselected_square, 440, 96, 0, 14, 0, 14);
            this.AddChild (_bg);
            
            _bgSelected = new NineSliceSprite ("Menus/assets/png/" + common.tab_selected_not_slanted, 440, 96, 0, 14, 0, 14);
            this.AddChild (_bgSelected);

            _imageFriends = new BitmapBase();
            _imageFriends.Img = friends.img_friend_generic;
            // Fits the avatar to the 80-pixel row height, then copies ScaleY into ScaleX so the
            // image keeps its aspect ratio.
            _imageFriends.Height = AnchorBounds.Height;
            _imageFriends.ScaleX = _imageFriends.ScaleY;
            _imageFriends.X = 20;
            _imageFriends.Y = 8;
            this.AddChild(_imageFriends);

            _friendName = new TextBase();
            _friendName.Name = "_friendName";
            // The name fills the row to the right of the avatar: its width is 420 minus the avatar
            // width minus 65, and it starts 46 pixels past the avatar's right edge.
            _friendName.Width = AnchorBounds.Width - _imageFriends.Width - 65;
            _friendName.FontName = "rajdhani_semibold";
            _friendName.Align = TextFormatAlign.LEFT;
            _friendName.AntiSpillType = AntiSpillType.None;
            _friendName.TextColor = 0x021427;
            _friendName.Text = "BRUH";
            _friendName.FontSize = 30;
            _friendName.X = _imageFriends.X + _imageFriends.Width + 46;
            _friendName.Y = 30;
            this.AddChild(_friendName);
            
            _friendLevelbg = new BitmapBase();
            _friendLevelbg.Img = Hud.icn_lvl;
            _friendLevelbg.Width = 60;
            // Scales the badge in proportion to its 60-pixel width. Its X overlaps the avatar's
            // right edge by 25 pixels.
            _friendLevelbg.ScaleY = _friendLevelbg.ScaleX;
            this.AddChild(_friendLevelbg);
            _friendLevelbg.X = _imageFriends.X + _imageFriends.Width - 25;
            _friendLevelbg.Y = 25;
            
            _friendLevel = new TextBase();
            _friendLevel.Name = "_friendLevel";
            _friendLevel.Width = 54;
            _friendLevel.FontName = "rajdhani_semibold";
            _friendLevel.Align = TextFormatAlign.RIGHT;
            _friendLevel.TextColor = 0xFFFFFF;
            _friendLevel.Text = "99";
            _friendLevel.FontSize = 35;
            this.AddChild(_friendLevel);
            
            // Centres the level text on the badge. The 54-wide text sits at badge X + 30 - 27,
            // which is 3 pixels in from the badge's left edge.
            _friendLevel.X = _friendLevelbg.X + _friendLevelbg.Width * 0.5f - _friendLevel.Width * 0.5f;
            _friendLevel.Y = _friendLevelbg.Y + _friendLevelbg.Height * 0.5f - _friendLevel.Height * 0.5f;

            // Children take no input, so touches land on the row itself and trigger the brightness
            // handlers.
            MouseChildren = false;
        }

        private void OnRemoveFromStage (object sender, EventArgs e)
        {
            TouchBegin -= OntouchBegin;
            TouchEnd -= OntouchEnd;
            TouchOut -= OntouchEnd;
            RemovedFromStage -= OnRemoveFromStage;
        }

        private void OntouchEnd (object sender, TouchEventArgs touchEvent)
        {
            Colorize.SetBrightness(this, 0);
        }

        private void OntouchBegin (object sender, TouchEventArgs touchEvent)
        {
            Colorize.SetBrightness(this, 0.2f);
        }
        #endregion   
    }
}
