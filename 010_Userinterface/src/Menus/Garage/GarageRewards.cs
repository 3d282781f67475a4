/*
 * Shows a reward as an icon followed by its quantity, with an invisible bounds sprite that is
 * resized to fit both. SetContent sets the icon and amount, lays them out, and hides the whole
 * reward when a storage-capped token is already at its cap in the player's inventory. Init creates
 * the label in the constructor, so TextColor can be set right after construction.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using UserInterface.Controls;
using Game;

namespace UserInterface.Menus.Garage
{
    public class GarageRewards : Sprite
    {
        public uint _textColor;
        public Sprite bounds;

        BitmapBase _iconReward;
        TextBase _quantityLabel;
        float _iconSize = 40;

        public uint TextColor
        {
            get { return this._textColor; }
            set
            {
                this._textColor = value;
                // The setter applies the colour to the label at once as well as storing it.
                _quantityLabel.TextColor = this._textColor;
            }
        }

        public GarageRewards()
        {
            Init();
        }

        void Init()
        {
            // The bounds stay invisible and serve only for layout; their width is recalculated in
            // ScaleAndPlaceImage.
            bounds = new Sprite();

            bounds.Graphics.BeginFill(0xFF);
            bounds.Graphics.DrawRect(0, 0, 130, 40);
            bounds.Graphics.EndFill();
            bounds.Alpha = 0.3f;
            bounds.Visible = false;

            AddChild(bounds);

            _iconReward = new BitmapBase();
            AddChild(_iconReward);

            _quantityLabel = new TextBase();
            _quantityLabel.Name = "quantityLabel";
            _quantityLabel.Width = bounds.Width;
            _quantityLabel.FontName = "rajdhani_semibold";
            _quantityLabel.Align = TextFormatAlign.LEFT;
            _quantityLabel.Text = "OMG ORDER NAME";
            _quantityLabel.FontSize = 40;
            _quantityLabel.TextColor = 0xFFFFFF;
            AddChild(_quantityLabel);
        }

        public void SetContent(ITokenTableEntry data)
        {
            // Visibility is reset first, so a reused instance shows again once its token is no
            // longer at the cap.
            this.Visible = true;
            _iconReward.Img = data.Token.ProductionWheelIcon;
            _quantityLabel.Text = data.Amount.ToString();
            ScaleAndPlaceImage();

            // Only tokens whose MaxStorageAmount is above -1 are checked. For example, with a cap
            // of 10 and 10 held, the reward is hidden.
            if (data.Token.MaxStorageAmount > -1)
            {
                int tokenValue = GameDll.World.GetInventory().GetToken(data.Token);

                if (tokenValue >= data.Token.MaxStorageAmount)
                {
                    this.Visible = false;
                }
            }
        }
        private void ScaleAndPlaceImage()
        {
            // The icon is fixed at 40 pixels wide, and its height is scaled by the same factor.
            this._iconReward.Width = this._iconSize;
            this._iconReward.ScaleY = this._iconReward.ScaleX;

            this._quantityLabel.X = _iconReward.X + _iconReward.Width + 10;
            // The icon and the label are each centred vertically within the 40-pixel bounds
            // height.
            this._iconReward.Y = this.bounds.Height * 0.5f - _iconReward.Height * 0.5f;
            this._quantityLabel.Y = this.bounds.Height * 0.5f - _quantityLabel.TextHeight * 0.5f;
            // The bounds widen to cover the icon, the 10-pixel gap and the text. For example, an
            // icon at X 0 that is 40 wide puts the label at 50, and text 30 wide gives a width of
            // 80.
            this.bounds.Width = this._quantityLabel.X + _quantityLabel.TextWidth;
        }

    }
}
