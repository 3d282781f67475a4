#pragma warning disable 108,114

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Game.Components.Map;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Scripting;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings
{
#if _GAME_

    public class StorageToken
    {
        public Token Token { get; }
        public int Amount { get; }

        public StorageToken(Token t, int a) {
            this.Token = t;
            this.Amount = a;
        }
    }
    
    [Component("Buildings/", false), Scriptable]
    public class StorageComponent : BuildingComponent, IFastAccess
    {
        internal static bool dbg_infiniteStorage = false;

        
        public IEnumerable<StorageToken> StoredTokens
        {
            get => Inventory?
                            .GetTokens()
                            .Select(p => new StorageToken(Game.Data.Extensions.TokenExtensions.ToToken(p.Key), p.Value))
                            .Where(t => t.Token != null && t.Token.StorageBuilding == this.Data && t.Token.IsDataScopeActive) ?? 
                   Enumerable.Empty<StorageToken>();
        }

        public int TokenCapacity {
            get
            {
                return INV_Infinite ? 99999 : (Data?.StorageTable?.FirstOrDefault(e => e.Level == StageLevel)?.MaxItems ?? 0);
            }
        }

        public int TokenCount { get => StoredTokens.Sum(t => t.Amount); }

        public bool CanUpgradeStorage { get => StageIndex < NumStages - 1; }

        public float FillPct { get => (float)TokenCount / Math.Max(1, TokenCapacity); }

        public override bool CenterCamOnInteraction => false;

        public StorageComponent() : base(Game.Data.Building.EType.Storage)
        {
        }


        public Task UpgradeStorage(bool showCost = true) => SkipStageAsync(showCost);

        protected override void StageChanged()
        {
            base.StageChanged();
            Inventory?.ClearStorageCache();
            _RefreshBubble();
        }

        protected override void DoInteraction()
        {
            if (IsOperational)
            {
                RaiseOpenMenu();
            }
            else
            {
                base.DoInteraction();
            }
        }

        #region Events
        
        public override void OnPostStart()
        {
            base.OnPostStart();

            InventoryComponent.SafeLoader.OnLoad(this, invCmp => {
                                                                    invCmp.OnTokenListChanged += InvCmp_OnTokenListChanged;
                                                                    InvCmp_OnTokenListChanged(invCmp, EventArgs.Empty);
                                                                 });
        }

        public override void OnStop()
        {
            if (Inventory != null)
            {
                Inventory.OnTokenListChanged -= InvCmp_OnTokenListChanged;
            }

            base.OnStop();
        }

        void InvCmp_OnTokenListChanged(object sender, EventArgs e)
        {
            _RefreshBubble();
            _RefreshEmote();
        }

        void _RefreshBubble() => UpdateBubble(EBubbleType.UpgradesAvail, false);

        void _RefreshEmote()
        {
            if (Data != null)
            {
                if (Data.Emote != null)
                {
                    if (TokenCount >= TokenCapacity)
                    {
                        BroadcastEmote(Data.Emote);
                    }
                    else
                    {
                        ShutEmote(Data.Emote);
                    }
                }
            }
        }

        #endregion
        
        #region Indicators Stuff

        protected override bool RequiresBubble(EBubbleType type)
        {
            if (type == EBubbleType.UpgradesAvail && IsOperational && Inventory?.CanWithdraw(GetCostToAdvanceStage()) == true)
            {
                return true;
            }

            return base.RequiresBubble(type);
        }

        #endregion
        
        #region Tracking

        protected override void TRACK_StageSkip(InventoryComponent.OperationContext opContext)
        {
            new GameEvent("transaction").AddPlayerProgress(this.Player)
                       .AddParam("itemLevel", StageIndex)
                       .AddParam("itemCapacity", TokenCapacity)
                       .AddTransaction("purchase", InventoryComponent.OperationContext.TRACK_STORAGE_UPGRADE, this)
                       .AddProduct("productsSpent", opContext.OriginalTokens)
                       .AddProduct("productsReceived", this)
                       .Record();
        }

        #endregion

        #region INV or DBG

        [DebugAttribute("Inventory")]
        public static bool INV_Infinite
        {
            get => dbg_infiniteStorage;
            set
            {
                if (value != dbg_infiniteStorage)
                {
                    World world = GameDll.World;
                    if(world == null) return;
                    InventoryComponent invComponent = world.GetInventory();
                    if (invComponent != null)
                    {
                        invComponent.DEBUG_SetInfiniteStorage(value);
                    }
                }
            }
        }

        #endregion
    }

#endif
}
