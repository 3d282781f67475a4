// Stand-in for the native renderer's colour mask of a game object: the engine multiplies the colours
// of the object's meshes by a colour and adds an offset (the UI's building highlight). Without the
// native renderer the mask is kept on the object, where a renderer reads it.
namespace Ixtarex.Engine
{
    public partial class GameObject
    {
        /// <summary>
        /// The multiply colour of the mask; white leaves the meshes as they are.
        /// </summary>
        public Color ColourMaskMultiply { get; private set; } = Color.White;

        /// <summary>
        /// The offset added after the multiply, per channel 0 to 255.
        /// </summary>
        public Color32 ColourMaskOffset { get; private set; }

        public void ApplyColourMask(Color multiply, Color32 offset)
        {
            ColourMaskMultiply = multiply;
            ColourMaskOffset = offset;
        }
    }
}
