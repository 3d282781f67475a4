/*
 * A clickable, tooltip-capable button that shows a level-up reward as an icon with a label. The
 * constructor builds a hidden white background, an icon loader and a right-aligned text field.
 * SetData then fills them from one level-up record.
 */
using Game.Components.PlayerProfile;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components.Info;
using UserInterface.Controls;

namespace UserInterface.Menus.PlayerLevel
{
    class LevelUpItem : ButtonBase, IToolTippable
    {
        Sprite mc_bg;
        ImageLoaderBase mc_icon;
        TextBase txt_info;

        PlayerProfileComponent.ILevelUpInfo _data;
        public PlayerProfileComponent.ILevelUpInfo Data
        {
            get { return _data; }
        }

        #region IToolTippable Members

        public IToolTipData TooltipData { get; set; }
        #endregion

        public LevelUpItem()
        {
            // The 250 by 225 white rectangle is created invisible, but the text field's position
            // below is still measured from it.
            mc_bg = new Ixtarex.Engine.UI.Flash.Display.Sprite();
            mc_bg.Name = "mc_bg";
            mc_bg.Graphics.BeginFill(0xFFFFFF);
            mc_bg.Graphics.DrawRect(0, 0, 250, 225);
            mc_bg.Graphics.EndFill();
            mc_bg.Visible = false;
            mc_content.AddChild(mc_bg);

            mc_icon = new ImageLoaderBase(225, 225);
            mc_icon.Name = "mc_icon";
            mc_content.AddChild(mc_icon);

            txt_info = new TextBase();
            txt_info.Name = "txt_info";
            txt_info.FontSize = 45;
            txt_info.Filters = new Ixtarex.Engine.UI.Flash.Filters.Filter[] { new Ixtarex.Engine.UI.Flash.Filters.DropShadowFilter(4, 0.7853982f, 1, false) };
            txt_info.Width = 150;
            txt_info.Align = TextFormatAlign.RIGHT;
            txt_info.VAlign = TextFormatVAlign.CENTER;
            // The label's right edge lines up with the background's right edge: 150 wide against
            // 250 puts it 100 past mc_bg.X.
            txt_info.X = mc_bg.X + mc_bg.Width - txt_info.Width;
            txt_info.Y = 125;
            mc_content.AddChild(txt_info);
        }

        /// <summary>
        /// Keeps the record for Data, starts loading its image and labels it "NEW!" for new rewards
        /// or "+Amount" otherwise, e.g. "+3". A null record is stored before the first member
        /// access throws.
        /// </summary>
        public void SetData(PlayerProfileComponent.ILevelUpInfo uVO)
        {
            _data = uVO;
            mc_icon.FullImagePath = uVO.Image;
            txt_info.Text = uVO.IsNew ? "NEW!" : string.Format("+{0}", uVO.Amount);

        }
    }
}
