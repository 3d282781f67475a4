/*
 * Runs a production building whose work is done by child content buildings, each placed on an
 * enabled hook object, and presents their combined work as one queue. At post-start the hooks are
 * gathered, existing content children are scanned and subscribed to, and more content is spawned
 * up to the work-queue upgrade bonus. Further content can be bought one at a time. When a content
 * finishes a token, the token and that content's index go onto two parallel linked lists that form
 * the shared pickup queue. Claiming takes the head of the queue, deposits its rewards, and tells
 * the owning content it no longer holds a pending token. Auto-claim completions raise a counter,
 * and a self-rescheduling update uses it up one claim at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Game.Attributes;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Util;
using Game.Online;
using Game.Components.PlayerProfile;
using Ixtarex.Sequences;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
using Ixtarex.Aspects;
using Token = Game.Data.Token;
using ScriptableAttribute = Ixtarex.Sequences.ScriptableAttribute;

namespace Game.Components.Gameplay.Buildings.Productions
{
	[Scriptable]
	[ComponentAttribute("Buildings/Productions/", false)]
    public class ContainerComponent : ProductionComponent
	{
		#region Private Fields

		private const string HOOKS_OBJECT_PATH = "Hooks";

        /// <summary>
        /// Only the enabled children of the hooks object, gathered once in _Init and cleared in
        /// OnStop; their count caps how many contents the container can hold.
        /// </summary>
        private List<GameObject> _hooks = new List<GameObject>();
		/// <summary>
		/// Contents in slot order; each content's position here equals the index given to it by
		/// SetContainer, and _pickupOwners stores that index.
		/// </summary>
		private List<ContentComponent> _contents = new List<ContentComponent>();
		/// <summary>
		/// Always changed together with _pickupOwners so that the node at each position in both
		/// lists describes the same pickup item.
		/// </summary>
		private LinkedList<Token> _pickupQueue = new LinkedList<Token>();
		/// <summary>
		/// Index of the content that produced the matching pickup token, or -1 once that content
		/// has started new work.
		/// </summary>
		private LinkedList<int> _pickupOwners = new LinkedList<int>();
        /// <summary>
        /// Pending auto claims; each _Update call uses up one, and _PlanUpdate keeps rescheduling
        /// while it is above zero.
        /// </summary>
        private int _numAutoClaim = 0;
        private uint _updateId = 0;
        /// <summary>
        /// Set only after _InitContents has finished and cleared again in OnStop; DoInteraction
        /// does nothing while it is false.
        /// </summary>
        private bool _isReady = false;

        #endregion

        #region Properties

        private GameObject HooksObject => GetHook(HOOKS_OBJECT_PATH, create: false);
            
		private Data.Building ContentData => Data.ContentBuilding;
		/// <summary>
		/// A content that still holds an unclaimed product counts as working even after its timer
		/// ends, so it is never offered as idle.
		/// </summary>
		private IEnumerable<ContentComponent> IdleComponents => _contents.Where(c => c.WorkState == EWorkState.Idle && !c.HasContent);
		private IEnumerable<ContentComponent> WorkingComponents => _contents.Where(c => c.WorkState == EWorkState.Working || c.HasContent);

        public override IEnumerable<BuildingComponent> SubBuildings => _contents;

		/// <summary>
		/// Example: with 3 contents, 1 item waiting for pickup and 1 content working, 3 - 1 = 2
		/// &gt; 1 allows new work; with 2 working, 2 &gt; 2 is false.
		/// </summary>
		private bool CanQueueWork => PickupQueueCapacity - PickupQueueCount > WorkQueueCount;    // NOTE: One less work item to the number of pickup item to accomodate extra pickup item while in a work state.
        public override bool CanSkipWork => true;

		#endregion

		#region Work Queue Properties

		public override Token WorkToken => WorkingComponents.FirstOrDefault()?.WorkToken;
		/// <summary>
		/// Max over nullable values returns null for an empty sequence, so with nothing working the
		/// result falls back to zero.
		/// </summary>
		public override TimeSpan WorkTimeLeft => WorkingComponents.Max(c => (TimeSpan?)c.WorkTimeLeft) ?? TimeSpan.Zero; //NOTE: Wait for the slowest one to finsih.
		public override TimeSpan WorkTotalTime => WorkingComponents.Max(c => (TimeSpan?)c.WorkTotalTime) ?? TimeSpan.FromSeconds(1); //NOTE: Wait for the slowest one to finsih.

		/// <summary>
		/// Has one entry per content, idle contents included, so its length equals
		/// WorkQueueCapacity.
		/// </summary>
		public override IEnumerable<Token> WorkQueue => _contents.Select(c => c.WorkToken);
		public override int WorkQueueCount => WorkingComponents.Count();
		public override int WorkQueueCapacity => _contents.Count;
		/// <summary>
		/// Each queue upgrade adds one content, so the capacity can grow until every enabled hook
		/// holds a content.
		/// </summary>
		public override int WorkQueueMaxCapacity => _hooks.Count;
		public override bool CanUpgradeWorkQueue => !_IsLimitReached() && WorkQueueCapacity < WorkQueueMaxCapacity;
		/// <summary>
		/// Uses the content building's own cost table, and the base upgrade cost only when no
		/// content data is configured.
		/// </summary>
		public override ITokenTable WorkQueueUpgradeCost => ContentData?.GetCostTable(World) ?? base.WorkQueueUpgradeCost;

		#endregion

		#region Pickup Queue Properties

		public override IEnumerable<Token> PickupQueue => _pickupQueue;
		public override int PickupQueueCount => _pickupQueue.Count;
		/// <summary>
		/// Each content can hold one finished product, so pickup capacity follows the content
		/// count.
		/// </summary>
		public override int PickupQueueCapacity => _contents.Count;
		public override int PickupQueueMaxCapacity => _contents.Count;
        public override bool HasPickupTool => false;
		#endregion

        // Buildings Cannot wait for pickup event
        public override bool IsParallel => true;

		#region Generic Component Queue for Tempate Saving

		// NOTE: These are make do in the case where old version of client attempts to save game then Leanplum will send down the templates at start up overridding the new template properties. This will prevent sending item to pickup to mail on next save.
		[TemplateOverride(true), Browsable(false)]
		public List<string> __PickupQueue
		{
			// Exposes the pickup queue as token ids for template saving; the setter rebuilds the
			// queue from those ids.
			get => _pickupQueue.Select(t => t.Id).ToList();
			set => _InitPickupQueue(value);
		}
        [TemplateOverride(true), Browsable(false)]
        public List<int> __PickupOwners
		{
			// Saved apart from the token ids, so the two lists stay aligned only if both are
			// restored with the same order and length.
			get => _pickupOwners.ToList();
			set => _pickupOwners = new LinkedList<int>(value);
		}

        #endregion

        /// <summary>
        /// The index counts only working contents. Example: with contents [idle, working, working],
        /// index 1 selects the third content. After the change, the state is recomputed and one
        /// pending auto claim, if any, is processed.
        /// </summary>
        public override void SetNewEndTime(DateTime endTime, int index = -1)
		{
			base.SetNewEndTime(endTime, index);

			var workingComps = WorkingComponents.ToList();
			if (index >= 0 && workingComps.Count() > index)
			{
				workingComps.ElementAt(index).SetNewEndTime(endTime, 0);
			}
			_UpdateWorkState();
			_Update();
		}

		#region Constructors

		public ContainerComponent() : this(Building.EType.Container) { }
        protected ContainerComponent(Data.Building.EType type) : base(type) { }
		#endregion

		#region Private Methods

		/// <summary>
		/// Hooks must be gathered before the contents are scanned and created, because
		/// _InitContents caps the count by _hooks and _GetFreeHook searches only _hooks.
		/// </summary>
		private void _Init()
		{
			StageChanged();

			foreach (var hookObj in _GetHooks())
            {
				if (hookObj.Enabled)
                {
					_hooks.Add(hookObj);
				}
			}

			_ScanContents();
			_InitContents();
			_UpdateWorkState();
		}

		private void _ScanContents()
		{
            // Contents are numbered in the order found here, so the discovery order fixes their
            // slot indices.
            var components = GameObject.FindComponents<ContentComponent>(GameExt.FindDirection.Leaf).ToList();
            for (int i = 0, iMax = components.Count; i < iMax; i++)
			{
				var c = components[i];
                c.SetContainer(this, i);
				_contents.Add(c);
				_RegisterWithContent(c);
            }
		}

		private void _InitContents()
		{
			// Example: an upgrade bonus of 3, 5 hooks and 1 scanned content adds 2 contents; with
			// no upgrade the cap is 0 and nothing is added.
			var maxContentCount = Math.Min(WorkQueueUpgrade?.IntBonus ?? 0, _hooks.Count);
			for (int i = _contents.Count; i < maxContentCount; i++)
			{
				_AddInitialContent();
			}
            _isReady = true;
		}

        /// <summary>
        ///     Merges the work state of its children in a prioritized order:<br></br>
        ///     Working > Done Idle > Idle.
        /// </summary>
		private void _UpdateWorkState()
        {
			if (WorkingComponents.Count() > 0)
			{
				SetWorkState(EWorkState.Working);
			}
			else if (_pickupQueue.Count > 0)
			{
				SetWorkState(EWorkState.DoneIdle);
			}
			else
			{
				SetWorkState(EWorkState.Idle);
			}
		}

		private void _InitPickupQueue(List<string> tokenList)
		{
			_pickupQueue.Clear();
			_pickupQueue.AddRangeLast(tokenList.Select(id => id.ToToken()));
		}

		/// <summary>
		/// Cancels any scheduled tick and, while auto claims remain, schedules a callback after
		/// 0.05 that runs one _Update and then calls this method again; the chain stops once the
		/// counter reaches zero.
		/// </summary>
		private void _PlanUpdate()
        {
			CancelUpdate(_updateId);
			_updateId = 0;

            if (_numAutoClaim > 0)
            {

                _updateId = ScheduleUpdate(0.05, () =>
                {
                    _Update();
                    _PlanUpdate();
                });
            }
		}

		/// <summary>
		/// One auto claim is used up on every call, even when nothing could be deposited. The
		/// product then stays in the queue for a manual pickup. The claim itself runs
		/// asynchronously through ClaimToken, so it may finish after the decrement.
		/// </summary>
		private void _Update()
		{
			if (_numAutoClaim > 0)
			{
                var progression = Player.Progression;
				if (progression.FreeSkip || CanDeposit(PickupQueue.FirstOrDefault()))
				{
					ClaimToken(isAutoClaim: true);
				}
				_numAutoClaim--;
			}
		}

        private IEnumerable<GameObject> _GetHooks()
        {
            return HooksObject?.Children ?? Enumerable.Empty<GameObject>();
        }

        private GameObject _GetFreeHook()
		{
			// A hook that already has a child object counts as taken; the first enabled hook with
			// no children is chosen.
			return _hooks.FirstOrDefault(h => h.Enabled && (h.ChildrenCount == 0));
		}

		private void _UpdateHooks()
		{
			if (HooksObject != null)
			{
				// The hooks are shown while the building is operational or while a visiting player
				// views it.
				HooksObject.Enabled = IsOperational || VisitedPlayer;
			}
		}

		private void _RegisterWithContent(ContentComponent content)
        {
			// Unsubscribes first, so a content that is scanned and later activated never receives
			// each handler twice.
			_UnregisterWithContent(content);
			content.OnWorkReset += Content_OnWorkReset;
			content.OnWorkStarted += Content_OnWorkStarted;
			content.OnWorkDone += Content_OnWorkDone;
			content.OnWorkProgress += Content_OnWorkProgress;

			content.OnTokenQueued += Content_OnTokenQueued;
			content.OnTokenStarted += Content_OnTokenStarted;
			content.OnTokenCompleted += Content_OnTokenCompleted;
		}

		private void _UnregisterWithContent(ContentComponent content)
		{
			content.OnWorkReset -= Content_OnWorkReset;
			content.OnWorkStarted -= Content_OnWorkStarted;
			content.OnWorkDone -= Content_OnWorkDone;
			content.OnWorkProgress -= Content_OnWorkProgress;

			content.OnTokenQueued -= Content_OnTokenQueued;
			content.OnTokenStarted -= Content_OnTokenStarted;
			content.OnTokenCompleted -= Content_OnTokenCompleted;
		}

		private void _ActivateContent(ContentComponent content)
		{
			if (content != null)
			{
				content.Activate();
				_RegisterWithContent(content);
			}
		}

		/// <summary>
		/// Compares how many content buildings exist in the world against the maximum the inventory
		/// allows.
		/// </summary>
		private bool _IsLimitReached() => GetNumberOfBuildings(ContentData, World) >= GetMaximumNumberOfBuildings(ContentData, Inventory);

		/// <summary>
		/// Places a content for free, as used when initial content is created up to the upgrade
		/// bonus. Any missing prerequisite raises a game error and adds nothing.
		/// </summary>
		private void _AddInitialContent()
		{
			if (Map == null) { RaiseGameError(new GameError()); return; }

            if (ContentData == null) { RaiseGameError(new GameError()); return; }

			var hook = _GetFreeHook();
			if (hook == null) { RaiseGameError(new GameError()); return; }

            var preview = Map.CreatePreview(ContentData, hook.WorldPosition, hook);

            _AddContentObject(preview);
        }

        /// <summary>
        /// The paid upgrade path. The cost is withdrawn before the content object is created, so a
        /// failed withdrawal leaves the container unchanged.
        /// </summary>
        async Task<RequestResponse> _AddContent()
		{
			if (!IsOperational) return RespondError(new NonOperationalGameError(this));
			if (ContentData == null) return RespondError(new GameError());

			var hook = _GetFreeHook();
			if (hook == null) return RespondError(new GameError());
			if (Inventory == null) return RespondError(new GameError());

			var opContext = new InventoryComponent.OperationContext(WorkQueueUpgradeCost,
																	InventoryComponent.OperationContext.EReason.Building,
																	InventoryComponent.OperationContext.EInteraction.OnlyIfError,
																	origin: GameObject);
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

            var contentObj = Map.CreatePreview(ContentData, hook.WorldPosition, hook);
			TRACK_WorkQueueUpgrade(opContext);

            _AddContentObject(contentObj);

            RaiseWorkProgress();

			return new RequestResponse();
		}

        void _AddContentObject(GameObject buildingObj)
        {
			var content = buildingObj?.GetComponent<ContentComponent>();

            content.IsRotated = IsRotated;  // NOTE: Inherit rotation state from parent.

            // The new content takes the next index, the current list count, so its index matches
            // its position after it is added.
            content.SetContainer(this, _contents.Count);
			_contents.Add(content);
			_ActivateContent(content);

            // NOTE: We need to clear Preview State AND Set Claimed.
            content.InvokeClaimed(true);
        }

        /// <summary>
        /// Out-of-range indices, including the -1 written by _OnTokenStarted, are ignored.
        /// </summary>
        private void _TellContentClaim(int contentIdx)
        {
			if (0 <= contentIdx && contentIdx < _contents.Count)
			{
				_contents[contentIdx].SetTokenPending(false);
			}
		}

		/// <summary>
		/// Entries still owned by this content are re-marked -1, so a later claim of its older
		/// product does not clear the pending flag for new work. Example: owners [2, 0] become [-1,
		/// 0] when content 2 starts.
		/// </summary>
		private void _OnTokenStarted(ContentComponent content)
		{
			var pickupNode = _pickupOwners.First;
			while (pickupNode != null)
            {
				if (pickupNode.Value == content.ContentIndex)
                {
					pickupNode.Value = -1;
                }
				pickupNode = pickupNode.Next;
			}
			content.SetTokenPending(false);
        }

		/// <summary>
		/// An auto-claim product adds one to the counter and restarts the update chain. The token
		/// and its owner index are appended to both lists together, and the content's own pickup
		/// queue is emptied because the container now holds the product.
		/// </summary>
		private void _OnTokenCompleted(ContentComponent content, Token token)
		{
			if (content.IsNextPickupAutoClaim())
            {
				_numAutoClaim++;
				_PlanUpdate();
			}

			content.SetTokenPending(true);
			_pickupQueue.AddLast(token);
			_pickupOwners.AddLast(content.ContentIndex);
			RaiseWorkProgress();
			RaiseTokenCompleted(token);

			content.ClearPickupQueue();
		}

		/// <summary>
		/// Tells the owning content first, then removes the token node and owner node as a pair to
		/// keep the lists aligned.
		/// </summary>
		private void _RemovePickupItem(LinkedListNode<Token> tokenNode, LinkedListNode<int> contentNode)
		{
			_TellContentClaim(contentNode.Value);
			_pickupQueue.Remove(tokenNode);
			_pickupOwners.Remove(contentNode);
			RaiseWorkProgress();
        }

        /// <summary>
        /// Collects every token matching the predicate from each content's queues, then from the
        /// container's pickup queue, then from the base queues. It returns null only when the
        /// predicate is null.
        /// </summary>
        internal override ITokenTable RemoveIf(Predicate<Token> predicate)
        {
            if (predicate == null) { return null; }

            var removedTokens = new BaseTokenTable();

            // NOTE: Check work queue for matching token
            _contents.ForEach(c => removedTokens.Add(c.RemoveIf(predicate)));

            // NOTE: Check pickup queue for matching token
            bool hasContentChanged = false;
            var tokenNode = _pickupQueue.First;
            var contentNode = _pickupOwners.First;
            while (tokenNode != null && contentNode != null)
            {
                var currTokenNode = tokenNode;
                var currContentNode = contentNode;
                // Both iterators move forward before any removal, because a node removed from a
                // LinkedList no longer links to its successor.
                tokenNode = tokenNode.Next;
                contentNode = contentNode.Next;
                if (predicate(currTokenNode.Value))
                {
                    removedTokens.Add(currTokenNode.Value, 1);
                    _RemovePickupItem(currTokenNode, currContentNode);
					hasContentChanged = true;
                }
            }

            if (hasContentChanged)
            {
                // Raised once more after the per-item progress events, together with a refresh of
                // the pickable tokens.
                RaiseWorkProgress();
                UpdatePickableTokens();
            }

            // NOTE: Check team queue for matching token
            removedTokens.Add(base.RemoveIf(predicate));

            return removedTokens;
        }
		#endregion

		#region Public Methods

		/// <summary>
		/// The guards run in order, so the first failing check decides which error is shown. When
		/// index names no content, the first idle content is used, and the content receives -1 as
		/// its own index.
		/// </summary>
		private Task _StartToken(string tokenId, int index)
        {
			var token = tokenId.ToToken();
			if (token == null) { RaiseGameError(new GameError()); return Task.CompletedTask; }
			else if (!IsOperational) { RaiseGameError(new NonOperationalGameError(this)); return Task.CompletedTask; }
			else if (!IsPowered) { RaiseGameError(new SimpleGameError("menu.production_no_power")); return Task.CompletedTask; }
			else if (!CanQueueWork) { RaiseGameError(new SimpleGameError("menu.production_queue_full")); return Task.CompletedTask; }
			else if (!HasRoomInWorkQueue) { RaiseGameError(new SimpleGameError(CanUpgradeWorkQueue ? "menu.slots_full" : "menu.slots_full_no_upgrades")); return Task.CompletedTask; }

            if (!_contents.TryGet(index, out var content))
            {
                content = IdleComponents.FirstOrDefault();
            }
            if (content == null) { RaiseGameError(new GameError()); return Task.CompletedTask; }

            return content.StartTokenAsync(token, -1);
		}

		public override Task StartTokenAsync(Token token, int index = -1) => _StartToken(token?.Id, index);

		/// <summary>
		/// The index is ignored: the head of the pickup queue is always claimed first. Auto claims
		/// skip the power check. The item is removed only after the deposit succeeds, so a failed
		/// deposit leaves it queued.
		/// </summary>
		async Task<RequestResponse> _ClaimToken(int index_ignored = -1, bool isAutoClaim = false)
		{
			if (!IsOperational) return RespondError(new NonOperationalGameError(this));
			if (!IsPowered && !isAutoClaim) return RespondError(new SimpleGameError("menu.production_no_power"));
			if (PickupQueueCount == 0) return RespondError(new GameError());
			if (Inventory == null) return RespondError(new GameError());

			Token nextToken = _pickupQueue.First.Value;

            ITokenTable rewards = GetClaimRewardsFor(nextToken);
			var opContext = new InventoryComponent.OperationContext(rewards, InventoryComponent.OperationContext.EReason.Building,
																	randomDeposit: ContentData.RandomRewardID,
																	origin: GameObject);
            var opResult = await Inventory.DepositAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

			_RemovePickupItem(_pickupQueue.First, _pickupOwners.First);
			RaiseTokenClaimed(nextToken);
			RaiseTokenClaimedConfirmed(nextToken);

			return new RequestResponse();
		}

		public override void ClaimToken(int index_ignored = -1, bool isAutoClaim = false) => TryRun(() => _ClaimToken(index_ignored, isAutoClaim));

		/// <summary>
		/// An index of -1 picks the first content that can skip. Example: if only content 2 can
		/// skip, it is skipped; if none can, the index stays -1 and an error is raised.
		/// </summary>
		public override void SkipToken(int index = -1)
		{
			if (!IsPowered) { RaiseGameError(new SimpleGameError("menu.production_no_power")); return; }
			if (!CanSkipWork) { RaiseGameError(new GameError()); return; }

			if (index == -1)
			{
				for (int i = 0, iMax = _contents.Count; i < iMax; i++)
				{
					if (_contents[i].CanSkipWork)
					{
						index = i;
						break;
					}
				}
			}

			if (index < 0 || _contents.Count <= index)
			{
				RaiseGameError(new GameError());    // NOTE: Specified index is out of range.
				return;
			}

			_contents[index].SkipToken(0);
		}

		/// <summary>
		/// Follows the same selection and checks as SkipToken, but returns the content's skip task.
		/// </summary>
		public override Task SkipTokenAsync(int index = -1)
		{
			if (!IsPowered) { RaiseGameError(new SimpleGameError("menu.production_no_power")); return Task.CompletedTask; }
			if (!CanSkipWork) { RaiseGameError(new GameError()); return Task.CompletedTask; }

			if (index == -1)
			{
				for (int i = 0, iMax = _contents.Count; i < iMax; i++)
				{
					if (_contents[i].CanSkipWork)
					{
						index = i;
						break;
					}
				}
			}

			if (index < 0 || _contents.Count <= index)
			{
				RaiseGameError(new GameError());	// NOTE: Specified index is out of range.
				return Task.CompletedTask;
			}

			return _contents[index].SkipTokenAsync(0);
		}

		/// <summary>
		/// A valid index reads that content's timer; any other index, -1 included, falls back to
		/// the base result.
		/// </summary>
		public override TimeSpan GetWorkTimeLeft(int index = -1)
		{
			if (0 <= index && index < _contents.Count())
			{
				return _contents[index].WorkTimeLeft;
			}
			return base.GetWorkTimeLeft(index);
		}

		public override TimeSpan GetWorkTotalTime(int index = -1)
		{
			if (0 <= index && index < _contents.Count())
			{
				return _contents[index].WorkTotalTime;
			}
			return base.GetWorkTotalTime(index);
        }

        /// <summary>
        /// Errors reach the player through RespondError inside _AddContent; the caller does not
        /// wait for the result.
        /// </summary>
        public override void UpgradeWorkQueue() => MoreAsync.FireAndForgetTask(_AddContent());

        #endregion

        #region GameComponent Methods

        protected override void AddedToMap()
        {
			base.AddedToMap();
			_UpdateHooks();
        }

		protected override IEnumerable<BuildingComponent> GetSiblings()
		{
			// NOTE: Containers are ordered by unlock level, then by index.
			return base.GetSiblings().OrderBy(b => b.Data.UnlockLevel).ThenBy(b => b.Data.Index);
		}

		protected override void StageChanged()
		{
			base.StageChanged();
			_UpdateHooks();
		}

        /// <summary>
        /// Offers at most two actions: the first token option, enabled while some content is not
        /// working, and the pickup tool, enabled while products wait. With no contents, no actions
        /// are offered.
        /// </summary>
        public override IEnumerable<InteractableComponent.IAction> GetActions(int categoryId = -1)
        {
            if (_contents.Count > 0)
            {
                var actions = new List<InteractableComponent.IAction>();
				var tokenActions = GetTokenActions(0, false);
				if (tokenActions.Count > 0)
                {
					actions.Add(new TokenAction(this, tokenActions[0].Token, Inventory, 1, enabled: WorkingComponents.Count() < _contents.Count));
				}
				if (PickupTool != null)
                {
					actions.Add(new ToolAction(this, PickupTool, enabled: PickupQueueCount > 0));
                }
				return actions;
			}
			return Enumerable.Empty<InteractableComponent.IAction>();
        }

        /// <summary>
        /// Interactions are ignored until the contents are initialised, and again after OnStop.
        /// </summary>
        protected override void DoInteraction()
		{
			if (_isReady)
				base.DoInteraction();
		}

		/// <summary>
		/// Sets "CanSave" for certain child objects which should be always created at the loading so that their names remain unchanged. Parent object must still have "CanSave" false, not to save other unwanted child objects that would otherwise stack up at every save.
		/// </summary>
		public override void OnPostStart()
		{
			// The saveable flags must be set on these children before _Init creates contents. A
			// missing child raises a game error but does not stop the rest of the setup.
			base.OnPostStart();
            var visualObj = GameObject.GetChildByName("Visual");
            if (visualObj == null) { RaiseGameError(new GameError()); }
            else visualObj.SetCanSave();

			var visualCompObj = GameObject.GetChildByName("Visual")?.GetChildByName("GeneratedComposedRoot");
			if (visualCompObj == null) { RaiseGameError(new GameError()); }
			else
			{
				var spritesObj = visualCompObj.GetChildByName("Sprites");
				if (spritesObj == null) { RaiseGameError(new GameError()); }
				else spritesObj.SetCanSave(false);
			}
			if (visualCompObj == null) { RaiseGameError(new GameError()); }
			else
			{
				var pickUpSlotsObj = visualCompObj.GetChildByName("PickupSlots");
				if (pickUpSlotsObj == null) { RaiseGameError(new GameError()); }
				else pickUpSlotsObj.SetCanSave();
			}
			if (visualCompObj == null) { RaiseGameError(new GameError()); }
			else
			{
				var outlineObj = visualCompObj.GetChildByName("outline");
				if (outlineObj == null) { RaiseGameError(new GameError()); }
				else outlineObj.SetCanSave(false);
			}
			if (visualCompObj == null) { RaiseGameError(new GameError()); }
			else
			{
				var anchorsObj = visualCompObj.GetChildByName("OtherAnchors");
				if (anchorsObj == null) { RaiseGameError(new GameError()); }
				else anchorsObj.SetCanSave(false);
			}

			_Init();
			// _numAutoClaim starts at zero, so here this only cancels any earlier scheduled tick.
			_PlanUpdate();
			// Outside the editor, NPC buildings fill every free hook with content at no cost. The
			// loop ends because each new content occupies its hook, so _GetFreeHook eventually
			// returns null.
			if (IsNPC && !MainLoop.IsEditor && ContentData != null)
            {
                var map = Map;
				var hook = _GetFreeHook();
                while (hook != null)
                {
                    var preview = map.CreatePreview(ContentData, hook.WorldPosition, hook);
                    _AddContentObject(preview);

                    hook = _GetFreeHook();
				}
			}
		}

		/// <summary>
		/// Handlers are detached before the hook children are destroyed, so the destroyed contents
		/// raise no events back into this container. Both lists are then cleared.
		/// </summary>
		public override void OnStop()
		{
            _isReady = false;	// NOTE: Stop doing interactions.
            _contents.ForEach((c) => _UnregisterWithContent(c));
			_hooks.ForEach((h) => h.DestroyAllChildren());
            _contents.Clear();
			_hooks.Clear();
			base.OnStop();
		}
		#endregion

		#region Event Handlers

		private void Content_OnWorkReset(object sender, EventArgs e)
        {
			_UpdateWorkState();
		}
		private void Content_OnWorkStarted(object sender, EventArgs e)
        {
			// The sender is passed on as a content so its older pickup entries can be re-marked
			// before the state is merged.
			_OnTokenStarted(sender as ContentComponent);
			_UpdateWorkState();
		}
		private void Content_OnWorkDone(object sender, EventArgs e)
        {
            _UpdateWorkState();
        }

		private void Content_OnWorkProgress(object sender, EventArgs e)
		{
			RaiseWorkProgress();
		}

		private void Content_OnTokenQueued(ProductionComponent self, Token token)
		{
			RaiseTokenQueued(token);
		}
		private void Content_OnTokenStarted(ProductionComponent self, Token token)
		{
			RaiseTokenStarted(token);
		}
		private void Content_OnTokenCompleted(ProductionComponent self, Token token)
		{
			_OnTokenCompleted(self as ContentComponent, token);
		}
		#endregion
	}
}
