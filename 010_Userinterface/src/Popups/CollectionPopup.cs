/*
 * Holds a popup with no fast-access fields of its own. Its token table is always empty, so every
 * field lookup, get or set is passed on to PopupBase, and the level counts how many classes up the
 * field lives.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;

namespace UserInterface.Popups
{
	[Aspect(typeof(AfterInitScheduler))]
	public class CollectionPopup : PopupBase, IFastAccess
	{
        /// <summary>
        /// Token table for this class. It is created empty, so no key ever resolves here.
        /// </summary>
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        #region Auto-generated Code

        [Aspect(Scope = "Global")]
        [AspectClassTransformation]
        [ReplaceAspect]
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A level above zero means the field lives in a base class, so the call is forwarded
            // with the level reduced by one. At level zero no token is handled, and the default
            // case throws.
            if (level > 0) { base.SetFastValueAtLevel(token, --level, value); return; }
            switch (token)
            {
                default:
                    throw new FastAccessException(token);
            }
        }

        [Aspect(Scope = "Global")]
        [AspectClassTransformation]
        [ReplaceAspect]
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level > 0) return base.GetFastValueAtLevel(token, --level);
            switch (token)
            {
                default:
                    throw new FastAccessException(token);
            }
        }

        [OriginalCode("0.1/FastAccessWeaver", "1.3.3")]
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new int GetFastTokenAndAdjustLevel(FastTokenKey fastTokenKey, int level)
        {
            // The method is synchronized, so only one thread at a time can run this null check and
            // creation.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);

            int fastToken;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastToken))
            {
                // Any unknown key is resolved by PopupBase one class further up.
                fastToken = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            }
            else
            {
                fastToken |= level << 24;
            }

            return fastToken;
        }
        #endregion
	}
}
