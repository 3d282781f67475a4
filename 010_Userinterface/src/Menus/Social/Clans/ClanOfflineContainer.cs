/*
 * Shows an offline panel in place of another display object and offers a retry. Show stores the
 * content to hide and a button whose click performs the retry, then swaps visibility. A click on
 * RetryButton swaps visibility back and forwards the click to that stored button. The IFastAccess
 * members read and write the three fields by integer token, and the static lookup maps field names
 * to those tokens.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using Game.Social;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using Game.Utils;
using UserInterface.Utilities;
using UserInterface.Managers;
using UserInterface.Widgets;
using Ixtarex.Aspects;

#endregion

namespace UserInterface.Menus.Social.Clans
{
	[UIAsset("Menus/UITemplates/menu/clans/clans_offline_container.ui")]
	public class ClanOfflineContainer : ContainerControl, IFastAccess
	{
		#region Public properties

		[Category("Sprites")]
		public FancyButtonAnimated RetryButton { get; set; }

		#endregion

		#region Constructor

		public ClanOfflineContainer()
		{
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		#endregion

		#region Listeners

		/// <summary>
		/// The handler detaches itself first, so the label and click wiring happen only on the
		/// first add to the stage.
		/// </summary>
		private void OnAddedToStage(object sender, EventArgs e)
		{
			AddedToStage -= OnAddedToStage;

			if (RetryButton != null)
			{
				RetryButton.Label.Text = "menu.RETRY_BUTTON".LocString().ToLocalUpper();
				RetryButton.onClick += OnRetryButtonClicked;
			}
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			RemovedFromStage -= OnRemovedFromStage;

			if (RetryButton != null)
				RetryButton.onClick -= OnRetryButtonClicked;
		}

		#endregion

		#region Buttons Listeners

		private DisplayObject _content;
		private FancyButton _retryAction;

		/// <summary>
		/// Needs a prior Show call, because _content is dereferenced without a check; a null stored
		/// button only skips the forwarded click.
		/// </summary>
		private void OnRetryButtonClicked()
		{
			Visible = false;
			_content.Visible = true;
			_retryAction?.InvokeClick();
		}

		public void Show(DisplayObject content, FancyButton retryAction)
		{
			_content = content;
			_retryAction = retryAction;

			Visible = true;
			_content.Visible = false;
		}

		#endregion
		#region IFastAccess

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Level counts how many class levels up the token belongs: a nonzero level is passed on
		/// with one less, and only level 0 is matched against tokens 1 to 3.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				this .SetFastValueAtLevel(token, level - 1, value);
			else switch(token)
			{
				case 1:
					_content = (DisplayObject)value;
					break;

				case 2:
					_retryAction = (FancyButton)value;
					break;

				case 3:
					RetryButton = (FancyButtonAnimated)value;
					break;

				default :
					throw new FastAccessException(token);
			}
		}
		object IFastAccess.GetFastValue(int token, int level)
		{
			object returnObject;
			if (level != 0)
				returnObject = this .GetFastValueAtLevel(token, level - 1);
			else switch(token)
			{
				case 1:
					returnObject = _content;
					break;

				case 2:
					returnObject = _retryAction;
					break;

				case 3:
					returnObject = RetryButton;
					break;

				default :
					throw new FastAccessException(token);
			}

			return returnObject;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected new static int GetClanOfflineContainerFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (ClanOfflineContainer.__FastAccessMap == null)
				ClanOfflineContainer.__FastAccessMap = new Dictionary<FastTokenKey, int>(3)
				{
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanOfflineContainer", "_content")] = 1,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanOfflineContainer", "_retryAction")] = 2,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanOfflineContainer", "RetryButton")] = 3
				};

			int fastToken;
			// A name found here comes back with its level in bits 24 and up, e.g. RetryButton at
			// level 2 gives 3 | (2 << 24) = 33554435; an unknown name is looked up on
			// ContainerControl one level higher.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastToken))
				fastToken = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				fastToken |= (level << 24);

			return fastToken;
		}

		#endregion
	}
}
