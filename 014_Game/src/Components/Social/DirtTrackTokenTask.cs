using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Economy;
using Game.Utils;
using Ixtarex.Aspects;

namespace Game.Components.Social
{
    [DebuggerDisplay("Task : ID={UniqueID}, Token={Token.Id}")]
    [FastAccess]
    public class DirtTrackTokenTask : DirtTrackBaseTask
    {
        /// <summary>
        /// Setting the id resolves the token from Tokens.Table; an unknown id leaves the token
        /// null.
        /// </summary>
        private string _tokenId;
        public string TokenId
        {
            get => _tokenId;
            set
            {
                if (_tokenId != value)
                {
                    _tokenId = value;
                    _token = Tokens.Table.GetByKey(_tokenId)?.Data;
                    OnPropertyChanged("TokenId");
                }
            }
        }

        Token _token;
        public Token Token => _token;

        /// <summary>
        /// The three overrides below fall back to the base data when no token is resolved.
        /// </summary>
        public override int UnlockLevel => _token?.UnlockLevel ?? base.UnlockLevel;
        public override string Desc => Data?.DescriptionID.LocString(GoalQuantity, _token?.Name);
        public override string ImagePath => _token?.ProductionWheelIcon ?? base.ImagePath;


        public DirtTrackTokenTask() { }

        public DirtTrackTokenTask(GameComponent owner, CompetitionLeague league,
                                CompetitionDifficulty difficulty, CompetitionTask data,
                                Random rng, bool available) : base(owner, league, difficulty, data, rng, available)
        {
            List<Token> toks;
            switch (data.Type)
            {
                case ECompetitionTaskType.TransformedToken:
                    // Transformed tasks draw from transformed and car tokens in production scope.
                    // Every other task type uses assignable production tokens.
                    toks = Tokens.Table.Where(t => (t.Type == Token.EType.Transformed || t.Type == Token.EType.Cars) && t.IsProductionScope).ToList();
                    break;
                case ECompetitionTaskType.AssignableToken:
                default:
                    toks = Tokens.Table.Where(t => t.Type == Token.EType.Assignable && t.IsProductionScope).ToList();
                    break;
            }

            // With an empty pool the token stays null and GoalQuantity keeps its int.MaxValue
            // default.
            if (toks.Count > 0)
            {
                _token = toks[rng.Next(toks.Count)];
                _tokenId = _token.Id;

                // Reuses the base Ratio, so the production time scales with the same roll as
                // duration and points.
                var scaledProductionTime = Ratio.LerpI(Difficulty.MinDuration, Difficulty.MaxDuration);
                var tokProdTime = _token.Recipe.TimeToProduce.Seconds;
                if (tokProdTime > 0)
                {
                    // The goal is the number of tokens producible in the scaled time, times the
                    // multiplier, with a minimum of 1. For example, a multiplier of 2, a scaled
                    // time of 600 and a TimeToProduce.Seconds of 120 give a goal of 10.
                    GoalQuantity = Math.Max(1, (int)Math.Ceiling((double)(data.QtyMultiplier * scaledProductionTime / tokProdTime)));
                }
                else
                {
                    // Used when the recipe's TimeToProduce.Seconds is zero or less.
                    GoalQuantity = 999;
                }
            }

            if (DirtTrackComponent.EasyTask)
            {
                CurrentQuantity = GoalQuantity - 1;
            }
        }

        public override void Start()
        {
            base.Start();

            // Unsubscribing first keeps Start and Resume from attaching the handler twice.
            Owner.Inventory.OnDeposit -= Inventory_OnDeposit;
            Owner.Inventory.OnDeposit += Inventory_OnDeposit;
        }

        public override void Resume()
        {
            base.Resume();

            Owner.Inventory.OnDeposit -= Inventory_OnDeposit;
            Owner.Inventory.OnDeposit += Inventory_OnDeposit;
        }

        public override void Stop()
        {
            Owner.Inventory.OnDeposit -= Inventory_OnDeposit;

            base.Stop();
        }

        /// <summary>
        /// Only production deposits count. Each entry matching the task's token adds its full
        /// amount, and IncreaseQuantity clamps the total at the goal.
        /// </summary>
        private void Inventory_OnDeposit(InventoryComponent.OperationContext context)
        {
            if (context.Reason == InventoryComponent.OperationContext.EReason.Production)
            {
                foreach (var entry in context.Tokens)
                {
                    if (entry.Token == Token)
                    {
                        IncreaseQuantity(entry.Amount);
                    }
                }
            }
        }

    }  // DirtTrackTokenTask

}  // namespace Game.Components.Social
