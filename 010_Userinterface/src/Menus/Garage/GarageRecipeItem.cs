/*
 * Shows one recipe ingredient as a token icon above a label reading owned/required, coloured by
 * whether the player's inventory meets the required amount. Cell width is a static value shared by
 * all items, while the height is fixed at 165. SetContent stores the entry, builds its tooltip
 * data, looks up the inventory count, writes the label and then positions the icon and label.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components.PlayerProfile;
using Game.Utils.TokenTables;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.Garage
{
    public class GarageRecipeItem : Control, IToolTippable
    {
        /// <summary>
        /// This is shared by every instance and is read only in Init, so changing it later does not
        /// resize existing items.
        /// </summary>
        public static float width { get; set; }
        public static float height { get { return 165.0f; } }

        public int Index;

        BitmapBase _icoToken;
        TextBase tf_label;
        float _icoMargins = 20;
        ITokenTableEntry _data;

        public IToolTipData TooltipData { get; private set; }
        public GarageRecipeItem()
        {
            Init();

            Name = "GarageRecipeItem";
            // With child mouse input off, the item itself is the hit target, which the tooltip
            // data relies on.
            MouseChildren = false;
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            _icoToken = new BitmapBase();
            AddChild(_icoToken);
            _icoToken.MouseChildren = ((InteractiveObject)_icoToken).MouseEnabled = false;

            var styleSheet = new StyleSheet();
            // The two style names are used as span classes in the label text built by SetContent.
            styleSheet.SetStyle("has_requirements", new TextFormat
            {
                Color = 0xBBFF00
            });

            styleSheet.SetStyle("no_has_requirements", new TextFormat
            {
                Color = 0xFC5775
            });

            tf_label = new TextBase();
            tf_label.Width = AnchorBounds.Width - 40;
            tf_label.FontSize = 50;
            tf_label.FontName = "rajdhani_semibold";
            tf_label.StyleSheet = styleSheet;
            tf_label.Align = TextFormatAlign.CENTER;
            tf_label.Multiline = false;
            tf_label.MouseEnabled = false;
            tf_label.TextColor = 0xB8F1FF;

            AddChild(tf_label);
        }
        private void _findButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            MenuUtils.RedirectFromToken(_data.Token, Stage, false);
        }
        public void SetContent(ITokenTableEntry data)
        {
            _data = data;

            TooltipData = new TokenToolTipData(data.Token);
            ((TokenToolTipData)TooltipData).ShowDesc = true;

            _icoToken.Img = data.Token.ProductionWheelIcon;

            // This is the amount of this token the player currently holds.
            int playerData = ProfileComponentsExtension.GetInventoryProfile(Game.GameDll.World).GetToken(data.Token.ID);

            string style = "";
            // For example, a requirement of 5 with 3 held picks the red style and shows "3/5";
            // holding exactly 5 picks the green style.
            if (data.Amount > playerData)
                style = "no_has_requirements";
            else
                style = "has_requirements";

            tf_label.Text = "<span class='" + style + "' >" + playerData.ToString() + "</span>/" + data.Amount.ToString();

            ScaleAndPlaceImage();
        }

        private void ScaleAndPlaceImage()
        {
            // With a height of 165 and margins of 20, the icon is 125 tall; copying ScaleY into
            // ScaleX keeps its aspect ratio.
            _icoToken.Height = AnchorBounds.Height - (_icoMargins * 2);

            _icoToken.ScaleX = _icoToken.ScaleY;

            _icoToken.Y = 5;
            // The icon is centred horizontally and then shifted 20 pixels left.
            _icoToken.X = (AnchorBounds.Width - _icoToken.Width) / 2 - 20;

            tf_label.Y = _icoToken.Height - tf_label.TextHeight + 40;
        }
    }
}
