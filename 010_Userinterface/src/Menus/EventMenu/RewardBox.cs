/*
 * Lays out reward entries from a token table inside a fixed 500 by 400 box. The constructor only
 * hooks the stage-added event, and Init then builds two half-height rows and one full-height solo
 * container, each driven by a horizontally centered layout. SetContent clears all three containers
 * and then places either a single entry alone and vertically centered, or several entries split by
 * type into the two rows. SetContent depends on Init having run first, because the containers stay
 * null until the box reaches the stage.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Game.Utils.TokenTables;
using System.Linq;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Data;

namespace UserInterface.Menus.EventMenu
{
	public class RewardBox : ContainerControl
  {
    private ITokenTable _data;
    private ContainerControl _solo;
    private ContainerControl _row1;
    private ContainerControl _row2;
    private HorizontalLayout _layourSolo;
    private HorizontalLayout _layourRow1;
    private HorizontalLayout _layourRow2;

    public RewardBox()
    {
        // Building the containers waits until the box is added to the stage, where Init does it.
        AddedToStage += Init;
    }

    public void SetContent(ITokenTable data)
    {
        _data = data;

        // The rows and the solo container are all cleared here before new items are added.
        _row1.RemoveAllChildren();
        _row2.RemoveAllChildren();
        _solo.RemoveAllChildren();

        // A single entry goes to the full-height solo container; any other count splits entries by
        // type, so two tokens and one currency give two items in row one and one in row two, and
        // zero entries leave everything empty.
        if (_data.Count == 1)
        {
            ITokenTableEntry entry = _data.ElementAt(0);
            ContainerControl temp;
            if (entry.Token.Type != Token.EType.Currency)
            {
                temp = new TokenProgReward() as ContainerControl;
                (temp as TokenProgReward).SetContent(entry);
                _solo.AddChild(temp);
            }
            else
            {
                temp = new CurrencyProgReward() as ContainerControl;
                (temp as CurrencyProgReward).SetContent(entry);
                _solo.AddChild(temp);
            }
            // Centers the lone item vertically: with a solo height of 400 and an item 100 high, Y
            // = 200 - 50 = 150.
            temp.Y = _solo.AnchorBounds.Height * 0.5f - temp.AnchorBounds.Height * 0.5f;
        }
        else
        {
            for (int i = 0; i < _data.Count; i++)
            {
                var entry = _data.ElementAt(i);
                if (entry.Token.Type != Token.EType.Currency)
                {
                    TokenProgReward temp = new TokenProgReward();
                    temp.SetContent(_data.ElementAt(i));
                    _row1.AddChild(temp);
                }
                else
                {
                    CurrencyProgReward temp = new CurrencyProgReward();
                    temp.SetContent(_data.ElementAt(i));
                    _row2.AddChild(temp);
                }
            }
        }

        // All three layouts are refreshed, including empty ones, so the horizontal centering
        // reflects the new children.
        _layourRow1.UpdateLayout();
        _layourRow2.UpdateLayout();
        _layourSolo.UpdateLayout();
    }

    private void Init(object sender, EventArgs e)
    {
        // Built once; a box added to the stage again keeps its rows.
        if (_row1 != null)
            return;
        AnchorBounds = new Rectangle(0f, 0f, 500f, 400f);

        _row1 = new ContainerControl();
        _row1.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height * 0.5f);
        AddChild(_row1);

        _layourRow1 = new HorizontalLayout();
        _layourRow1.HAnchor = HorizontalAnchor.CENTER;
        _layourRow1.Container = _row1;

        _row2 = new ContainerControl();
        _row2.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height * 0.5f);
        AddChild(_row2);
        // Row two starts 25 below row one, which is 200 high in the 400-high box, so it sits at Y
        // = 225.
        _row2.Y = _row1.AnchorBounds.Height + 25;

        _layourRow2 = new HorizontalLayout();
        _layourRow2.HAnchor = HorizontalAnchor.CENTER;
        _layourRow2.Container = _row2;

        _solo = new ContainerControl();
        _solo.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
        AddChild(_solo);

        _layourSolo = new HorizontalLayout();
        _layourSolo.HAnchor = HorizontalAnchor.CENTER;
        // Only the solo layout also centers vertically, complementing the manual Y placement in
        // SetContent.
        _layourSolo.VAnchor = VerticalAnchor.CENTER;
        _layourSolo.Container = _solo;
    }
  }
}
