/*
 * Displays one race chapter as a tile: an image centred in the tile and scaled to its height, with
 * the chapter ID as centred text near the bottom. Init builds the children in the constructor
 * using the static ItemWidth, so ItemWidth must be set before any view is created. SetContent then
 * fills them from a RaceChapter.
 */
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Menus.Racing;

public class RaceChapterView : ContainerControl
{
	public static float ItemWidth;

	private BitmapBase _chapterImage;

	private TextBase _chapterName;

	public RaceChapter Data;

	public RaceChapterView()
	{
		Init();
	}

	public void SetContent(RaceChapter chapter)
	{
		Data = chapter;
		// The image is sized to the tile height minus 40, and ScaleX copies ScaleY to keep its
		// aspect ratio; with a 200-high tile it is 160 high at Y 100 - 80 = 20.
		_chapterImage.Img = chapter.ChapterImagePath;
		((DisplayObject)_chapterImage).Height = base.AnchorBounds.Height - 40f;
		((DisplayObject)_chapterImage).ScaleX = ((DisplayObject)_chapterImage).ScaleY;
		((DisplayObject)_chapterImage).X = base.AnchorBounds.Width * 0.5f - ((DisplayObject)_chapterImage).Width * 0.5f;
		((DisplayObject)_chapterImage).Y = base.AnchorBounds.Height * 0.5f - ((DisplayObject)_chapterImage).Height * 0.5f;
		((Textfield)_chapterName).Text = chapter.RaceChapterID;
	}

	private void Init()
	{
		base.AnchorBounds = new Rectangle(0f, 0f, ItemWidth, 200f);
		_chapterImage = new BitmapBase();
		base.AddChild(_chapterImage);
		_chapterName = new TextBase();
		((Textfield)_chapterName).FontName = "rajdhani_semibold";
		((Textfield)_chapterName).TextColor = 3814706u;
		((DisplayObject)_chapterName).Name = "_carName";
		((Textfield)_chapterName).VAlign = TextFormatVAlign.Bottom;
		((Textfield)_chapterName).Align = TextFormatAlign.Center;
		((DisplayObject)_chapterName).Width = base.AnchorBounds.Width;
		((Textfield)_chapterName).FontSize = 65;
		((DisplayObject)_chapterName).Height = 75f;
		((Textfield)_chapterName).AntiSpillType = AntiSpillType.None;
		// The text is set before the Y position is computed, because that position depends on
		// TextHeight.
		_chapterName.HtmlText = "X300";
		base.AddChild(_chapterName);
		((DisplayObject)_chapterName).Y = base.AnchorBounds.Height - ((Textfield)_chapterName).TextHeight - 20f;
	}
}
