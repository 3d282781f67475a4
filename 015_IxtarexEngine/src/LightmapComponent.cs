/*
 * Gives the fast-access mechanism token-based writes to this component's fields and properties.
 * GetLightmapFastToken maps a type-and-member key to a small token for members declared here,
 * stores the hierarchy level in its upper bits, and hands other keys to Component. SetFastValue
 * writes the matching member when level is zero, and otherwise forwards to the base class with the
 * level reduced by one.
 */
namespace Ixtarex.Engine {

    public partial class LightmapComponent : Ixtarex.Engine.Component, Ixtarex.Engine.IBakeable, System.IDisposable, Ixtarex.Engine.INativeReference, Ixtarex.Aspects.IFastAccess {

        /// <summary>
        /// Built on the first token lookup and only read afterwards.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value) {
          if (level != 0) {
            base.SetFastValueAtLevel(token, level - 1, value);
          } else switch (token) {
            // Tokens 10 and 11 name read-only members, so a write to them is accepted and ignored.
            case 10:
            break;
            case 11:
            break;
            case 1:
            lightmapFilePath = (System.String)(value);
            break;
            case 2:
            lightmapTextures = (System.Collections.Generic.List<Ixtarex.Engine.LightmapComponent.LightmapTextures>)(value);
            break;
            case 3:
            self = (System.IntPtr)(value);
            break;
            case 4:
            Disposing = (System.Action)(value);
            break;
            case 5:
            autoDestroy = (System.Boolean)(value);
            break;
            case 6:
            disposed = (System.Boolean)(value);
            break;
            case 7:
            UseTextureArray = (System.Boolean)(value);
            break;
            case 8:
            // Token 8 goes through the property setter, which also sends the absolute path to the
            // native side. Token 1 writes only the field.
            LightmapFilePath = (System.String)(value);
            break;
            case 9:
            UseBaseFileName = (System.Boolean)(value);
            break;
            case 12:
            Owner_private = (System.IntPtr)(value);
            break;
            // Any token not listed raises FastAccessException instead of being ignored.
            default: throw new Ixtarex.Aspects.FastAccessException(token);
          }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls build the
        /// map only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetLightmapFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) {
          if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(12) {
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "lightmapFilePath")]
                                       = 1,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "lightmapTextures")]
                                       = 2,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "self")]
                                       = 3,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "Disposing")]
                                       = 4,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "autoDestroy")]
                                       = 5,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "disposed")]
                                       = 6,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "UseTextureArray")]
                                       = 7,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "LightmapFilePath")]
                                       = 8,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "UseBaseFileName")]
                                       = 9,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "IsDirty")]
                                       = 10,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "Ixtarex.Engine.INativeReference.Self")]
                                       = 11,
            [new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LightmapComponent", "Owner_private")]
                                       = 12
          };
          // Keys not declared here are resolved by Component one level further up.
          if (!__FastAccessMap.TryGetValue(fastTokenKey, out int token)) {
            token = Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
          } else {
            // The level occupies bits 24 and up. For example, token 7 at level 2 becomes 7 | (2 <<
            // 24) = 33554439.
            token |= level << 24;
          }
          return token;
        }
    }

}
