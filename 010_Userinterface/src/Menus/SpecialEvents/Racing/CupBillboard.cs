/*
 * A UI control that declares no fields of its own but takes part in the fast-access scheme by
 * forwarding everything to its base control. Get and set calls with a nonzero level step down one
 * level and delegate to the base. At level zero, every token throws, because this class registers
 * none. Its token lookup uses an empty map, so every field name is resolved by Control, one level
 * further up.
 */
using System.Collections.Generic;
using Game.Data.Racing;
using Game.Data;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI;
using Ixtarex.Aspects;
using UserInterface.Managers;
using UserInterface.Popups;
using Ixtarex.Engine;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    class CupBillboard : Control, IFastAccess
    {
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public CupBillboard()
        {
        }

        #region FAST ACCESS ASPECTS
        void IFastAccess.SetFastValue ( int token, int level, object value )
        {
            // A nonzero level means the token belongs to an ancestor, so it is passed on with the
            // level reduced by one.
            if ( level != 0 )
            {
                this.SetFastValueAtLevel ( token, level - 1, value );
                return;
            }

            switch ( token )
            {
                default: throw new FastAccessException ( token );
            }
        }
        
        object IFastAccess.GetFastValue ( int token, int level )
        {
            if ( level != 0 )
            {
                return this.GetFastValueAtLevel ( token, level - 1 );
            }
            switch ( token )
            {
                default: throw new FastAccessException ( token );
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl ( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        protected static new int ayg ( FastTokenKey fastTokenKey, int level )
        {
            if ( __FastAccessMap == null ) __FastAccessMap = new global::System.Collections.Generic.Dictionary<FastTokenKey, int> ( 0 )
            {
            };
            int token;
            // The map is always empty here, so the first branch always runs and the key is
            // resolved by Control at level + 1.
            if ( !__FastAccessMap.TryGetValue ( fastTokenKey, out token ) ) token = Control.GetFastTokenAtLevel ( fastTokenKey, level + 1 );
            else token |= level << 24;
            return token;
        }
        #endregion
   
    }
}
