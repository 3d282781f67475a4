using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Game.Components.Cheats
{
  public partial class ProfileCheatComponent
  {
  
    /// <summary>
    /// Lazily built by GetFastAccessToken on first lookup; maps a type-and-member key to its local token, 1 to 8.
    /// </summary>
    private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
  }
}
