/*
 * Shows fading debug text on screen, either as one shared banner or as a label that follows a game
 * object's projected screen position. A lazily created singleton container holds a sprite layer
 * for these messages, and removing the container from the stage clears the singleton.
 * showTimedMessage adds the text and starts a tween that fades it out after a delay. When the
 * tween completes, the text is removed and its tween entry is dropped. ObjectToDisplay pairs a
 * display object with a 2D or 3D position plus optional update hooks, leaving the other position
 * zeroed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

using Game.Components;
using Game.Components.DebugUtilities;

using UserInterface.Controls;
using UserInterface.Utilities;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI;
using Game.Utils;
using Ixtarex.Engine.UI.Animation.Easing;

using Quaternion = Ixtarex.Engine.Quaternion;
using StringBuilder = System.Text.StringBuilder;
using Boolean = System.Boolean;

namespace UserInterface.Menus.Debug
{
	struct ObjectToDisplay
	{
		public DisplayObject DplObject { get; private set; }
		public DebugComponent.ValueToUpdate ValueToUpdate { get; private set; }
		public GameObject GameObjectToFollow { get; private set; }
		public Vector2 Pos2D { get; private set; }
		public Vector3 Pos3D { get; private set; }
		public DebugComponent.TypeElement TypeElement { get; private set; }
		public DebugComponent.IDebugHudText DbgInterface { get; }

		/// <summary>
		/// Pos2D is zeroed here and the 2D overload zeroes Pos3D, so which position is meaningful
		/// depends on the constructor used.
		/// </summary>
		public ObjectToDisplay(DebugComponent.TypeElement typeElement, DisplayObject dplObject, Vector3 pos3D, GameObject gameObjectToFollow, DebugComponent.ValueToUpdate valueToUpdate = null, DebugComponent.IDebugHudText dbgInterface = null)
		{
			DplObject = dplObject;
			GameObjectToFollow = gameObjectToFollow;
			Pos3D = pos3D;
			Pos2D = Vector2.Zero;
			ValueToUpdate = valueToUpdate;
			TypeElement = typeElement;
			DbgInterface = dbgInterface;
		}

		public ObjectToDisplay(DebugComponent.TypeElement typeElement, DisplayObject dplObject, Vector2 pos2D, GameObject gameObjectToFollow, DebugComponent.ValueToUpdate valueToUpdate = null, DebugComponent.IDebugHudText dbgInterface = null)
		{
			DplObject = dplObject;
			GameObjectToFollow = gameObjectToFollow;
			Pos3D = Vector3.Zero;
			Pos2D = pos2D;
			ValueToUpdate = valueToUpdate;
			TypeElement = typeElement;
			DbgInterface = dbgInterface;
		}
	}


	class DebugDisplayUtils : DisplayObjectContainer
	{
		public static DebugDisplayUtils hooks = null;

		/// <summary>
		/// Builds the instance on first access, and builds a fresh one after
		/// DebugDisplayUtils_RemovedFromStage clears the field.
		/// </summary>
		public static DebugDisplayUtils Hooks
		{
			get
			{
				if (hooks == null)
					hooks = new DebugDisplayUtils();

				return hooks;
			}
		}

		private TextBase txt_timedMessage;
		private Sprite onScreenDisplays;

		/// <summary>
		/// Holds the shared banner's current tween; the completion callback compares against it to
		/// ignore superseded tweens.
		/// </summary>
		private TweenLite msgTween;

		private List<TextBase> txt_timedMessages = new List<TextBase>();

		private DebugDisplayUtils()
		{
			this.Name = "Debug Displays";

			
			txt_timedMessage = new TextBase();
			txt_timedMessage.Align = TextFormatAlign.CENTER;
			txt_timedMessage.UseDefaultShadow = true;
			txt_timedMessage.FontSize = 100;
			txt_timedMessage.Text = "";

			onScreenDisplays = new Sprite();
			AddChild(onScreenDisplays);

			AddedToStage += DebugDisplayUtils_AddedToStage;
			RemovedFromStage += DebugDisplayUtils_RemovedFromStage;
		}

		void DebugDisplayUtils_AddedToStage(object sender, EventArgs e)
		{
			txt_timedMessage.Width = Stage.LocalViewport.Width;
			// A 1024-wide viewport gives a 1024-wide centered text box starting at X 256.
			txt_timedMessage.X = Stage.LocalViewport.Width / 4;
			txt_timedMessage.Y = 120;
			txt_timedMessage.Text = "";
		}

		void DebugDisplayUtils_RemovedFromStage(object sender, EventArgs e)
		{
			hooks = null;
		}


		/// <summary>
		/// Holds the active fade tween for each followed object; an entry is removed when its tween
		/// completes.
		/// </summary>
		Dictionary<GameObject, ITween> textTweens = new Dictionary<GameObject, ITween>();

		/// <summary>
		/// Projects the object's world position to screen space using the global viewport size and
		/// divides by the parent's absolute scale to get local coordinates. It then centres the
		/// follower on that point and lifts it 180 units. It does nothing if the parent is off
		/// stage, the object is null or disposed, or the follower is null.
		/// </summary>
		static void MatchPosition(DisplayObject parent, GameObject go, DisplayObject follower)
		{
			if (parent?.Stage != null && go != null && !go.IsDisposed() && follower != null)
			{
				Vector2 based = new Vector2(parent.Stage.GlobalViewportSize.X, parent.Stage.GlobalViewportSize.Y);
				Vector2 static_positions = parent.Stage.World.MainCamera.WorldToScreen(go.WorldPosition, based);
				static_positions.X = static_positions.X / parent.AbsoluteScale.X;
				static_positions.Y = static_positions.Y / parent.AbsoluteScale.Y;
				var ligthBombX = static_positions.X - follower.Width / 2;
				var ligthBombY = static_positions.Y - follower.Height / 2;
				follower.X = ligthBombX;
				follower.Y = ligthBombY - 180;
			}
		}

		static TextBase CreateTextMessage(DisplayObject parent)
		{
			TextBase msg = new TextBase();
			msg.Align = TextFormatAlign.CENTER;
			msg.UseDefaultShadow = true;
			msg.FontSize = 60;
			// Falls back to a 1024-wide layout when the container is not on stage yet.
			msg.Width = parent.Stage == null ? 1024 : parent.Stage.LocalViewport.Width;
			msg.X = parent.Stage == null ? 1024 / 4 : parent.Stage.LocalViewport.Width / 4;
			msg.Y = 120;
			msg.Text = "";

			return msg;
		}

		public void showTimedMessage(string message, uint color = 0xFFFFFFu, int duration = 3000, GameObject go = null)
		{
			// Brings the message layer above this container's other children.
			this.SetChildIndex(onScreenDisplays, NumChildren - 1);

			bool bUseStaticElems = go == null;
			TextBase msg = bUseStaticElems ? txt_timedMessage : CreateTextMessage(this);


			if (!bUseStaticElems)
			{
				MatchPosition(this, go, msg);
			}

			onScreenDisplays.AddChild(msg);
			msg.TextColor = color;
			msg.Text = message.LocString();
			msg.Alpha = 1;
			msg.Visible = true;

			TweenDelegate deleCallback = delegate (ITween pTween, object param)
			{
				MatchPosition(this, go, msg);
			};

			TweenDelegate deleCallbackComplete = delegate (ITween pTween, object param)
			{
				// A late completion from an older banner tween no longer matches msgTween, so it
				// cannot hide the newer message.
				if (bUseStaticElems && msgTween != pTween)
					return;

				msg.Visible = false;
				onScreenDisplays.RemoveChild(msg);

				// The callback only knows the tween, so the lookup is by value; with no match the
				// default pair has a null key and nothing is removed.
				KeyValuePair<GameObject, ITween> entry = textTweens.FirstOrDefault(kvp => kvp.Value == pTween);

				if (entry.Key != null)
				{
					textTweens.Remove(entry.Key);
				}
			};

			ITween oldTween = null;

			// The previous tween for the same target is detached before being marked complete, so
			// its callback does not match and returns early.
			if (bUseStaticElems)
			{
				oldTween = msgTween;
				msgTween = null;
			}
			else
			{
				if (textTweens.ContainsKey(go))
				{
					oldTween = textTweens[go];
					textTweens[go] = null;
				}
			}

			if (oldTween != null)
			{
				oldTween.IsComplete = true;
			}

			// Every per-object tween, including those for other objects, is ended before the new
			// message starts.
			foreach (KeyValuePair<GameObject, ITween> kvp in textTweens)
			{
				TweenLite tweenLite = kvp.Value as TweenLite;

				if (tweenLite != null)
					tweenLite.IsComplete = true;
			}

			// Alpha fades to nearly zero after a delay of 1000; OnUpdate keeps a followed label on
			// its object throughout.
			var tlaTween = new TweenLiteArgs
			{
				Delay = 1000,
				Alpha = 0.00001f,
				Ease = Exponential.EaseIn,
				OnUpdate = deleCallback,
				OnComplete = deleCallbackComplete
			};

			TweenLite tween = TweenLite.To(msg, duration, tlaTween);

			// Stores the tween so the next call for the same target can cancel it.
			if (bUseStaticElems)
			{
				msgTween = tween;
			}
			else
			{
				textTweens[go] = tween;
			}
		}
	}
}
