/*
 * Base class for progression tasks that follow how much of a token the player holds; the target is
 * Data.ParamAmount. While the task is active, it listens to the inventory's token-changed and
 * deposit events. Each token is tested with a predicate chosen by CheckType against Data.ParamID,
 * and matching changes are passed to two virtual OnTokenChanged overloads for subclasses.
 * OnActivate subscribes and OnDeactivate unsubscribes, both behind the same null check on
 * Owner.Context.Inventory.
 */
using Game.Components.PlayerProfile;

namespace Game.Progression
{
    using Data;
    using Components;
    using Utils;
    using Utils.TokenTables;
    using PlayerProfile = Game.Components.PlayerProfile;

    [System.Serializable]
    public abstract class BaseTokenTaskInfo : TaskInfo
    {
        #region Internal Types

        protected enum ECheckType
        {
            ById,
            ByType,
            ByOrigin,
            ByCategory
        }

        private delegate bool _Predicate(Token token);

        #endregion

        protected ECheckType CheckType { get; }

        #region Properties

        public override int TotalAmount
        {
            get { return Data.ParamAmount; }
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// The parameterless constructor uses ById matching.
        /// </summary>
        public BaseTokenTaskInfo() : this(ECheckType.ById)
        {
        }

        protected BaseTokenTaskInfo(ECheckType checkType)
        {
            CheckType = checkType;
        }

        private bool _TestById(Token t)
        {
            return t.Id == Data.ParamID;
        }

        private bool _TestByType(Token t)
        {
            // Matches when the enum name of the token type equals ParamID as a string.
            return t.Type.ToString() == Data.ParamID;
        }

        private bool _TestByOrigin(Token t)
        {
            Building origin;
            // A token whose origin cannot be found yields null and never matches.
            t.DetermineOrigin(Owner.Context.World, out origin);
            return origin != null && origin.Id == Data.ParamID;
        }

        private bool _TestByCategory(Token t)
        {
            // ParamID is a comma-separated list of fragments, each trimmed, and a token matches if
            // its Id contains any of them. For example, "wood, stone" matches "plank_wood". An
            // empty entry, as in "a,,b", matches every token, because any string contains "".
            string[] IDs = Data.ParamID.Split(',');
            foreach (string id in IDs)
                if (t.Id.Contains(id.Trim())) return true;
            return false;
        }

        /// <summary>
        /// Any other CheckType value falls back to ById.
        /// </summary>
        private _Predicate _GetPredicate()
        {
            switch (CheckType)
            {
                case ECheckType.ById      : return _TestById;
                case ECheckType.ByType    : return _TestByType;
                case ECheckType.ByOrigin  : return _TestByOrigin;
                case ECheckType.ByCategory: return _TestByCategory;
                default                   : return _TestById;
            }
        }

        /// <summary>
        /// Deposits with reason CHEAT, Gift, ClanHelp or OrderHelp count as invalid, and every
        /// other reason counts as valid. Nothing in this class calls it; subclasses decide when to
        /// apply it.
        /// </summary>
        protected bool IsValidDeposit(PlayerProfile.InventoryComponent.OperationContext.EReason reason)
        {
            switch (reason)
            {
                case PlayerProfile.InventoryComponent.OperationContext.EReason.CHEAT:
                case PlayerProfile.InventoryComponent.OperationContext.EReason.Gift:
                case PlayerProfile.InventoryComponent.OperationContext.EReason.ClanHelp:
                case PlayerProfile.InventoryComponent.OperationContext.EReason.OrderHelp:
                    return false;
            }
            return true;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            
            if (Owner.Context?.Inventory != null)
            {
                Owner.Context.Inventory.OnTokenChanged += _OnTokenChanged;
                Owner.Context.Inventory.OnDeposit      += _OnDeposit;
            }
        }

        protected override void OnDeactivate()
        {
            if (Owner.Context?.Inventory != null)
            {
                Owner.Context.Inventory.OnTokenChanged -= _OnTokenChanged;
                Owner.Context.Inventory.OnDeposit -= _OnDeposit;
            }

            base.OnDeactivate();
        }

        /// <summary>
        /// Rebuilds the old quantity as the current holding minus the deposited amount. For
        /// example, holding 15 after a deposit of 5 reports (10, 15) along with the deposit reason.
        /// </summary>
        private void _OnDeposit(PlayerProfile.InventoryComponent.OperationContext context)
        {
            _Predicate predicate = _GetPredicate();
            foreach (ITokenTableEntry table in context.Tokens)
            {
                if (predicate(table.Token))
                {
                    int    val = Owner.Context.Inventory.GetToken(table.Token);
                    OnTokenChanged(val - table.Amount, val, context.Reason);
                }
            }
        }

        /// <summary>
        /// The change reason is received but not passed on; matching tokens go to the two-argument
        /// overload.
        /// </summary>
        private void _OnTokenChanged(Token                                                      token, int oldQty, int newQty,
                                     PlayerProfile.InventoryComponent.OperationContext.EReason reason)
        {
            if (_GetPredicate()(token))
            {
                OnTokenChanged(oldQty, newQty);
            }
        }

        /// <summary>
        /// Called for deposits only; it is empty here and subclasses override it.
        /// </summary>
        protected virtual void OnTokenChanged(int oldQty, int newQty, PlayerProfile.InventoryComponent.OperationContext.EReason reason)
        {
        }

        /// <summary>
        /// Called for token-changed events only; it is empty here.
        /// </summary>
        protected virtual void OnTokenChanged(int oldQty, int newQty)
        {
        }

        #endregion
    }
}
