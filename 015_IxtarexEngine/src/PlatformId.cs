/*
 * Gives each targeted platform a fixed integer id from 0 to 9. The values are explicit, so adding
 * a member does not renumber the others.
 */
using Ixtarex.Util;

namespace Ixtarex.Engine
{
   /// <summary>
   /// Id for all targeted platforms	
   /// </summary>
   public enum PlatformId
   {
      Win32              = 0,
      iOS                = 1,
      tvOS               = 2,
      macOS              = 3,
      Android            = 4,
      WindowsPhone8      = 5,
      Windows8           = 6,
      Linux              = 7,
      Steam              = 8,
      
      Nx                 = 9
   }
}
