using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
#if !UNITY_EDITOR && UNITY_IOS
using atlas;
using ObjCRuntime;
#endif

namespace EngineOnline.Engine
{
	[Component("Online Platform/Business/PopUps")]
	public class PopUpsComponent : CrmBaseComponent
	{
		public class PopUpListener : atlas.PopUpsLib.IAutomationListener
		{
			void atlas.PopUpsLib.IAutomationListener.OnJavaScriptEvaluated(string result, long scriptID)
			{
				mainInstance?.OnJavascriptEvaluated(mainInstance, result, scriptID);
			}

			void atlas.PopUpsLib.IAutomationListener.OnPopUpClosed(string popUpType)
			{
				mainInstance?.PopupClosed(mainInstance, popUpType);
			}

			void atlas.PopUpsLib.IAutomationListener.OnPopUpDisplayed(string popUpUrl, string popUpType)
			{
				mainInstance?.PopupShown(mainInstance, popUpUrl, popUpType);
			}
		}

		private static PopUpsComponent mainInstance;

		public static PopUpListener AutomationListener = new PopUpListener();

		[MonoTouch.MonoPInvokeCallback(typeof(atlas.PopUpsLib.Popups_RedirectCallback))]
		private static void PopUpsRedirectCallback(string message)
		{
			mainInstance?.PopupRedirection(mainInstance, message);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(atlas.PopUpsLib.Popups_ClosedCallback))]
		private static void PopUpsClosedCallback(bool isAnimated)
		{
			if (!isAnimated)
			{ }
		}

		[MonoTouch.MonoPInvokeCallback(typeof(atlas.PopUpsLib.Popups_ShownCallback))]
		private static void PopUpsShownCallback(bool isAnimated)
		{
			if (!isAnimated)
			{ }
		}

		public PopUpsComponent()
		{
			atlas.PopUpsLib.RegisterOnPopUpRedirectCallback(PopUpsRedirectCallback);
			atlas.PopUpsLib.RegisterOnPopUpClosedCallback(PopUpsClosedCallback);
			atlas.PopUpsLib.RegisterOnPopUpShownCallback(PopUpsShownCallback);
			atlas.PopUpsLib.RegisterAutomationListener(AutomationListener);
		}

		public CRMComponent.TriggeredAction CurrentTriggeredAction;

		private bool canShowFullscreen = true;

		private void SetCanShowFullscreen(bool value)
		{
			canShowFullscreen = value;
		}

		protected override void Init()
		{
			base.Init();
		}

		protected override async Task InitAsync(CancellationToken ct)
		{
			try
			{
				if (World.GetCRM() != null)
				{
					// Wait for first crm fetch
					var crm = await World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, ct);
					ct.ThrowIfCancellationRequested();
					if (crm != null)
					{
						crm.PointcutActionTriggered += CRMComponent_PointcutActionTriggered;
					}
				}

				await base.InitAsync(ct);
			}
			catch (OperationCanceledException)
			{
			}
		}

		public override void OnStop()
		{
			base.OnStop();
			var crm = GetComponent<CRMComponent>();
			if (crm != null)
			{
				crm.PointcutActionTriggered -= CRMComponent_PointcutActionTriggered;
			}
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			mainInstance = this;
		}

		protected override void OnDestroy()
		{
			mainInstance = null;
			base.OnDestroy();
		}

		protected virtual void PopupClosed(object sender, string popUpId)
		{
			SetCanShowFullscreen(true);
		}

		protected virtual void PopupShown(object sender, string popUpUrl, string popUpId)
		{ }

		protected virtual void PopupRedirection(object sender, string redirection)
		{ }

		protected virtual void OnJavascriptEvaluated(object sender, string result, long scriptID)
		{ }


		private void HandleActionOnClient(string location, CRMComponent.TriggeredAction triggeredAction)
		{
			CurrentTriggeredAction = triggeredAction;
			var action = triggeredAction.Action;
			var conditionsTexts = triggeredAction.Condition.Conditions.Select(x => x.LValueName + " " + x.Op + " " + x.RValueStr);
			var data = new JObject
			{
			  {"campaign_id", action.Id},
			  {"pointcut_arguments", string.Join(", ", conditionsTexts)},
			  {"pointcut_id", location},
			  {"popup_id", action.PopupId },
			  {"priority", triggeredAction.Action.Priority},
			  {"offline", triggeredAction.Action.Offline},
			  {"crm_action_type", 0},
			};

			MoreAsync.FireAndForgetTask(ShowPopupOnClient(action, data, CancellationToken));
		}

		private Task ShowPopupOnClient(PointCutAction action, JObject value, CancellationToken ct)
		{
			try
			{
				atlas.PopUpsLib.ShowPopUpsView(action.PopupId, value.ToString());
			}
			catch (OperationCanceledException)
			{
			}
			catch (OnlineRequestFailedException)
			{
			}

			return Task.CompletedTask;
		}

		private void CRMComponent_PointcutActionTriggered(object sender, CRMComponent.PointcutActionTriggeredArgs args)
		{
			//Set up pointcut popup action bout popup
			var popUpPointCutActions = args.Actions.Where(x => x.Action.Type == "popup");
			foreach (var triggeredAction in popUpPointCutActions)
			{
				if (!canShowFullscreen)
				{
					//Cannot handle popup, popup currently displayed, other triggered action has priority
					triggeredAction.Handled = false;
				}
				else
				{
					HandleActionOnClient(args.Pointcut.Location, triggeredAction);
				}
				canShowFullscreen = false; // one action handled, next popup should be not authorized
			}
		}
	}
}
