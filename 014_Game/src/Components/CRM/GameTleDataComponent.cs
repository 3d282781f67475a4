/*
 * Signals its own SafeLoader once the player profile component has loaded, so other code can wait
 * on this component and know the profile is available. It defines no fast-access members of its
 * own, so token lookups and reads are passed on to GameComponent.
 */
using System.Collections.Generic;
using EngineOnline.Engine;
using Game.Data.SemEvents;
using Game.Utils;
using Ixtarex.Util;
using Game.Data.Extensions;
using Game.Data;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Game.Components.Gameplay.MiniGames.Events;
using static Game.Data.MiniGameEvents.Calendar;
using Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components.CRM
{
    [Ixtarex.Engine.Component("CRM/", false)]
    public class GameTleDataComponent : GameComponent, Ixtarex.Aspects.IFastAccess
    {
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        public override void OnPostStart()
        {
            base.OnPostStart();

            // The callback is registered under this instance, which lets OnStop cancel it by the
            // same key.
            PlayerProfileComponent.SafeLoader.OnLoad(this, player =>
            {
                SafeLoader.RaiseLoad(this);
            });
        }

        public override void OnStop()
        {
            // Cancelling first keeps a profile load that happens after stop from raising this
            // component's loader again.
            PlayerProfileComponent.SafeLoader.CancelOnLoad(this);
            SafeLoader.ClearInstance(this);
            base.OnStop();
        }
        public static readonly SafeLoader<GameTleDataComponent> SafeLoader = new SafeLoader<GameTleDataComponent>();
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level > 0) {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else {
            // The class has no fast-access members, so writes at level zero are silently ignored.
            switch (token)
    {
        
    }
            }
        }

 
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level > 0) {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            else {
            // Reads at level zero always throw, since no token belongs to this class.
            switch (token)
    {
        default:throw new Ixtarex.Aspects.FastAccessException(token);
    }
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // The map is empty, so every key falls through to GameComponent with the level
            // increased by one.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = GameComponent.GetFastAccessToken(fastTokenKey, level + 1);
            else token |= (level << 24);
            return token;
        }
    }
}
