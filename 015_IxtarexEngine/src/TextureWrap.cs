namespace Ixtarex.Engine
{
    /// <summary>
    /// Type that define texture wrapping modes along x, y and z dimensions.
    /// This struct is immutable.
    /// </summary>
    public struct TextureWrap
    {
        /// <summary>
        /// Wrapping mode definition.
        /// </summary>
        public enum Modes
        {
            /// <summary>
            /// With this mode, the integer part of the coordinate will be ignored and a repeating pattern is formed, effectively using only the fractional part of the coordinate.
            /// </summary>
            Repeat = 0,
            /// <summary>
            /// Coordinates are clamped to the range.
            /// </summary>
            Clamp = 1,
            /// <summary>
            /// With this mode, the texture is repeated but it is mirrored when the integer part of the coordinate is odd.
            /// </summary>
            Mirror = 3,
        }

        /// <summary>
        /// Wrapping modes for the r, s and t coordinates.
        /// </summary>
        public readonly Modes R, S, T;

        /// <summary>
        /// Initializes all wrapping modes to the same value.
        /// </summary>
        public TextureWrap(Modes all)
        {
            // A single mode applies to all three coordinates. The Clamp, Mirror and Repeat presets
            // below are built through this constructor.
            R = S = T = all;
        }

        /// <summary>
        /// Initializes r, s and t with different values.
        /// </summary>
        public TextureWrap(Modes r, Modes s, Modes t)
        {
            // Each coordinate keeps its own mode. The WithR, WithS and WithT helpers rebuild
            // through this constructor, so a change made by one of them never touches the other
            // two fields.
            R = r;
            S = s;
            T = t;
        }

        /// <summary>
        /// A <see cref="TextureWrap"/> instance with all modes equal to <see cref="Modes.Clamp"/>.
        /// </summary>
        public static readonly TextureWrap Clamp = new TextureWrap(Modes.Clamp);
        /// <summary>
        /// A <see cref="TextureWrap"/> instance with all modes equal to <see cref="Modes.Mirror"/>.
        /// </summary>
        public static readonly TextureWrap Mirror = new TextureWrap(Modes.Mirror);
        /// <summary>
        /// A <see cref="TextureWrap"/> instance with all modes equal to <see cref="Modes.Repeat"/>.
        /// </summary>
        public static readonly TextureWrap Repeat = new TextureWrap(Modes.Repeat);

        /// <summary>
        /// Returns a new <see cref="TextureWrap"/> instance with a new wrapping mode for the r coordinate.
        /// </summary>
        public TextureWrap WithR(Modes R) { return new TextureWrap(R, S, T); }
        /// <summary>
        /// Returns a new <see cref="TextureWrap"/> instance with a new wrapping mode for the s coordinate.
        /// </summary>
        public TextureWrap WithS(Modes S) { return new TextureWrap(R, S, T); }
        /// <summary>
        /// Returns a new <see cref="TextureWrap"/> instance with a new wrapping mode for the t coordinate.
        /// </summary>
        public TextureWrap WithT(Modes T) { return new TextureWrap(R, S, T); }
    }
}
