/*
 * Numeric codes that tag animation channels by what they drive: node transform parts, camera and
 * light parameters, material effect colors, particle parameters and shader parameters. The codes
 * form a uint enum nested in a static class, so callers write SChannel.Type. Static members of the
 * continuous, discrete and joint transformation channel classes are imported so they can be named
 * unqualified. Many composite channels are followed directly by their per-component sub channels,
 * so in those groups a component code is the composite code plus one plus the component index.
 */
using glitch.core;
using glitch.math;
using System;
using static glitch.collada.SContinuousChannel;
using static glitch.collada.SDiscreteChannel;
using static glitch.collada.SJointTransformations;

namespace glitch.collada
{
    public static class SChannel
    {
        /// <summary>
        /// Every value is given explicitly, so reordering members keeps each code's number.
        /// Renumbering, however, changes the meaning of any code already held as a number.
        /// </summary>
        public enum Type : uint
        {
            CT_TRANSFORM = 0,       //!< era uma matrix, agora eh lixo
            /// <summary>
            /// Position is 1, then X, Y and Z are 2, 3 and 4. For example, Z = 1 + 1 + 2 = 4.
            /// </summary>
            CT_POSITION = 1,
            CT_POSITION_X = 2,       //!< sub channel
            CT_POSITION_Y = 3,       //!< sub channel
            CT_POSITION_Z = 4,       //!< sub channel
            /// <summary>
            /// Rotation has four components, so W = 5 + 1 + 3 = 9, and scale starts right after at
            /// 10.
            /// </summary>
            CT_ROTATION = 5,
            CT_ROTATION_X = 6,       //!< sub channel
            CT_ROTATION_Y = 7,       //!< sub channel
            CT_ROTATION_Z = 8,       //!< sub channel
            CT_ROTATION_W = 9,       //!< sub channel
            CT_SCALE = 10,
            CT_SCALE_X = 11,          //!< sub channel
            CT_SCALE_Y = 12,          //!< sub channel
            CT_SCALE_Z = 13,          //!< sub channel
            /// <summary>
            /// Camera parameters occupy 14 to 17 and have no sub channels.
            /// </summary>
            CT_CAMERA_FOVY = 14,
            CT_CAMERA_MAGY = 15,
            CT_CAMERA_ZNEAR = 16,
            CT_CAMERA_ZFAR = 17,
            CT_MORPHING_WEIGHT = 18,
            CT_LIGHT_COLOR = 19,         //!< float3
            CT_LIGHT_AMBIENT_COLOR = 20,  //!< float3
            CT_LIGHT_SPECULAR_COLOR = 21, //!< float3
            CT_LIGHT_INTENSITY = 22,
            CT_LIGHT_INNER_CONE_ANGLE = 23,
            CT_LIGHT_OUTER_CONE_ANGLE = 24,
            CT_LIGHT_ASPECT_RATIO = 25,
            CT_LIGHT_CONSTANT_ATTENUATION = 26,
            CT_LIGHT_LINEAR_ATTENUATION = 27,
            CT_LIGHT_QUADRATIC_ATTENUATION = 28,
            CT_VISIBILITY = 29,
            CT_EFFECT_DIFFUSE = 30,       //!< clamped between 0 & 1
            CT_EFFECT_DIFFUSE_R = 31,       //!< sub channel
            CT_EFFECT_DIFFUSE_G = 32,       //!< sub channel
            CT_EFFECT_DIFFUSE_B = 33,       //!< sub channel
            CT_EFFECT_DIFFUSE_A = 34,       //!< sub channel
            /// <summary>
            /// Transparency sits right after the four diffuse components and is not at a component
            /// offset of diffuse (30 + 1 + 3 = 34 is A).
            /// </summary>
            CT_EFFECT_TRANSPARENCY = 35,     //!< sub channel
            /// <summary>
            /// Codes up to here are the core channels; particle codes begin at 37.
            /// </summary>
            CT_EVENTS = 36,

            /// <summary>
            /// Particle parameters fill 37 to 96. Value, variation and scale are separate codes,
            /// and groups such as size value use the same layout: 41, then X, Y and Z at 42 to 44.
            /// </summary>
            CT_GNPS_RATE_VALUE = 37,
            CT_GNPS_RATE_VARIATION = 38,
            CT_GNPS_LIFE_VALUE = 39,
            CT_GNPS_LIFE_VARIATION = 40,
            CT_GNPS_SIZE_VALUE = 41,
            CT_GNPS_SIZE_VALUE_X = 42,
            CT_GNPS_SIZE_VALUE_Y = 43,
            CT_GNPS_SIZE_VALUE_Z = 44,
            CT_GNPS_SIZE_VARIATION = 45,
            CT_GNPS_SIZE_VARIATION_X = 46,
            CT_GNPS_SIZE_VARIATION_Y = 47,
            CT_GNPS_SIZE_VARIATION_Z = 48,
            CT_GNPS_SIZE_SCALE = 49,
            CT_GNPS_SIZE_SCALE_X = 50,
            CT_GNPS_SIZE_SCALE_Y = 51,
            CT_GNPS_SIZE_SCALE_Z = 52,
            CT_GNPS_SPEED_VALUE = 53,
            CT_GNPS_SPEED_VARIATION = 54,
            CT_GNPS_SPEED_SCALE = 55,
            CT_GNPS_DIRECTION_VALUE = 56,
            CT_GNPS_DIRECTION_VALUE_X = 57,
            CT_GNPS_DIRECTION_VALUE_Y = 58,
            CT_GNPS_DIRECTION_VALUE_Z = 59,
            CT_GNPS_DIRECTION_VARIATION = 60,
            CT_GNPS_DIRECTION_VARIATION_X = 61,
            CT_GNPS_DIRECTION_VARIATION_Y = 62,
            CT_GNPS_DIRECTION_VARIATION_Z = 63,
            CT_GNPS_INHERITED_VELOCITY = 64,
            CT_GNPS_INHERITED_VELOCITY_X = 65,
            CT_GNPS_INHERITED_VELOCITY_Y = 66,
            CT_GNPS_INHERITED_VELOCITY_Z = 67,
            CT_GNPS_SHAPE_LENGTH = 68,
            CT_GNPS_SHAPE_WIDTH = 69,
            CT_GNPS_SHAPE_HEIGHT = 70,
            CT_GNPS_START_ANGLE_VALUE = 71,
            CT_GNPS_START_ANGLE_VARIATION = 72,
            CT_GNPS_SPIN_VALUE = 73,
            CT_GNPS_SPIN_VARIATION = 74,
            CT_GNPS_SPIN_SCALE = 75,
            CT_GNPS_PIVOT = 76,
            CT_GNPS_PIVOT_X = 77,
            CT_GNPS_PIVOT_Y = 78,
            CT_GNPS_PIVOT_Z = 79,
            CT_GNPS_MOTION_RANDOM_VALUE = 80,
            CT_GNPS_MOTION_RANDOM_VARIATION = 81,
            CT_GNPS_MOTION_RANDOM_SCALE = 82,
            CT_GNPS_MOTION_RANDOM_CHANGE_TIME = 83,
            CT_GNPS_MOTION_RANDOM_RANDOMNESS = 84,
            /// <summary>
            /// The UV group is 85, with offset, rotation and scale codes from 86 to 90, named U and
            /// V rather than X and Y.
            /// </summary>
            CT_GNPS_UV = 85,
            CT_GNPS_UV_OFFSET_U = 86,
            CT_GNPS_UV_OFFSET_V = 87,
            CT_GNPS_UV_ROTATION = 88,
            CT_GNPS_UV_SCALE_U = 89,
            CT_GNPS_UV_SCALE_V = 90,
            /// <summary>
            /// Diffuse is 91, then R, G, B and A at 92 to 95.
            /// </summary>
            CT_GNPS_DIFFUSE = 91,
            CT_GNPS_DIFFUSE_R = 92,
            CT_GNPS_DIFFUSE_G = 93,
            CT_GNPS_DIFFUSE_B = 94,
            CT_GNPS_DIFFUSE_A = 95,
            CT_GNPS_RESET = 96,

            /// <summary>
            /// Three four-component groups run back to back: attribute 97 with X to W at 98 to 101,
            /// variation 102 with 103 to 106, and variation speed 107 with 108 to 111.
            /// </summary>
            CT_GNPS_CUSTOM_VX_ATTRIBUTE = 97,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_X = 98,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_Y = 99,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_Z = 100,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_W = 101,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION = 102,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_X = 103,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_Y = 104,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_Z = 105,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_W = 106,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_SPEED = 107,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_SPEED_X = 108,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_SPEED_Y = 109,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_SPEED_Z = 110,
            CT_GNPS_CUSTOM_VX_ATTRIBUTE_VARIATION_SPEED_W = 111,

            /// <summary>
            /// Level-of-detail codes run from 112 to 118; size is 113, with X, Y and Z at 114 to
            /// 116.
            /// </summary>
            CT_GNPS_BIRTH_RATE_LOD = 112,
            CT_GNPS_SIZE_LOD = 113,
            CT_GNPS_SIZE_LOD_X = 114,
            CT_GNPS_SIZE_LOD_Y = 115,
            CT_GNPS_SIZE_LOD_Z = 116,
            CT_GNPS_UPDATE_RATE_LOD = 117,
            CT_GNPS_TRIMMING_LOD = 118,

            /// <summary>
            /// Ambient, specular and emission repeat the diffuse layout in steps of five. For
            /// example, specular is 124 with A at 124 + 1 + 3 = 128.
            /// </summary>
            CT_EFFECT_AMBIENT = 119,       //!< clamped between 0 & 1
            CT_EFFECT_AMBIENT_R = 120,       //!< sub channel
            CT_EFFECT_AMBIENT_G = 121,       //!< sub channel
            CT_EFFECT_AMBIENT_B = 122,       //!< sub channel
            CT_EFFECT_AMBIENT_A = 123,       //!< sub channel
            CT_EFFECT_SPECULAR = 124,       //!< clamped between 0 & 1
            CT_EFFECT_SPECULAR_R = 125,       //!< sub channel
            CT_EFFECT_SPECULAR_G = 126,       //!< sub channel
            CT_EFFECT_SPECULAR_B = 127,       //!< sub channel
            CT_EFFECT_SPECULAR_A = 128,       //!< sub channel
            CT_EFFECT_EMISSION = 129,       //!< clamped between 0 & 1
            CT_EFFECT_EMISSION_R = 130,       //!< sub channel
            CT_EFFECT_EMISSION_G = 131,       //!< sub channel
            CT_EFFECT_EMISSION_B = 132,       //!< sub channel
            CT_EFFECT_EMISSION_A = 133,       //!< sub channel

            CT_EFFECT_SETPARAM = 134,   // float or float2

            /// <summary>
            /// Texture matrix codes 135 to 139 are separate scalars with no composite code above
            /// them.
            /// </summary>
            CT_EFFECT_TEXTURE_MATRIX_OFFSET_S = 135,
            CT_EFFECT_TEXTURE_MATRIX_OFFSET_T = 136,
            CT_EFFECT_TEXTURE_MATRIX_ROTATE_P = 137,
            CT_EFFECT_TEXTURE_MATRIX_SCALE_S = 138,
            CT_EFFECT_TEXTURE_MATRIX_SCALE_T = 139,
            CT_NODE_BINDING_WEIGHT = 140,

            CT_PS3KERNEL_SETPARAM = 141, // float or float2 or float3 or float4

            /// <summary>
            /// Components of code 141, running from X = 142 to W = 145.
            /// </summary>
            CT_PS3KERNEL_SETPARAM_X = 142,
            CT_PS3KERNEL_SETPARAM_Y = 143,
            CT_PS3KERNEL_SETPARAM_Z = 144,
            CT_PS3KERNEL_SETPARAM_W = 145,

            /// <summary>
            /// Equals the number of codes from 0 to 145, so a table of 146 entries indexed by code
            /// covers every code before it.
            /// </summary>
            CT_COUNT = 146,

            /// <summary>
            /// 256 lies outside 0 to 145, so a table sized by CT_COUNT has no slot for it.
            /// </summary>
            CT_EFFECT_TRANSFORM = 256, // this value should be greater than all other ones

            /// <summary>
            /// 0xFFFFFFFF is the largest uint value, the top of the enum's range.
            /// </summary>
            CT_PAD = 0xFFFFFFFF,
        }
    }
}
