/*
 * Draws one row of a clan competition task log: a nine-slice background 650 wide and 50 high, a 50
 * by 50 icon, and text fields for the description, the points and a success or failure label. The
 * constructor builds and places every child once. The row stays empty until a TaskVO is assigned
 * through VO, whose setter fills the icon and texts via SetData. The IFastAccess members read and
 * write the same fields by integer token. GetTaskLogEntryFastToken maps field names to those
 * tokens and hands names it does not know to Sprite one level up.
 */
using System.Collections.Generic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Bridges.ClanCompetition;
using UserInterface.Controls;

namespace UserInterface.Menus.ClanCompetition;

public class TaskLogEntry : Sprite, IFastAccess
{
	private NineSliceSprite mc_background;

	private BitmapBase mc_icon;

	private TextBase tf_description;

	private TextBase tf_points;

	private TextBase tf_result;

	/// <summary>
	/// Row data, read only by SetData, so writing it directly (fast token 6) leaves the displayed
	/// texts stale until VO is set again.
	/// </summary>
	private TaskVO _taskVO;

	/// <summary>
	/// Name-to-token table, built on the first lookup and shared by all instances.
	/// </summary>
	private static Dictionary<FastTokenKey, int> __FastAccessMap;

	public TaskVO VO
	{
		get
		{
			return _taskVO;
		}
		set
		{
			// SetData dereferences this value at once, so assigning a null TaskVO throws
			// NullReferenceException.
			_taskVO = value;
			SetData();
		}
	}

	public TaskLogEntry()
	{
		Init();
	}

	private void Init()
	{
		// The background is created 650 wide, and each text field below copies that width, so all
		// three fields span the whole row.
		mc_background = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.notification.cartouche, 650f, 50f, 0f, 0f, 0f, 0f);
		((DisplayObject)mc_background).Name = "mc_background";
		AddChild(mc_background);
		mc_icon = new BitmapBase();
		((DisplayObject)mc_icon).Name = "mc_icon";
		AddChild(mc_icon);
		tf_description = new TextBase();
		((DisplayObject)tf_description).Name = "tf_description";
		AddChild(tf_description);
		((Textfield)tf_description).FontName = "rajdhani_semibold";
		((Textfield)tf_description).FontSize = 30;
		((Textfield)tf_description).TextColor = 15396086u;
		((DisplayObject)tf_description).Width = ((DisplayObject)mc_background).Width;
		((Textfield)tf_description).Align = TextFormatAlign.Left;
		((Textfield)tf_description).VAlign = TextFormatVAlign.Middle;
		tf_points = new TextBase();
		((DisplayObject)tf_points).Name = "tf_points";
		AddChild(tf_points);
		((Textfield)tf_points).FontName = "rajdhani_semibold";
		((Textfield)tf_points).FontSize = 30;
		((Textfield)tf_points).TextColor = 15396086u;
		((DisplayObject)tf_points).Width = ((DisplayObject)mc_background).Width;
		((Textfield)tf_points).Align = TextFormatAlign.Center;
		((Textfield)tf_points).VAlign = TextFormatVAlign.Middle;
		tf_result = new TextBase();
		((DisplayObject)tf_result).Name = "tf_result";
		AddChild(tf_result);
		((Textfield)tf_result).FontName = "rajdhani_semibold";
		((Textfield)tf_result).FontSize = 30;
		((DisplayObject)tf_result).Width = ((DisplayObject)mc_background).Width;
		((Textfield)tf_result).Align = TextFormatAlign.Center;
		((Textfield)tf_result).VAlign = TextFormatVAlign.Middle;
		AlignAssets();
	}

	private void AlignAssets()
	{
		((DisplayObject)tf_result).X = 0f;
		((DisplayObject)tf_result).Y = 0f;
		((DisplayObject)tf_description).X = 70f;
		((DisplayObject)tf_description).Y = 0f;
		((DisplayObject)tf_points).X = 0f;
		((DisplayObject)tf_points).Y = 0f;
	}

	/// <summary>
	/// Copies every shown value from _taskVO: the icon, points as '#' plus the number (Points 120
	/// shows '#120'), the description, and a localized success or failure key whose text color also
	/// follows HasCompleted.
	/// </summary>
	private void SetData()
	{
		mc_icon.Img = _taskVO.Image;
		// Runs after Img is assigned, so the new image is forced back to 50 by 50 at the origin
		// whatever its own size.
		ScaleImage();
		((Textfield)tf_result).TextColor = (uint)(_taskVO.HasCompleted ? 16768374 : 16711680);
		((Textfield)tf_points).Text = string.Format("#{0}", _taskVO.Points);
		((Textfield)tf_description).Text = _taskVO.Description;
		((Textfield)tf_result).Text = (_taskVO.HasCompleted ? "competition.SUCCESS" : "competition.FAILURE").LocString(false);
	}

	private void ScaleImage()
	{
		((DisplayObject)mc_icon).Width = 50f;
		((DisplayObject)mc_icon).Height = 50f;
		((DisplayObject)mc_icon).X = 0f;
		((DisplayObject)mc_icon).Y = 0f;
	}

	void IFastAccess.SetFastValue(int token, int level, object value)
	{
		// Level counts inheritance steps: 0 means a field of this class, and anything higher is
		// passed to Sprite with one level removed.
		if (level != 0)
		{
			base.SetFastValueAtLevel(token, level - 1, value);
			return;
		}
		switch (token)
		{
		case 1:
			mc_background = (NineSliceSprite)value;
			break;
		case 2:
			mc_icon = (BitmapBase)value;
			break;
		case 3:
			tf_description = (TextBase)value;
			break;
		case 4:
			tf_points = (TextBase)value;
			break;
		case 5:
			tf_result = (TextBase)value;
			break;
		case 6:
			_taskVO = (TaskVO)value;
			break;
		// Token 7 goes through the VO setter, so unlike token 6 it also redraws the row.
		case 7:
			VO = (TaskVO)value;
			break;
		default:
			throw new FastAccessException(token);
		}
	}

	object IFastAccess.GetFastValue(int token, int level)
	{
		if (level != 0)
		{
			return base.GetFastValueAtLevel(token, level - 1);
		}
		return token switch
		{
			1 => mc_background, 
			2 => mc_icon, 
			3 => tf_description, 
			4 => tf_points, 
			5 => tf_result, 
			6 => _taskVO, 
			7 => VO, 
			_ => throw new FastAccessException(token), 
		};
	}

	protected static int GetTaskLogEntryFastToken(FastTokenKey fastTokenKey, int level)
	{
		// The lock keeps two threads from building the map at the same time or reading it while it
		// is being built.
		lock (typeof(TaskLogEntry))
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(7)
				{
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.TaskLogEntry", "mc_background")] = 1,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.TaskLogEntry", "mc_icon")] = 2,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.TaskLogEntry", "tf_description")] = 3,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.TaskLogEntry", "tf_points")] = 4,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.TaskLogEntry", "tf_result")] = 5,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.TaskLogEntry", "_taskVO")] = 6,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.TaskLogEntry", "VO")] = 7
				};
			}
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out var value))
			{
				// Names not declared here are looked up in Sprite with the level raised by one.
				value = Sprite.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				// The level is stored from bit 24 up, so 'tf_points' asked at level 2 returns 4 |
				// (2 << 24) = 33554436.
				value |= level << 24;
			}
			return value;
		}
	}
}
