/*
 * Ties a CRM-backed user component to the World's CRM manager and answers fast-access reads and
 * writes addressed by a token and a level. A level of 0 means this class, which handles no values
 * itself. Higher levels are passed on to the level-based accessors one step lower. Tokens come
 * from a static per-key map that is created on first use.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Ixtarex.Aspects;
using Ixtarex.Collections;

namespace Ixtarex.Engine
{
	[Component("Online Platform/Business/Crm Base", true)]
	public class CrmBaseComponent : UserComponentBase, IFastAccess
	{
#pragma warning disable 1591

		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		
		protected override void OnCreate()
		{
			// The manager comes from the World's CRM and is assigned before the base OnCreate
			// runs.
			Manager = World.GetCRM();
			
			base.OnCreate();
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so lazy creation of the shared map
		/// cannot race between threads.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetCrmBaseComponentFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(0);
			}
			
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out var result))
			{
				// Keys not in the map are handed to fko with the level raised by one.
				result = fko(fastTokenKey, 1+level);
			}
			else
			{
				// A mapped token carries the level in bits 24 and up, e.g. result 5 at level 2
				// gives 5 | (2<<24) = 33554437.
				result |= (level<<24);
			}
			
			return result;
		}
		
	    void IFastAccess.SetFastValue(int token, int level, object value)
	    {
		    if (level == 0)
		    {
		    }
		    else
		    {
			    // For example, level 2 reaches SetFastValueAtLevel as level 1.
			    SetFastValueAtLevel(token, level-1, value);
		    }
	    }

	    object IFastAccess.GetFastValue(int token, int level)
	    {
		    if (level == 0 )
		    {
			    // Reads at level 0 always return null.
			    return null;
		    }
		    else
		    {
			    return GetFastValueAtLevel(token, level-1);
		    }

	    }
    }
}
