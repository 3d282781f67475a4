/*
 * A reward slot control that shows a token, building or blueprint picture with a quantity label
 * and a matching tooltip. The constructor starts InitAsync, which builds the background, image,
 * blueprint and text children. The SetContent overloads wait on InitTask, either directly or
 * through the token overload, so content can be set right after construction. The bundle and
 * level-up overloads store their source in _bundleData or _data, and ScaleAndPlaceImage reads
 * these after the bitmap loads to pick the image margin.
 */
using Ixtarex.Engine.UI.Controls;
using System.Threading.Tasks;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Utils.TokenTables;
using UserInterface.Assets;
using UserInterface.Utilities;

namespace UserInterface.Menus.PlayerProfile
{
    [FastAccess]
    public class LevelunlockItem : ContainerControl, IToolTippable
    {
        /// <summary>
        /// Becomes the AnchorBounds width in InitAsync, so every centred position and margin below
        /// is measured against it.
        /// </summary>
        public static float _Width = 330f;


        private BitmapBase _bg;
        private BitmapBase _tokenImage;
        private TextBase _tokenQuantity;

        PlayerProfileComponent.ILevelUpInfo _data;
        BundleItem _bundleData;

        private BigBlueprint _blueprintAsset;

        public IToolTipData TooltipData { get; set; }
        public LevelunlockItem()
        {
            this.Init();

            // Pointer hits land on the item itself rather than its child bitmaps or text, so the
            // IToolTippable tooltip belongs to the whole slot.
            this.MouseChildren = false;
            this.Name = "LevelunlockItem";
        }

        public async Task SetContent(Token token, int amount)
        {
            await InitTask;

            var asBuilding = token.ToBuilding();

            // This is the default tooltip; the building branch below replaces it.
            this.TooltipData = new TokenToolTipData(token);

            // Both visuals are hidden first so a reused slot drops its previous content, and each
            // branch re-shows only the one it uses.
            _blueprintAsset.Visible = false;
            _tokenImage.Visible = false;

            _tokenImage.Async = true;

            if (asBuilding != null)
            {
                _tokenImage.Visible = true;
                TooltipData = new BuildingToolTipData(asBuilding);
                _tokenImage.Img = asBuilding.ShopImagePath;
            }
            else
            {
                if (token.Type == Token.EType.Blueprint)
                {
                    _blueprintAsset.Visible = true;
                    _blueprintAsset.SetContent(token, false);
                }
                else if (token.HardcodeType == Token.EHardcodeType.HardCurrency)
                {
                    _tokenImage.Visible = true;
                    string bundleImagePath = MenuUtils.GetFancyCurrencyImage(token.Id, amount);

                    // A path equal to the placeholder built from debug.no_image means no
                    // amount-specific currency art exists, so the production wheel icon is used
                    // instead.
                    if (bundleImagePath != "Menus/assets/png/" + debug.no_image)
                    {
                        _tokenImage.Img = bundleImagePath;
                    }
                    else
                    {
                        _tokenImage.Img = token.ProductionWheelIcon;
                    }
                }
                else
                {
                    _tokenImage.Visible = true;
                    _tokenImage.Img = token.ProductionWheelIcon;
                }
            }

            TooltipData.ShowDesc = true;

            string prefix = "X";
            _tokenQuantity.Text = prefix + TextUtilities.FormatNumber(amount, 10, 2, 1);
            _tokenQuantity.Visible = true;

            // Only a pending load is awaited, so that ScaleAndPlaceImage measures the loaded
            // bitmap rather than an empty one.
            if (_tokenImage.Bitmap.LoadTask != null)
            {
                await _tokenImage.Bitmap.LoadTask;
            }

            ScaleAndPlaceImage();
        }

        public Task SetContent(ITokenTableEntry data)
        {
            return SetContent(data.Token, data.Amount);
        }

        public Task SetContent(BundleItem data)
        {
            _bundleData = data;
            return SetContent(data.Token, data.Quantity);
        }

        public async Task SetContent(PlayerProfileComponent.ILevelUpInfo data)
        {
            await InitTask;

            _data = data;
            TooltipData = new UnlockableToolTipData(data);
            TooltipData.ShowDesc = true;

            _tokenImage.Async = true;
            _tokenImage.Img = data.Image;

            string prefix = "X";
            // Existing buildings show "+" and everything else shows "X"; the label is hidden
            // entirely for new unlocks.
            if (!data.IsNew && _data.ID.ToBuilding() != null)
            {
                prefix = "+";
            }

            _tokenQuantity.Text = prefix + data.Amount.ToString();
            _tokenQuantity.Visible = !data.IsNew;

            // Unlike the token overload, this awaits the load without a null check.
            await _tokenImage.Bitmap.LoadTask;

            ScaleAndPlaceImage();
        }

        /// <summary>
        /// The margin is subtracted from the slot width to size the picture: 80 by default, 140 for
        /// a token, 180 for hard currency, and 120 when level-up info names a building, which
        /// overrides the token cases. For example, hard currency in a 330 slot gives width 150 and
        /// X = 165 - 75 = 90.
        /// </summary>
        void ScaleAndPlaceImage()
        {
            int imageOffset = 80;
            Token token;

            if (_data != null)
                token = _data.ID.ToToken();
            else
                token = _bundleData.Token;

            if (token != null)
            {
                imageOffset = 140;

                if (token.HardcodeType == Token.EHardcodeType.HardCurrency)
                {
                    imageOffset = 180;
                }
            }

            if (_data != null)
            {
                Building building = _data.ID.ToBuilding();
                if (building != null)
                {
                    imageOffset = 120;
                }
            }

            _tokenImage.Width = this.AnchorBounds.Width - imageOffset;
            // Copying ScaleX into ScaleY keeps the aspect ratio after the width is forced.
            _tokenImage.ScaleY = _tokenImage.ScaleX;
            _tokenImage.X = (this.AnchorBounds.Width * 0.5f) - (_tokenImage.Width * 0.5f);
            _tokenImage.Y = (this.AnchorBounds.Height * 0.5f) - (_tokenImage.Height * 0.5f);

            _blueprintAsset.Width = this.AnchorBounds.Width - imageOffset;
            _blueprintAsset.ScaleY = _blueprintAsset.ScaleX;
            // The blueprint is centred like the image, then nudged 20 to the right.
            _blueprintAsset.X = (this.AnchorBounds.Width * 0.5f) - (_blueprintAsset.Width * 0.5f) + 20f;
            _blueprintAsset.Y = (this.AnchorBounds.Height * 0.5f) - (_blueprintAsset.Height * 0.5f);
        }

        [FastInit]
        public Task InitTask { get; private set; }
        void Init()
        {
            // Assigned synchronously in the constructor, so SetContent always has a task to await.
            InitTask = InitAsync();
        }
        async Task InitAsync()
        {
            this.AnchorBounds = new Rectangle(0, 0, _Width, 350);

            _bg = new BitmapBase(common.bg_slot_reward, true, 50, 50);
            // The background must be loaded before its width is set, so that ScaleX reflects the
            // real bitmap and the height scales to match; 343 is slightly wider than the 330 slot.
            await _bg.Bitmap.LoadTask;

            _bg.Width = 343;
            _bg.ScaleY = _bg.ScaleX;
            this.AddChild(_bg);

            _tokenImage = new BitmapBase();
            this.AddChild(_tokenImage);

            _blueprintAsset = new BigBlueprint();
            this.AddChild(_blueprintAsset);
            _blueprintAsset.Visible = false;

            _tokenQuantity = new TextBase();
            _tokenQuantity.Name = "_levelValue";
            _tokenQuantity.FontName = "rajdhani_semibold";
            _tokenQuantity.Align = TextFormatAlign.CENTER;
            _tokenQuantity.FontSize = 40;
            _tokenQuantity.Width = this.AnchorBounds.Width - 80;
            _tokenQuantity.TextColor = 0x89E3F3;
            _tokenQuantity.Filters = TextColors.LightBlueShadow;
            _tokenQuantity.Text = "x3";
            this.AddChild(_tokenQuantity);
            // The label sits 30 above the bottom edge based on its measured height; the "x3" text
            // is only a placeholder until SetContent overwrites it.
            _tokenQuantity.Y = this.AnchorBounds.Height - _tokenQuantity.TextHeight - 30;
        }
    }
}
