/*
 * Reads and writes eight members of ProfileCheatComponent through integer tokens rather than by
 * member name. GetFastAccessToken turns a type-and-member key into a token and ORs in the
 * hierarchy level shifted left 24 bits. A key not found here is passed to BaseCheatComponent with
 * level + 1. SetFastValue and GetFastValue take that level back: a nonzero level is decremented
 * and forwarded to the base class's handlers, and level 0 picks the member by token. The only
 * shared state is the static map, built on the first token lookup.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Util;


namespace Game.Components.Cheats
{
  public partial class ProfileCheatComponent : Ixtarex.Aspects.IFastAccess
  {

    #line default
    void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
    {
      // Tokens 1 to 3 write the backing fields directly, while 4 to 8 go through the property
      // setters, so SetLevel and SetXP run for 7 and 8. The unboxing cast needs a boxed int: a
      // boxed long or null value throws, not just converts.
      if (level != 0) base.__SetFastValue(token, level - 1, value); else switch (token)
      {
        case 1:
          currencyToGive = (int)value; break;
        case 2:
          rawToGive = (int)value; break;
        case 3:
          finishedToGive = (int)value; break;
        case 4:
          CurrencyToGive = (int)value; break;
        case 5:
          RawToGive = (int)value; break;
        case 6:
          FinishedToGive = (int)value; break;
        case 7:
          Level = (int)value; break;
        case 8:
          XP = (int)value; break;
        default:
          // A token with no member at this level cannot be served, so it fails instead of being
          // ignored.
          throw new Ixtarex.Aspects.FastAccessException(token);
      }
    }

    #line default
    /// <summary>
    /// Mirror of SetFastValue with the same token numbering; both switches and the map in GetFastAccessToken must
    /// stay in step when a member is added.
    /// </summary>
    object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
    {
      // Same token numbering as the switch in SetFastValue, written as a chain of conditionals.
      // For example, token 7 reads the Level property, which returns 0 in the editor outside play
      // mode; the result comes back boxed.
      return level != 0 ? base.__GetFastValue(token, level - 1) : (object)(token != 1 ? (token != 2 ? (token != 3 ? (token != 4 ? (token != 5 ? (token != 6 ? (token != 7 ? (token != 8 ? throw new FastAccessException(token) : XP) : (int)Level) : (int)FinishedToGive) : (int)RawToGive) : (int)CurrencyToGive) : (int)finishedToGive) : (int)rawToGive) : (int)currencyToGive);
    }

    #line default
    /// <summary>
    /// On a static method this locks on the type, so two threads cannot both see a null map and
    /// build it twice.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.Synchronized)]
    protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
    {
      // Field and property names that differ only in case, such as currencyToGive and
      // CurrencyToGive, get separate tokens.
      if (__FastAccessMap == null)
        __FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>(8)
          {
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "currencyToGive")] = 1,
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "rawToGive")] = 2,
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "finishedToGive")] = 3,
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "CurrencyToGive")] = 4,
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "RawToGive")] = 5,
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "FinishedToGive")] = 6,
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "Level")] = 7,
            [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Cheats.ProfileCheatComponent", "XP")] = 8,
          };
      // A hit keeps the local token and stores the level above bit 24; for example "Level" asked
      // at level 2 gives 7 | (2 << 24) = 33554439. A miss asks the base class one level higher.
      int token;
      if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
        token = BaseCheatComponent.GetFastAccessToken(fastTokenKey, level + 1);
      else
        token |= level << 24;
      return token;
    }
  }
}
