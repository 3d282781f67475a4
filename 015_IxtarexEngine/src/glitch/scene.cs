/*
 * Byte-sized culling kinds; EAC_COUNT is 6, and EAC_UNKNOWN takes 255, the byte maximum.
 */
namespace glitch.scene
{
        public enum E_CULLING_TYPE : byte
        {
            EAC_OFF,
            EAC_BOX,
            EAC_FRUSTUM_BOX,
            EAC_FRUSTUM_SPHERE,
            EAC_FRUSTUM_BOX_3,
            EAC_ALWAYS_FAIL,
            EAC_COUNT,
            EAC_UNKNOWN = 255
        }
}
