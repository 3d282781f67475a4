/*
 * Draws the 70-wide status column beside a specialization step: a checkmark for a completed entry,
 * or a stack of small squares, one for each task, showing which tasks are done. SetContent drives
 * everything. It stores the entry, hides all indicators, shows the one that matches the entry's
 * state, and then re-centers the visible content in the column. The lock icon is built and
 * centered like the checkmark, but SetContent leaves it hidden. Init must run before SetContent,
 * because SetContent uses the child objects that Init creates.
 */
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Animations;
using UserInterface.Controls;
using UserInterface.Menus.Specializations;
using System.Linq;
using Game.Progression;
using Ixtarex.Aspects;
using assets = UserInterface.Assets.specializations;

namespace UserInterface.Menus.Specializations
{
	[Ixtarex.Aspects.FastDataAccess]
	public class SpecializationStepProgress : Sprite
	{
		/* Fields and properties */

		#region View
		[FastField]
		private Sprite bounds;

		[FastField]
		private UserInterface.Controls.BitmapBase _checkMark;

		[FastField]
		private UserInterface.Controls.BitmapBase _lock;

		[FastField]
		private Sprite _checkBoxContainer;

		[FastField]
		private PlayerProgressionComponent.ITodo _data;

		#endregion

		#region Nitty Gritties

		[FastField]
		private float _height;
		#endregion

		/* Constructor */
		public SpecializationStepProgress(float height)
		{
			_height = height;
			Init();
		}

		/* Controls Init */
		private void Init()
		{
			bounds = new Sprite();
			bounds.Graphics.BeginFill(0x150707);
			bounds.Graphics.DrawRect(0,0, 70, _height);
			bounds.Graphics.EndFill();
			AddChild(bounds);

			_checkMark = new UserInterface.Controls.BitmapBase();
			_checkMark.Img = UserInterface.Assets.common.checkmark;
			AddChild(_checkMark);
			_checkMark.Width = bounds.Width - 10;
			// Copies the horizontal scale to the vertical one, so the icon keeps its aspect ratio
			// at 60 pixels wide.
			_checkMark.ScaleY = _checkMark.ScaleX;

			_lock = new UserInterface.Controls.BitmapBase();
			_lock.Img = UserInterface.Assets.common.icon_lock;
			AddChild(_lock);
			_lock.Width = bounds.Width - 10;
			_lock.ScaleY = _lock.ScaleX;

			_checkBoxContainer = new Sprite();
			AddChild(_checkBoxContainer);

			AlignAssets();
		}

		private void CreateCheckBoxes()
		{
			// Clears the squares from any earlier entry so they do not pile up when SetContent is
			// called again.
			_checkBoxContainer.RemoveAllChildren();

			if (_data.Progress == null)
			{
				return;
			}

			for(int i = 0; i < _data.Progress.Tasks.Count(); ++i)
			{
				UserInterface.Controls.BitmapBase checkBox = new UserInterface.Controls.BitmapBase();
				if (_data.Progress.Tasks.ElementAt(i).IsCompleted)
				{
					checkBox.Img = assets.square_completed;
				}
				else
				{
					checkBox.Img = assets.square_incomplete;
				}
				checkBox.Height = 25;
				checkBox.ScaleX = checkBox.ScaleY;
				_checkBoxContainer.AddChild(checkBox);

				// Stacks the squares downward with a 10-pixel gap: with three tasks they sit at Y
				// 0, 35 and 70, and the container ends up 95 high.
				checkBox.Y = (checkBox.Height + 10) * i;
			}
		}

		private void AlignAssets()
		{
			_checkMark.X = bounds.X + bounds.Width * 0.5f - _checkMark.Width * 0.5f;
			_checkMark.Y = bounds.Y + bounds.Height * 0.5f - _checkMark.Height * 0.5f;

			_lock.X = bounds.X + bounds.Width * 0.5f - _lock.Width * 0.5f;
			_lock.Y = bounds.Y + bounds.Height * 0.5f - _lock.Height * 0.5f;

			// Centers the container using its current size, so this has to run again after the
			// squares are rebuilt.
			_checkBoxContainer.X = bounds.X + bounds.Width * 0.5f - _checkBoxContainer.Width * 0.5f;
			_checkBoxContainer.Y = bounds.Y + bounds.Height * 0.5f - _checkBoxContainer.Height * 0.5f;
		}

		public void SetContent(PlayerProgressionComponent.ITodo data)
		{
			_data = data;

			// Everything starts hidden, so a state not listed below shows an empty column.
			_checkMark.Visible = false;
			_lock.Visible = false;
			_checkBoxContainer.Visible = false;

			switch (data.State)
			{
				case PlayerProgressionComponent.ETodoState.NotStarted:
				case PlayerProgressionComponent.ETodoState.Started:
				case PlayerProgressionComponent.ETodoState.ProgressUpdated:
					CreateCheckBoxes();
					_checkBoxContainer.Visible = true;
					break;
				case PlayerProgressionComponent.ETodoState.Completed:
					_checkMark.Visible = true;
					break;
			}

			// Re-centers the content because the rebuilt squares may have changed the container's
			// size.
			AlignAssets();
		}
	}
}
