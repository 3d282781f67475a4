/*
 * A translucent panel button with a centred, bottom-aligned label. Whenever it is added to the
 * stage, it becomes visible, anchors to the top left and drops its panel and text to a Y of 240.
 * It hides again when removed.
 */
using System;
using UserInterface.Animations;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.VFX;
using Game;
using Game.Online;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Bridges.PlayerProfile.VO;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using Ixtarex.Engine.Input;
using Ixtarex.Aspects;
using EngineOnline.Engine;

namespace UserInterface.Menus.HUD.Controls
{
	internal class VisitedPlayerTitleBar : ButtonBase
	{
		/// <summary>
		/// Null when the world's client is not a GameClientComponent, since the as cast does not
		/// throw.
		/// </summary>
		public GameClientComponent ClientComponent => Stage.World.GetClient() as GameClientComponent;

		internal string Category { get; set; } = string.Empty;

		public VisitedPlayerTitleBar()
		{
			m_bg = new BitmapBase(Assets.common.panel_bg);
			m_bg.Width = X_SIZE;
			m_bg.Height = Y_SIZE;
			m_bg.Alpha = 0.4f;
			// Index 0 puts the panel beneath anything else in mc_content.
			mc_content.AddChildAt(m_bg, 0);
			AddedToStage += OnAdded;
			RemovedFromStage += OnRemoved;
			// The text field takes the panel's size and position, so the label's alignment is
			// measured inside the panel.
			Textfield.Width = m_bg.Width;
			Textfield.Height = m_bg.Height;
			Textfield.X = m_bg.X;
			Textfield.Y = m_bg.Y;
			Textfield.FontSize = 50;
			Textfield.Align = TextFormatAlign.Center;
			Textfield.VAlign = TextFormatVAlign.Bottom;
		}
		private const float X_SIZE = 400;
		private const float Y_SIZE = 80;

		private BitmapBase m_bg;
		private string text_;

		private void OnAdded(object sender, EventArgs args)
		{
			Visible = true;
			Anchor(HorizontalAnchor.Left, 0f);
			Anchor(VerticalAnchor.Top, 0f);
			m_bg.Y = 240;
			// The text field moves with the panel so the label stays inside it.
			Textfield.Y = m_bg.Y;
		}


		public void SetEmpireName(string empireName)
		{
			// Name and LabelID both receive the same string.
			Name = LabelID = empireName;
		}

		private void OnRemoved(object sender, EventArgs args)
		{
			Visible = false;
		}
	}
}
