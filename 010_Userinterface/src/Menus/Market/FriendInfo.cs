/*
 * Shows one friend as a 170 by 200 card: a portrait, a level badge over its lower-right corner and
 * a centered name near the bottom. Init builds and sizes the children, then AlignAssets positions
 * them from those sizes. SetContent later fills in the name, level and portrait, and re-places the
 * name because its text height can change.
 */
namespace UserInterface.Menus.Market
{
    using Game.Utils;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI;
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Controls;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;

    /// <summary>
    /// Card control whose children are created once in the constructor and only updated by
    /// SetContent afterwards.
    /// </summary>
    [Aspect]
    public class FriendInfo : ContainerControl
    {
        private BitmapBase _friendLevelBG;
        private TextBase _friendLevel;
        private BitmapBase _friendImage;
        private TextBase _friendName;

        public FriendInfo()
        {
            this.Init();
        }

        public void SetContent(string name, int level, string avatar)
        {
            LocalizationComponent localizationComponent = this.Stage.World.GetGlobalComponent<LocalizationComponent>();
            // An empty or null name falls back to the localized default empire name.
            // ApplyIdealFont is applied to the shown text.
            _friendName.Text = localizationComponent.ApplyIdealFont((string.IsNullOrEmpty(name) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : name));
            // The name's width equals the card width of 170, so X works out to 85 - 85 = 0 and
            // alignment comes from centered text.
            _friendName.X = this.AnchorBounds.Width * 0.5f - _friendName.Width * 0.5f;
            // With a TextHeight of 40 this gives 0 + 200 - 40 + 20 = 180.
            _friendName.Y = this.AnchorBounds.Y + this.AnchorBounds.Height - _friendName.TextHeight + 20;
            _friendLevel.Text = level.ToString();

            // A null or empty avatar, or the literal "none", keeps the current portrait, which is
            // the generic friend image set in Init.
            if (!string.IsNullOrEmpty(avatar) && avatar != "none")
            {
                _friendImage.Img = "";
                _friendImage.Img = avatar;
            }
        }

        private void Init()
        {
            this.AnchorBounds = new Rectangle(0.0f, 0.0f, 170.0f, 200.0f);
            _friendImage = new BitmapBase();
            this.AddChild(_friendImage);
            _friendLevelBG = new BitmapBase();
            _friendLevelBG.Img = UserInterface.Assets.Hud.icn_lvl;
            _friendLevelBG.Width = 70;
            // Copying the X scale keeps the badge's aspect ratio after its width is forced to 70.
            _friendLevelBG.ScaleY = _friendLevelBG.ScaleX;
            this.AddChild(_friendLevelBG);
            _friendName = new TextBase();
            _friendName.Name = "_friendName";
            _friendName.Width = this.AnchorBounds.Width;
            _friendName.FontName = "rajdhani_semibold";
            _friendName.Align = TextFormatAlign.Center;
            _friendName.AntiSpillType = AntiSpillType.None;
            _friendName.TextColor = 0x021427;
            _friendName.Text = "BRUH";
            _friendName.FontSize = 40;
            this.AddChild(_friendName);
            _friendLevel = new TextBase();
            _friendLevel.Name = "_friendLevel";
            _friendLevel.Width = 54;
            _friendLevel.FontName = "rajdhani_semibold";
            _friendLevel.Align = TextFormatAlign.Center;
            _friendLevel.TextColor = 0xffffff;
            _friendLevel.Text = "99";
            _friendLevel.FontSize = 40;
            this.AddChild(_friendLevel);
            _friendImage.Img = UserInterface.Assets.friends.img_friend_generic;
            _friendImage.Height = 140;
            // Matches the X scale to the Y scale so the portrait keeps its aspect ratio at a
            // height of 140.
            _friendImage.ScaleX = _friendImage.ScaleY;
            // Must come after every size above is set, because all positions are derived from the
            // children's Width, Height and TextHeight.
            this.AlignAssets();
        }

        private void AlignAssets()
        {
            // Centers the portrait in the card; for a height of 140, Y = 0 + 100 - 70 = 30.
            _friendImage.X = this.AnchorBounds.X + this.AnchorBounds.Width * 0.5f - _friendImage.Width * 0.5f;
            _friendImage.Y = this.AnchorBounds.Y + this.AnchorBounds.Height * 0.5f - _friendImage.Height * 0.5f;
            // Puts the badge's center 15 left of the portrait's right edge and 40 above its
            // bottom, so it overlaps the corner.
            _friendLevelBG.X = _friendImage.X + _friendImage.Width - _friendLevelBG.Width * 0.5f - 15;
            _friendLevelBG.Y = _friendImage.Y + _friendImage.Height - _friendLevelBG.Height * 0.5f - 40;
            // Centers the level number inside the badge.
            _friendLevel.X = _friendLevelBG.X + _friendLevelBG.Width * 0.5f - _friendLevel.Width * 0.5f;
            _friendLevel.Y = _friendLevelBG.Y + _friendLevelBG.Height * 0.5f - _friendLevel.TextHeight * 0.5f;
            _friendName.X = this.AnchorBounds.Width * 0.5f - _friendName.Width * 0.5f;
            _friendName.Y = this.AnchorBounds.Y + this.AnchorBounds.Height - _friendName.TextHeight + 10;
        }
    }
}
