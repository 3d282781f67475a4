using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Scale, rotation and translation of an object.
    /// </summary>
    [Serializable]
    public struct Transform
    {
        /// <summary>
        /// Declared in scale, rotation, translation order. A default instance has zero scale and an
        /// all-zero quaternion, so set the fields before use.
        /// </summary>
        public Vector3 Scale;
        public Quaternion Rotation;
        public Vector3 Translation;
    }
}
