/*
 * Shows a tutorial notification taken from the Notifications data table and can hold the sequence
 * until the prompt is resolved. The Tutorial and Data properties, or a value linked to the Data
 * pin, select a row. The row's type picks the Utils call that displays it, and its ids supply the
 * title, message, character and image. For most types the task returned by that call is kept in
 * completion, so Run reports pending and finishes on a later run once the task is done. The cancel
 * input or OnStop can resolve the task early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EngineOnline.Engine;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Data;
using Game.Data.Tutorial;
using Game.Social;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Connection = Ixtarex.Sequences.Connection;

namespace Game.Sequence.Tutorial.Util
{
	[SequenceBlock("Notification", "Tutorial/Utils")]
	public class SimpleNotification : UtilBlock
	{
		[BlockProperty("Tutorial", true, true, "@AssociatedTutorialID", -1, true, false, false), Choice("Tutorial_Choice")]
		public string Tutorial { get; set; } = string.Empty;

		[BlockProperty("Data", true, true, "@TutorialStep when Tutorial is set or the String to display (or a localized string id)", -1, true, false, false), Choice("TutorialSteps_Choice")]
		public string Data { get; set; } = string.Empty;

		/// <summary>
		/// Rows of the notification table that belong to the selected Tutorial id; null rows are
		/// skipped, and the editor's step list is built from these rows.
		/// </summary>
		private IEnumerable<Notification> DataEntries => Game.Data.Tutorial.Notifications.Table.Where(t => t != null && t.AssociatedTutorialID == Tutorial);
		private Notification dataEntry_;
		/// <summary>
		/// Looks up the row whose Id matches GetData(context) and caches the first hit in
		/// dataEntry_, so every later call returns that row whatever context is passed; a miss
		/// returns null and is looked up again on the next call.
		/// </summary>
		private Notification DataEntry(IScriptContext context) => dataEntry_ ?? (dataEntry_ = DataEntries.Where(t => t.Id == GetData(context)).FirstOrDefault());

		/// <summary>
		/// Resolves the row with a null context, so GetData falls back to the Data property unless
		/// a row is already cached; with no row the type is DebugMessage.
		/// </summary>
		public Notification.TypeEnum Notification => DataEntry(null)?.Type ?? Game.Data.Tutorial.Notification.TypeEnum.DebugMessage;
		protected SequenceProperty<int> Timeout;

		protected Connection cancelConnection;

		private static bool IsValidLocId(string id)
		{
			return !string.IsNullOrWhiteSpace(id);
		}

		private string Localize(string id, string fallback, bool enableStringReplace, bool isMessage)
		{
			// Formats the id from the tutorial string table; if the world, the localization or the
			// formatted result is null, the fallback text is used instead.
			string unlocalized = Owner?.World?.GetLocalization()?.FormatString(new LocId(TutorialComponent.LocalizationTableName, id)) ?? fallback;
			string localized = unlocalized;
			// The _MOUSE variant is tried only for message text in the editor, with mouse-keyboard
			// control saved in settings, and only if the tutorial table holds the id plus _MOUSE;
			// for example, intro01 becomes intro01_MOUSE.
			if (isMessage && MainLoop.IsEditor)
			{
				//if using mouse keyboard, attempt to get _MOUSE version of the message instead
				if (GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>().SavedSettings.UseMouseKeyboardControl)
				{
					StringTable lang = Owner?.World?.GetLocalization()?.GetTable(TutorialComponent.LocalizationTableName);
					if (lang.StringMap.ContainsKey(id + "_MOUSE"))
					{
						localized = Owner?.World?.GetLocalization()?.FormatString(new LocId(TutorialComponent.LocalizationTableName, id + "_MOUSE")) ?? fallback;
					}
				}
			}
			// Placeholder replacement runs on the chosen text, including a mouse variant.
			// $tycoonName always gets the empire name, or the localized default when the profile
			// has none. $friendCode and $EventCar are left untouched when no alias or no
			// racing-event car name is found.
			if (enableStringReplace)
			{
				PlayerProfileComponent profileComponent = GameDll.World.GetPlayerProfile();
				string empire = profileComponent.EmpireName;
				if (string.IsNullOrEmpty(empire))
				{
					empire = Owner?.World?.GetLocalization()?.FormatString("menu.DEFAULT_EMPIRE_NAME");
				}
				localized = Replace(localized, "$tycoonName", empire);
				GameSocialComponent friendsManager = GameDll.World.GetSocial().GetUserComponent<GameSocialComponent>(GameDll.World.GetAuthentication().FedId);
				string alias = friendsManager.CachedAlias;
				if (!string.IsNullOrEmpty(alias))
				{
					localized = Replace(localized, "$friendCode", alias);
				}

				var evtComp = EventManagerComponent.SafeLoader.GetInst(Sequence.World);

				// Populate the event car if available.
				PlayerProgressionComponent.CarInfo ecinfo = (evtComp?.ActiveEvent as RacingEventComponent)?.Event?.EventCarInfo;
				string eventCar = ecinfo?.Data?.LongName?.LocString()??"";
				if (!string.IsNullOrEmpty(eventCar))
				{
					localized = Replace(localized, "$EventCar", eventCar);
				}
			}
			return localized;
		}

		private string Replace(string localizedText, string key, string value)
		{
			return localizedText.Replace(key, value);
		}

		/// <summary>
		/// A linked Data pin takes priority over the Data property, but only when the context is
		/// non-null; its value is turned into text with ToString.
		/// </summary>
		public string GetData(IScriptContext context) => DataConnection.Links.Any() && context != null ? DataConnection.GetValue(context).ToString() : Data;

		/// <summary>
		/// Returns the object linked to the GameObject pin, or null when the pin is unlinked or
		/// there is no context; ActorChar then falls back to the sequence's own object.
		/// </summary>
		public GameObject GetDataObj(IScriptContext context) => GameObjectConnection.Links.Any() && context != null ? (GameObject)GameObjectConnection.GetValue(context) : null;

		/// <summary>
		/// TitleID falls back to CharacterID only when it is null; an empty or whitespace id is
		/// then rejected by IsValidLocId.
		/// </summary>
		private string TitleLocId(IScriptContext context) => DataEntry(context)?.TitleID ?? DataEntry(context)?.CharacterID;

		private bool IsTitleIdValid(IScriptContext context) => IsValidLocId(TitleLocId(context));

		private string LocalizedTitle(IScriptContext context) => Localize(TitleLocId(context), GetData(context), DataEntry(context).EnableStringReplace, false);

		/// <summary>
		/// Returns the full loc id of the title, not its text, when the row has a usable id;
		/// otherwise the raw Data text is returned unchanged.
		/// </summary>
		public string Title(IScriptContext context) => IsTitleIdValid(context) ? new LocId(TutorialComponent.LocalizationTableName, TitleLocId(context)).FullId : GetData(context);

		private string MessageLocId(IScriptContext context) => DataEntry(context)?.BodyID ?? DataEntry(context)?.DialogueTextID;

		private bool IsMessageIdValid(IScriptContext context) => IsValidLocId(MessageLocId(context));

		private string LocalizedMessage(IScriptContext context) => Localize(MessageLocId(context), GetData(context), DataEntry(context).EnableStringReplace, true);

		/// <summary>
		/// Unlike Message, this returns finished text from Localize, with the mouse variant and
		/// placeholders applied; CharPrompt is the only case in Run that uses it.
		/// </summary>
		public string MessageLocalized(IScriptContext context) => IsMessageIdValid(context) ? LocalizedMessage(context) : GetData(context);

		public string Message(IScriptContext context) => IsMessageIdValid(context) ? new LocId(TutorialComponent.LocalizationTableName, MessageLocId(context)).FullId : GetData(context);

		public string Character(IScriptContext context, bool isVideo = false)
		{
			string character = DataEntry(context)?.CharacterID ?? null;

			// For videos in the editor with mouse-keyboard control, a path such as
			// tutorials/intro.webm is reduced to intro and replaced by tutorials/intro_MOUSE.webm
			// if that file exists under Menus/video/tutorials.
			if (isVideo && MainLoop.IsEditor)
			{
				//if using mouse keyboard, attempt to get _MOUSE version of the video instead
				if (GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>().SavedSettings.UseMouseKeyboardControl)
				{
					//using replace instead of removing file extension since some tutorials have extraneous periods in them
					string correctedFileName = character.Replace("tutorials/", "").Replace(".webm", "");
					string mouseVideoPath = GameApplication.GetAbsolutePath(string.Empty) + "/Menus/video/tutorials/" + correctedFileName + "_MOUSE.webm";

					if (System.IO.File.Exists(mouseVideoPath))
					{
						character = "tutorials/" + correctedFileName + "_MOUSE.webm";
					}
				}
			}

			return character;
		}

		public string Character3d(IScriptContext context) => DataEntry(context)?.Character3D ?? null;

		public string SpriteTemplate(IScriptContext context) => DataEntry(context)?.ImagePath ?? null;

		/// <summary>
		/// Editor label built from the row's type and the Data property, for example CharPrompt :
		/// step1.
		/// </summary>
		public override string Text => Notification.ToString() + " : " + Data;

		/// <summary>
		/// Editor choice lists keyed by row Id; ToDictionary throws if two rows share an Id.
		/// </summary>
		public Dictionary<string, object> Tutorial_Choice { get => Tutorials.Table.ToDictionary(t => t.Id, t => (object)t.Id); }

		public Dictionary<string, object> TutorialSteps_Choice { get => DataEntries.ToDictionary(t => t.Id, t => (object)t.Id); }

		public Connection DataConnection { get; private set; }

		public Connection PositionConnection { get; private set; }

		public Connection GameObjectConnection { get; private set; }

		/// <summary>
		/// Task of the prompt on display; null means none is open. It is cleared on cancel and when
		/// a prompt other than ActorChar finishes.
		/// </summary>
		private TaskCompletionSource<bool> completion = null;

		[BlockProperty("OffsetX", true, true, "Offset position from Game Object", -1, true, false, false)]
		public float OffsetX { get; set; }
		[BlockProperty("OffsetY", true, true, "Offset position from Game Object", -1, true, false, false)]
		public float OffsetY { get; set; }
		[BlockProperty("OffsetZ", true, true, "Offset position from Game Object", -1, true, false, false)]
		public float OffsetZ { get; set; }

		public SimpleNotification()
		{
			DataConnection = AddParameter("Data", typeof(object));
			PositionConnection = AddParameter("Position", typeof(Vector3));
			GameObjectConnection = AddParameter("GameObject", typeof(GameObject));

			Timeout = AddProperty<int>("timeout", true, true, "Only used for DebugMessage type prompt");

			cancelConnection = AddInput("cancel");
		}

		public override void Init()
		{
			base.Init();

			// Set some default values
			if (Timeout.Connection?.Connected == false)
			{
				// The default of -1 is set only when the timeout pin exists and is unlinked; a
				// null connection compares unequal to false and leaves the value as it is.
				Timeout.ImmediateValue = -1;
			}
		}

		public override void Run(Connection input, IScriptContext context, RunResult r)
		{
			// The cancel pin resolves an open prompt with true, ends tracking and fires out,
			// skipping base.Run; with no prompt open it does nothing.
			if (input.Name == "cancel")
			{
				if (completion != null)
				{
					completion.TrySetResult(true);
					Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
					completion = null;
					r.Set(outConnection, BehaviorTreeFlowResult.Success);
				}
				return;
			}

			base.Run(input, context, r);

			// The switch runs only when no prompt is open, so a re-run while waiting checks the
			// stored task instead of showing the prompt again.
			if (completion == null)
			{
				switch (Notification)
				{
				// DebugMessage, DebugPopup and the default case leave completion null, so the
				// block finishes on this same run.
				case Game.Data.Tutorial.Notification.TypeEnum.DebugMessage:
					Utils?.Notify(Message(context), Timeout.Evaluate(context), Owner?.GetComponent<BuildingComponent>()?.GameObject);
					break;
				case Game.Data.Tutorial.Notification.TypeEnum.DebugPopup:
					Utils?.PopUp(Title(context), Message(context));
					break;
				// ActorChar keeps its task but never waits on it: Run reports success with no out
				// pin, and the flow continues through out only when the cancel input arrives.
				case Game.Data.Tutorial.Notification.TypeEnum.ActorChar:
					GameObject gameObject = GetDataObj(context) ?? Sequence.GameObject;

					completion = Utils?.ActorBubble(Message(context), Character(context), gameObject, new Vector3(OffsetX, OffsetY, OffsetZ));
					break;
				case Game.Data.Tutorial.Notification.TypeEnum.PanelPrompt:
					completion = Utils?.PopUp(Title(context), Message(context));
					break;
				case Game.Data.Tutorial.Notification.TypeEnum.SpeedControlHowTo:
					completion = Utils?.SpeedControlHowToPopupShow(Title(context), Message(context), Character(context));
					break;
				case Game.Data.Tutorial.Notification.TypeEnum.CharPrompt:
					completion = Utils?.CharPrompt(Title(context), MessageLocalized(context), Character(context), Character3d(context), DataEntry(context)?.HasFollowup ?? false);
					break;
				case Game.Data.Tutorial.Notification.TypeEnum.VideoPopup:
					// The two video types differ only in the ratio passed, 1.7777778 versus 1.6.
					completion = Utils?.TutorialVideoPopup(Title(context), Character(context, true), 1.7777778f);
					break;
				case Game.Data.Tutorial.Notification.TypeEnum.VideoPopupLarge:
					completion = Utils?.TutorialVideoPopup(Title(context), Character(context, true), 1.6f);
					break;
				default:
					Utils?.Notify(Message(context), Timeout.Evaluate(context), Owner);
					break;
				}
			}

			// Example: while a PanelPrompt is still open, Run reports pending; once its task has
			// completed, the next run takes the else branch, clears completion and fires out.
			if (completion != null && !completion.Task.IsCompleted && Notification != Game.Data.Tutorial.Notification.TypeEnum.ActorChar)
			{
				Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
				r.setPending();
			}
			else
			{
				if (Notification != Game.Data.Tutorial.Notification.TypeEnum.ActorChar)
				{
					Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
					completion = null;
					r.Set(outConnection, BehaviorTreeFlowResult.Success);
				}
				else
				{
					r.Set(null, BehaviorTreeFlowResult.Success);
				}
			}
		}

		public override void OnStop(IScriptContext context)
		{
			// Stopping the sequence resolves any open prompt with false. A task that has already
			// finished is left as it is.
			completion?.TrySetResult(false);
		}
	}
}
