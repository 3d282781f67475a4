/*
 * Serves as an abstract base for map components the player can interact with. Interact is gated by
 * the component's IsInteractive and by the static InteractionLocked flag. It then asks
 * CheckInteraction and runs DoInteraction, which by default broadcasts through the static
 * OnInteraction event. Actions are exposed as IAction sequences, and DoAction filters them before
 * passing them to HandleActionAsync. Timer helpers all derive from the pair returned by GetTimer.
 * A fast-access section maps five read-only members to integer tokens and hands other levels on to
 * the base class.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using Game.Components.Map;
using System.Linq;
using Game.Utils.TokenTables;
using System.Threading.Tasks;
using System.Collections.Generic;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay.Utils
{
    /// <summary>
    /// The member order here must match s_fastTokenNames and the cases 1 to 5 in GetFastValue,
    /// since a token is a member's position plus one.
    /// </summary>
    [FastToken(nameof(MapArea), nameof(IsInteractive), nameof(AreAlienActionsIgnored), nameof(IsTimerSkippable), nameof(CenterCamOnInteraction))]
    [Component("Buildings/Utils/")]
    public abstract class InteractableComponent : GameComponent, IFastAccess
    {
        /// <summary>
        /// Static, so one subscriber receives interactions from every instance; the sender argument
        /// tells them apart.
        /// </summary>
        public static event InteractionHandler OnInteraction;
        /// <summary>
        /// Shared by all components and settable only inside this assembly; while it is true,
        /// Interact does nothing on any instance.
        /// </summary>
        public static bool InteractionLocked { get; internal set; } = false;

        public abstract MapComponent.Area MapArea { get; }
        public virtual bool IsInteractive => Enabled;
        public virtual bool AreAlienActionsIgnored => false;
        public virtual bool IsTimerSkippable => true;
        public virtual bool CenterCamOnInteraction => true;

        /// <summary>
        /// Null args are dropped without raising anything, and Owner is always overwritten with
        /// this component before subscribers see it.
        /// </summary>
        protected void RaiseInteraction(Args args)
        {
            if (args != null)
            {
                args.Owner = this;
                OnInteraction?.Invoke(this, args);
            }
        }

        protected void RaiseInteraction(EInteractionType itype = EInteractionType.UNKNOWN)
        {
            RaiseInteraction(new Args(itype));
        }

        protected virtual bool CheckInteraction() { return true; }

        protected virtual void DoInteraction()
        {
            RaiseInteraction();
        }

        /// <summary>
        /// Order matters: the cheap interactive and lock checks run first, so CheckInteraction is
        /// never called on a disabled or locked component.
        /// </summary>
        public void Interact()
        {
            if (IsInteractive && !InteractionLocked)
            {
                bool interact = CheckInteraction();
                if (interact)
                {
                        DoInteraction();
                }
            }
        }

        public virtual IEnumerable<IAction> GetActions(int categoryId = -1) => Enumerable.Empty<IAction>();
        public virtual IEnumerable<IAction> GetSubActions(int index) => Enumerable.Empty<IAction>();
        /// <summary>
        /// Starts HandleActionAsync through MoreAsync.FireAndForgetTask and returns without a task;
        /// unlike DoAction, it skips the IsHandled and alien-origin filters.
        /// </summary>
        protected void HandleAction(IAction action, int index) => MoreAsync.FireAndForgetTask(HandleActionAsync(action, index));
        protected virtual Task HandleActionAsync(IAction action, int index) => Task.CompletedTask;
        #region Fast access
        void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValue(token, level, value);
        object IFastAccess.GetFastValue(int token, int level) => GetFastValue(token, level);

        /// <summary>
        /// Tokens 1 to 5 are the FastToken members, all read-only, so setting them does nothing.
        /// </summary>
        protected new void SetFastValue(int token, int level, object value)
        {
            // Level counts class layers upward, and each layer strips one before delegating. At
            // level 0 a valid token 1 to 5 is silently ignored and any other token throws.
            if (level != 0)
                base.SetFastValue(token, level - 1, value);
            else if (token < 1 || token > 5)
                throw new FastAccessException(token);
        }

        protected new object GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValue(token, level - 1);
            // Tokens are 1-based, so case 1 is the first FastToken member, MapArea.
            switch (token)
            {
                case 1: return MapArea;
                case 2: return IsInteractive;
                case 3: return AreAlienActionsIgnored;
                case 4: return IsTimerSkippable;
                case 5: return CenterCamOnInteraction;
                default: throw new FastAccessException(token);
            }
        }

        private static readonly string[] s_fastTokenNames = { nameof(MapArea), nameof(IsInteractive), nameof(AreAlienActionsIgnored), nameof(IsTimerSkippable), nameof(CenterCamOnInteraction) };

        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            // The lookup matches only this exact assembly-qualified type name; a name outside the
            // array gives -1 and is passed to GetFastAccessToken with level + 1.
            int index = fastTokenKey.TypeName == "[Game.dll]Game.Components.Gameplay.Utils.InteractableComponent" ? Array.IndexOf(s_fastTokenNames, fastTokenKey.MemberName) : -1;
            // The token keeps the level in the bits from 24 upward and the index in the low bits.
            // For example, IsTimerSkippable at level 2 has index 3, giving 4 | (2 << 24) =
            // 33554436.
            return index < 0 ? GetFastAccessToken(fastTokenKey, level + 1) : (index + 1) | (level << 24);
        }
        #endregion

        public Task DoAction(IAction action, int index = -1)
        {
            // An already-handled action completes at once without reaching HandleActionAsync.
            if (action.IsHandled) return Task.CompletedTask;
            // Origin is compared by reference, so an action built by any other component instance
            // is ignored when AreAlienActionsIgnored is true.
            if (AreAlienActionsIgnored && action.Origin != this) return Task.CompletedTask;
            return HandleActionAsync(action, index);
        }

        /// <summary>
        /// Item1 is read as time left and Item2 as total time by the two helpers below; the default
        /// is zero for both.
        /// </summary>
        public virtual (TimeSpan, TimeSpan) GetTimer(int index = -1) => (TimeSpan.Zero, TimeSpan.Zero);
        public TimeSpan GetTimerTimeLeft(int index = -1) => GetTimer(index).Item1;
        public TimeSpan GetTimerTotalTime(int index = -1) => GetTimer(index).Item2;
        public virtual ITokenTable GetTimerSkipCost(int index = -1) => BaseTokenTable.Empty;
        public virtual void SkipTimer(int index = -1) { }
        /// <summary>
        /// The default runs the synchronous SkipTimer and returns an already-completed task, so
        /// overriding SkipTimer alone is enough.
        /// </summary>
        public virtual Task SkipTimerAsync(int index = -1) { SkipTimer(index); return Task.CompletedTask; }

        public delegate void InteractionHandler(InteractableComponent sender, Args args);
        public enum EInteractionType
        {
            UNKNOWN,
            ActionList,
            DraggableActionList,
            Timer,
            SkippableTimer,
            CustomMenu,
            LongClick,
            LongClickHold,
        }

        public class Args
        {
            public InteractableComponent Owner { get; internal set; }
            public EInteractionType Type { get; }
            public string MenuID { get; }
            public bool IsVisiting { get; }

            internal Args(EInteractionType type) { Type = type; }
            /// <summary>
            /// Menu arguments always carry the CustomMenu type.
            /// </summary>
            internal Args(string menuId, bool isVisiting) : this(EInteractionType.CustomMenu) { MenuID = menuId; IsVisiting = isVisiting; }
        }

        public interface IAction
        {
            InteractableComponent Origin { get; }
            bool IsHandled { get; }
            bool IsEnabled { get; }
            string Id { get; }
            string Name { get; }
            string Desc { get; }
            string Image { get; }
            bool HasLevel { get; }
            int Level { get; }
            string ProjectID { get; }
            bool HasCost { get; }
            ITokenTable Cost { get; }
            bool HasTimer { get; }
            TimeSpan Timer { get; }
            bool HasQuantities { get; }
            int CurrentQuantity { get; }
            int RequestedQuantity { get; }
            bool HasResults { get; }
            ITokenTable Results { get; }
            bool HasResultQuantity { get; }
            int ResultQuantity { get; }
            bool IsTool { get; }
            bool IsDraggable { get; }
        }

        public abstract class BaseAction : IAction
        {
            /// <summary>
            /// Flags combine bitwise; for example, Cost | Timer = 0x6 makes both HasCost and
            /// HasTimer true while the others stay false.
            /// </summary>
            [Flags]
            protected enum EFeatures
            {
                None = 0x0,
                Level = 0x1,
                Cost = 0x2,
                Timer = 0x4,
                Quantities = 0x8,
                Results = 0x10
            }

            public InteractableComponent Origin { get; }
            public bool IsHandled { get; internal set; }
            public bool IsEnabled { get; private set; }
            public virtual string Id => string.Empty;
            public virtual string Name => string.Empty;
            public virtual string Desc => string.Empty;
            public virtual string Image => string.Empty;
            public bool HasLevel => (_features & EFeatures.Level) != 0;
            public virtual int Level => -1;
            public virtual string ProjectID => string.Empty;
            public bool HasCost => (_features & EFeatures.Cost) != 0;
            public virtual ITokenTable Cost => null;
            public bool HasTimer => (_features & EFeatures.Timer) != 0;
            /// <summary>
            /// When not overridden, the values default to -1 seconds, -1, an empty string or null;
            /// the Has flags come only from the constructor's features.
            /// </summary>
            public virtual TimeSpan Timer => TimeSpan.FromSeconds(-1.0);
            public bool HasQuantities => (_features & EFeatures.Quantities) != 0;
            public virtual int CurrentQuantity => -1;
            public virtual int RequestedQuantity => -1;
            public bool HasResults => (_features & EFeatures.Results) != 0;
            public virtual ITokenTable Results => null;
            /// <summary>
            /// Mirrors HasResults, so a result quantity is reported whenever results are.
            /// </summary>
            public bool HasResultQuantity => HasResults;
            /// <summary>
            /// Takes the Amount of the first entry in Results, or -1 when Results is null or has no
            /// entries.
            /// </summary>
            public int ResultQuantity => ((IEnumerable<ITokenTableEntry>)Results)?.FirstOrDefault()?.Amount ?? -1;
            public bool IsTool { get; protected set; } = false;	// whether or not this action can be equipped or used as a tool
            public bool IsDraggable { get; protected set; } = false;	// whether or not this action can be selected as a draggable item

            private EFeatures _features = (EFeatures)0;

            /// <summary>
            /// IsEnabled and the features are fixed at construction, and IsHandled always starts
            /// false and can be set only from inside this assembly.
            /// </summary>
            protected BaseAction(InteractableComponent origin, bool enabled = true, EFeatures features = (EFeatures)0x0)
            {
                _features = features;
                Origin = origin;
                IsHandled = false;
                IsEnabled = enabled;
            }
        }
    }
}
