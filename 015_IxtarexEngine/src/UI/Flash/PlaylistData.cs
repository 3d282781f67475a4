/*
 * Carries one timeline tag in a layout for marshalling: strings as ANSI pointers, booleans as
 * single bytes, and fixed-length float arrays for matrices and colour transforms. The has* flags
 * say which fields are meaningful. The getters turn the raw arrays into engine types, or null when
 * a field is absent. Filters are not stored inline: filterIndex and filterCount point into the
 * owning MovieClipDefinition's Filters array.
 */
using System.Runtime.InteropServices;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Filters;

namespace Ixtarex.Engine.UI.Flash {
    using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;

    public struct PlaylistData {
        public enum CharacterDefType {
            MOVIE_DEF = 0,
            SHAPE_DEF = 1,
            EDIT_TEXT_DEF = 2,
            TEXT_DEF = 3,
            BUTTON_DEF = 4,
            BITMAP_DEF = 5
        };

        public enum TagType {
            UNSUPPORTED_TAG,
            PLACE_OBJECT2_TAG,
            REMOVE_OBJECT_TAG
        };

        public enum PlaceType {
            PLACE = 0,
            MOVE = 1,
            REPLACE = 2
        };

        public TagType type;
        public PlaceType placeType;
        public BlendMode blendMode;
        public int id;

        [MarshalAs(UnmanagedType.LPStr)]
        public string className;
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;
        public int depth;

        /// <summary>
        /// Eight floats, passed whole to the ColorTransform constructor.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] colorTransform;
        /// <summary>
        /// Six floats, passed whole to the Matrix constructor.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public float[] matrix;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] previousColorTransform;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public float[] previousMatrix;

        public float ratio;
        public int clipDepth;

        [MarshalAs(UnmanagedType.U1)]
        public bool hasClass;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasName;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasMatrix;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasCxForm;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasIdentityCxForm;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasIdentityMatrix;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasPreviousCxForm;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasPreviousMatrix;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasRatio;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasCharacterID;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasClipDepth;

        public int filterIndex;
        public int filterCount;

        /// <summary>
        /// The identity flag outranks hasMatrix; with neither set the result is null, so callers
        /// can tell an absent matrix from an identity one.
        /// </summary>
        public Matrix? GetMatrix()
        {
            if (hasIdentityMatrix)
            {
                return Matrix.Identity;
            }
            else if(hasMatrix)
            {
                return new Matrix(matrix);
            }
            return null;
        }

        public Matrix? GetPreviousMatrix()
        {
            if (hasPreviousMatrix)
            {
                return new Matrix(previousMatrix);
            }
            return null;
        }

        public ColorTransform? GetColorTransform()
        {
            // Unlike GetMatrix, a tag with no colour transform at all yields identity; null comes
            // back only when just a previous transform is present.
            if (hasIdentityCxForm || (!hasCxForm && !hasPreviousCxForm))
            {
                return ColorTransform.Identity;
            }
            else if (hasCxForm)
            {
                return new ColorTransform(colorTransform);
            }
            return null;
        }

        public ColorTransform? GetPreviousColorTransform()
        {
            if (hasPreviousCxForm)
            {
                return new ColorTransform(previousColorTransform);
            }
            return null;
        }

        /// <summary>
        /// Never returns null, so callers can store or compare names without a null check.
        /// </summary>
        public string GetName()
        {
            if (name == null)
                return "";
            return name;
        }

        public BlendMode GetBlendMode()
        {
            return blendMode;
        }

        /// <summary>
        /// Copies filterCount entries from def.Filters, starting at filterIndex; index 2 with count
        /// 3 copies entries 2, 3 and 4. A count of zero or less returns null, not an empty array.
        /// </summary>
        public Filter[] GetFilters(MovieClipDefinition def)
        {
            if (filterCount > 0)
            {
                Filter[] ret = new Filter[filterCount];
                for (int i = 0; i < filterCount; ++i)
                {
                    ret[i] = def.Filters[filterIndex + i];
                }
                return ret;
            }
            return null;
        }
    };
}
