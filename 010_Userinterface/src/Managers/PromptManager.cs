/*
 * Keeps a stack of prompts as children of this sprite. The newest prompt is the current one, and
 * every close acts on the top of the stack. ShowPrompt creates, attaches, shows and pushes a
 * prompt. It wires the prompt's close event to ClosePrompt or ClosePromptWithCancel according to
 * cancelOnBackButton. ShowPromptAsync wraps the data's callbacks so a task finishes when the
 * prompt closes.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using System.Collections.Generic;
using UserInterface.Prompts;
using Game.Utils;
using System.Runtime.CompilerServices;
namespace UserInterface.Managers
{
	public class PromptManager : Sprite, IFastAccess
	{
		public PromptBase CurrentPrompt => _stack.Count > 0 ? _stack.Peek() : null;

		private Stack<PromptBase> _stack = new Stack<PromptBase>();

		private RootManager _root;

        public PromptManager(RootManager root)
		{
			_root = root;
			// On removal from the stage, ClosePrompt handlers are taken off the prompts still on
			// the stack; the stack itself is left as is.
			RemovedFromStage += OnRemovedFromStage;
		}

		private void OnRemovedFromStage(object sender, System.EventArgs e)
		{
			foreach (PromptBase prompt in _stack)
			{
				prompt.PromptClose -= ClosePrompt;
			}
		}

		public void ShowPrompt(PromptData promptData)
		{
			PromptBase newPrompt = CreatePrompt(promptData);
			AddChild(newPrompt);
			newPrompt.Root = _root;

			// The cast gives both method groups one delegate type so the conditional expression
			// compiles.
			newPrompt.PromptClose += promptData.cancelOnBackButton ? (PromptBase.OnPromptClose)ClosePromptWithCancel : ClosePrompt;
			
			newPrompt.Show(promptData);
			// The push comes after Show, so while Show runs CurrentPrompt still returns the
			// previous prompt.
			_stack.Push(newPrompt);
		}

		public void ShowBackButtonDisabledPrompt()
		{
			PromptData promptData = new PromptData();

			promptData.title = "menu.WARNING_BACK_BUTTON_DISABLED_TITLE".LocString();
			promptData.desc = "menu.WARNING_BACK_BUTTON_DISABLED_DESC".LocString(true);
			promptData.promptType = PromptType.Alert;
			promptData.buttons.Add(new PromptData.ButtonData()
			{
				name = "menu.OK".LocString(),
				img = "Menus/assets/png/" + Assets.common.btn_generique_green,
				callback = null
			});

			ShowPrompt(promptData);
		}

		public void ShowFeatureNotSupportedOfflinePrompt()
        {
			PromptData promptData = new PromptData();

			promptData.title = "menu.OFFLINE_GENERIC_ERROR_TITLE".LocString();
			promptData.subtitle = "menu.OFFLINE_GENERIC_ERROR_SUBTITLE".LocString();
			promptData.desc = "menu.OFFLINE_GENERIC_ERROR_DESC".LocString();
			promptData.promptType = PromptType.Alert;
			promptData.buttons.Add(new PromptData.ButtonData()
			{
				name = "menu.OK".LocString(),
				img = "Menus/assets/png/" + Assets.common.btn_generique_green,
				callback = ClosePrompt
			});

			ShowPrompt(promptData);
		}

		/// <summary>
		/// Alert data gets an AlertPrompt; every other type gets a plain PromptBase.
		/// </summary>
		public PromptBase CreatePrompt(PromptData data)
		{
			switch(data.promptType)
			{
				case PromptType.Alert:
					return new AlertPrompt();
				default :
					return new PromptBase();
			}
		}

		public void CloseAllPrompts()
		{
			// Each ClosePrompt pops one prompt and runs its onClose, never onCancel.
			while(_stack.Count > 0)
			{
				ClosePrompt();
			}
		}

		public void ClosePrompt()
		{
			// Works on the top prompt whatever prompt raised the close, and expects the stack to
			// be non-empty.
			CurrentPrompt.data.onClose?.Invoke();
			CurrentPrompt.PromptClose -= ClosePrompt;

			RemoveChild(CurrentPrompt);

			_stack.Pop();
		}
		public void ClosePromptWithCancel()
		{
			CurrentPrompt.data.onCancel?.Invoke();
			CurrentPrompt.PromptClose -= ClosePromptWithCancel;

			RemoveChild(CurrentPrompt);

			_stack.Pop();
		}

		public async System.Threading.Tasks.Task ShowPromptAsync(PromptData data, System.Threading.CancellationToken ct)
		{
			System.Threading.Tasks.TaskCompletionSource<bool> tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();

			var previousAction = data.onClose;
			// Completes the task first, then runs whatever onClose the caller had set.
			data.onClose = () =>
			{
				tcs.TrySetResult(true);
				previousAction?.Invoke();
			};
			if (data.cancelOnBackButton)
			{
				var previousCancel = data.onCancel;
				data.onCancel = () =>
				{
					tcs.TrySetResult(true);
					previousCancel?.Invoke();
				};
			}

			ShowPrompt(data);

			// Cancelling the token makes the await throw TaskCanceledException; the prompt itself
			// stays on screen. TrySet lets whichever of close and cancel happens first decide the
			// outcome.
			using(ct.Register(() => tcs.TrySetCanceled()))
			{
				await tcs.Task;
			}
		}
	}
}
