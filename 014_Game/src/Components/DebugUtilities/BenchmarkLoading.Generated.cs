/*
 * Maps BenchmarkLoading's two marked fields to small integer tokens and reads or writes them by
 * token through IFastAccess. GetFastAccessToken turns a lookup key into a token. GetFastValue or
 * SetFastValue then handle that token here, or pass it to the base class one level down.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
namespace Game.Components.DebugUtilities
{
	public partial class BenchmarkLoading 
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new Dictionary<FastTokenKey, int>(2)
					{
						{ new FastTokenKey("[Game.dll]Game.Components.DebugUtilities.BenchmarkLoading", "TEMPLATE_NUM_LOADING"), 1 },
						{ new FastTokenKey("[Game.dll]Game.Components.DebugUtilities.BenchmarkLoading", "TEMPLATE_LOADTIMEAVG"), 2 },
					};
			int result;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
				return GetFastTokenAtLevel(fastTokenKey, level + 1);
				
			// The slot number sits in the low bits and the level from bit 24 up. For example, the
			// second field found at level 1 gives 2 | (1 << 24) = 16777218.
			return result | (level << 24);
		}
		
		
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			
			switch (token)
			{
				case 1:
					this.TEMPLATE_NUM_LOADING = (Int32)value;
					break;
				case 2:
					this.TEMPLATE_LOADTIMEAVG = (List<double>)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}
		
		
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
				return base.GetFastValueAtLevel(token, level - 1);
			
			switch (token)
			{
				case 1:
					return TEMPLATE_NUM_LOADING;
				case 2:
					return TEMPLATE_LOADTIMEAVG;
				default:
					throw new FastAccessException(token);
			}
		}
	}
}
