/*
 * Defines progression tasks that track tokens by origin building, token type or token ID. The
 * collect variants add the positive change of each deposit that IsValidDeposit accepts, capped at
 * TotalAmount. The get variant reads the current inventory quantity instead. The timed variant
 * keeps one timestamp per collected unit and counts only those inside a sliding window. Hint
 * methods resolve a token's origin building on the map, or in the building table, through
 * DetermineOrigin.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ESet = System.Collections.Generic.HashSet<string>;

using Newtonsoft.Json;

using Game.Utils;
using Game.Data;
using Game.Data.Extensions;
using Game.Components.PlayerProfile;
using static Game.Components.PlayerProfile.InventoryComponent;
using static Game.Components.PlayerProfile.InventoryComponent.OperationContext;

using DateTime = System.DateTime;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;

namespace Game.Progression
{
    [Serializable]
    public abstract class TokenOriginTaskInfo : BaseTokenTaskInfo
    {
        public string BuildingID => Data.ParamID;
        public Building Building => BuildingID.ToBuilding();
        

        /// <summary>
        /// Passes ECheckType.ByOrigin to the base; ParamID names the origin building.
        /// </summary>
        public TokenOriginTaskInfo() : base(ECheckType.ByOrigin) {}



        protected override BuildingComponent CalcHint() => Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Id == BuildingID) ?? base.CalcHint();
        protected override Building CalcAltHint() => Building ?? base.CalcAltHint();
    }

    [Serializable]
    public class CollectTokenOriginTaskInfo : TokenOriginTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override string Message => GetLabelID("task.collect_token_by_origin").LocString(Building?.Name, TotalAmount);



        /// <summary>
        /// Only increases whose reason IsValidDeposit accepts are counted; spending and rejected
        /// reasons are ignored. The amount added is clamped. Example: counter 8, target 10,
        /// quantity 5→9 gives min(10, 12) = 10 and completes.
        /// </summary>
        protected override void OnTokenChanged(int oldQty, int newQty, EReason reason)
        {
            base.OnTokenChanged(oldQty, newQty, reason);
            if (!IsCompleted)
            {
                if (newQty > oldQty && IsValidDeposit(reason))
                {
                    counter = Math.Min(TotalAmount, counter + (newQty - oldQty));
                    if (counter >= TotalAmount)
                    {
                        Complete();
                    }
                    else
                    {
                        Progress();
                    }
                }
            }
        }
    }


    [Serializable]
    public abstract class TokenTypeTaskInfo : BaseTokenTaskInfo
    {
        public string TokenTypeID => Data.ParamID;
        public Token.EType TokenType => TokenTypeID.ParseEnum<Token.EType>();


        
        public TokenTypeTaskInfo() : base(ECheckType.ByType) {}



        protected IEnumerable<Token> GetTokens() => Tokens.ActiveTokens.Where(t => t.Type == TokenType);
        protected Token GetAnyToken() => Tokens.ActiveTokens.FirstOrDefault(t => t.Type == TokenType);
        
        

        /// <summary>
        /// Gathers the origin buildings of every active token of the type, removes duplicates and
        /// hints at the one with the lowest UnlockLevel.
        /// </summary>
        protected override BuildingComponent CalcHint()
            => GetTokens().SelectMany(t => t.DetermineOrigin(Owner.Context.World, out _)).Distinct().OrderBy(b => b.Data.UnlockLevel).FirstOrDefault() ?? base.CalcHint();
        /// <summary>
        /// The same choice made from the out Building of each DetermineOrigin call; tokens with no
        /// origin are skipped.
        /// </summary>
        protected override Building CalcAltHint()
            => GetTokens().Select(t => { t.DetermineOrigin(Owner.Context.World, out var building); return building; }).Where(b => b != null).OrderBy(b => b.UnlockLevel).FirstOrDefault() ?? base.CalcAltHint();
    }

    [Serializable]
    public class CollectTokenTypeTaskInfo : TokenTypeTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override string Message => GetLabelID($"task.collect_token_type_{TokenTypeID.ToLower()}").LocString(TotalAmount);



        protected override void OnTokenChanged(int oldQty, int newQty, EReason reason)
        {
            base.OnTokenChanged(oldQty, newQty, reason);
            if (!IsCompleted)
            {
                if (newQty > oldQty && IsValidDeposit(reason))
                {
                    counter = Math.Min(TotalAmount, counter + (newQty - oldQty));
                    if (counter >= TotalAmount)
                    {
                        Complete();
                    }
                    else
                    {
                        Progress();
                    }
                }
            }
        }
    }


    [Serializable]
    public abstract class TokenTaskInfo : BaseTokenTaskInfo
    {
        public string TokenID => Data.ParamID;
        public Token Token => TokenID.ToToken();


        
        public TokenTaskInfo() : base(ECheckType.ById) {}



        /// <summary>
        /// Uses the first placed origin of the token; a null Token or no origin falls back to the
        /// base.
        /// </summary>
        protected override BuildingComponent CalcHint()
            => Token?.DetermineOrigin(Owner.Context.World, out _).FirstOrDefault() ?? base.CalcHint();
        protected override Building CalcAltHint()
        {
            Building building = null;
            Token?.DetermineOrigin(Owner.Context.World, out building);
            return building ?? base.CalcAltHint();
        }
    }

    [Serializable]
    public class GetTokenTaskInfo : TokenTaskInfo
    {
        /// <summary>
        /// Reads the live inventory quantity, capped at TotalAmount. A missing context or inventory
        /// reads as 0.
        /// </summary>
        public override int CurrentAmount => Math.Min(TotalAmount, Owner.Context?.Inventory?.GetToken(TokenID) ?? 0);
        public override string Message => GetLabelID("task.todo_get_token").LocString(Token?.Name, TotalAmount);



        /// <summary>
        /// Completes at once if the player already holds enough.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            if (CurrentAmount >= TotalAmount)
            {
                Complete();
            }
        }
        /// <summary>
        /// Progress is raised before the completion check. The test uses the absolute quantity, not
        /// the change.
        /// </summary>
        protected override void OnTokenChanged(int oldQty, int newQty)
        {
            base.OnTokenChanged(oldQty, newQty);
            if (!IsCompleted)
            {
                Progress();
                if (newQty >= TotalAmount)
                {
                    Complete();
                }
            }
        }
    }

    [Serializable]
    public class CollectTokenTaskInfo : TokenTaskInfo
    {
        public int counter;


        public override int CurrentAmount => counter;
        public override string Message => GetLabelID("task.todo_collect_token").LocString(Token?.Name, TotalAmount);



        /// <summary>
        /// Same deposit-delta accumulation as the other collect tasks, for a single token ID.
        /// </summary>
        protected override void OnTokenChanged(int oldQty, int newQty, EReason reason)
        {
            base.OnTokenChanged(oldQty, newQty, reason);
            if (!IsCompleted)
            {
                if (newQty > oldQty && IsValidDeposit(reason))
                {
                    counter = Math.Min(TotalAmount, counter + (newQty - oldQty));
                    if (counter >= TotalAmount)
                    {
                        Complete();
                    }
                    else
                    {
                        Progress();
                    }
                }
            }
        }
    }

    [Serializable]
    public class TimedCollectTokenTaskInfo : TokenTaskInfo
    {
        /// <summary>
        /// Holds one entry per collected unit, so a deposit of 3 adds three identical timestamps.
        /// </summary>
        public Timestamps timestamps = new Timestamps();



        public override int CurrentAmount => _GetCounter();
        public override string Message => GetLabelID("task.timed_collect_token").LocString(Token?.Name, TotalAmount, Minutes);
        /// <summary>
        /// Window length comes from ParamAmount2. Minutes uses integer division, so 90 seconds
        /// shows as 1.
        /// </summary>
        public int Seconds => Data.ParamAmount2;
        public int Minutes => Seconds / 60;
        public DateTime Start => ServerTime.Now.AddSeconds(-Seconds);



        /// <summary>
        /// Trims timestamps before Start, then counts the rest. Reading CurrentAmount therefore
        /// also changes the stored timestamps.
        /// </summary>
        private int _GetCounter()
        {
            timestamps.TrimEarlier(Start);
            return timestamps.Count;
        }
        protected override void OnTokenChanged(int oldQty, int newQty, EReason reason)
        {
            base.OnTokenChanged(oldQty, newQty, reason);
            if (!IsCompleted)
            {
                if (newQty > oldQty && IsValidDeposit(reason))
                {
                    var delta = newQty - oldQty;
                    var now = ServerTime.Now;
                    for (int i = 0; i < delta; ++i)
                    {
                        timestamps.Add(now);
                    }
                    // Completion is judged on units inside the window only. Units collected
                    // earlier than Seconds ago no longer count.
                    var counter = _GetCounter();
                    if (counter >= TotalAmount)
                    {
                        Complete();
                    }
                    else
                    {
                        Progress();
                    }
                }
            }
        }
    }

    [Serializable]
    public class ReachLevelTaskInfo : GetTokenTaskInfo
    {
        /// <summary>
        /// Reuses GetTokenTaskInfo's inventory-quantity logic, but HasAmount is false and there is
        /// no building hint.
        /// </summary>
        public override bool HasAmount => false;
        public override string Message => GetLabelID("task.todo_reach_level").LocString(TotalAmount);


        protected override BuildingComponent CalcHint() => default;
    }
}
