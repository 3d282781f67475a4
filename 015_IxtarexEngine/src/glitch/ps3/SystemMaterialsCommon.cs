/*
 * Byte-sized enums that select fractal, sampler, distance, cellular output, perturbation and noise
 * kinds. Each ends with a COUNT member equal to the number of kinds before it, and aliases pin
 * Array and Math to the System types.
 */
using System;
using Ixtarex.Collections;
using Array = System.Array;
using Math = System.Math;

namespace glitch.ps3
{
    public enum E_FRACTAL_TYPE : byte
    {
        EFT_FBM,
        EFT_BILLOW,
        EFT_RIGID_MULTI,
        /// <summary>
        /// The value is 3, since the three kinds take 0 to 2 implicitly.
        /// </summary>
        EFT_COUNT
    }

    public enum E_SAMPLER_TYPE : byte
    {
        EST_CONSTANT,
        EST_IMAGE,
        EST_ANIMATION,
        EST_RANDOM,
        EST_NOISE,
        EST_GEOMETRY,
        EST_SPATIAL_CLOSEST,
        EST_SPATIAL_SUM,
        EST_SPATIAL_AVERAGE,
        EST_SPATIAL_COUNT,
        /// <summary>
        /// The value is 10, since constant is 0 and spatial average is 9; inserting a member
        /// earlier shifts every later value.
        /// </summary>
        EST_COUNT
    }

    public enum E_DISTANCE_FUNC : byte
    {
        EDF_EUCLIDEAN,
        EDF_MANHATTAN,
        EDF_NATURAL,
        EDF_COUNT
    }

    public enum E_CELLULAR_RETURN_TYPE : byte
    {
        ECRT_CELL_VALUE,
        ECRT_DISTANCE,
        ECRT_DISTANCE_2,
        ECRT_DISTANCE_2_ADD,
        ECRT_DISTANCE_2_SUB,
        ECRT_DISTANCE_2_MUL,
        ECRT_DISTANCE_2_DIV,
        ECRT_NOISE_LOOKUP,
        ECRT_DISTANCE_2_CAVE,
        /// <summary>
        /// The value is 9, since the cellular return kinds take 0 to 8.
        /// </summary>
        ECRT_COUNT
    }

    public enum E_PERTURBATION_TYPE : byte
    {
        EPT_NONE,
        EPT_GRADIENT,
        EPT_GRADIENT_FRACTAL,
        EPT_NORMALISE,
        EPT_GRADIENT_NORMALISE,
        EPT_GRADIENT_FRACTAL_NORMALISE,
        EPT_COUNT
    }

    public enum E_NOISE_TYPE : byte
    {
        ENT_VALUE,
        ENT_FRACTAL_VALUE,
        ENT_PERLIN,
        ENT_FRACTAL_PERLIN,
        ENT_SIMPLEX,
        ENT_FRACTAL_SIMPLEX,
        ENT_WHITE_NOISE,
        ENT_CELLULAR,
        ENT_CUBIC,
        ENT_FRACTAL_CUBIC,
        /// <summary>
        /// The value is 10, since fractal cubic is 9.
        /// </summary>
        ENT_COUNT
    }
}
