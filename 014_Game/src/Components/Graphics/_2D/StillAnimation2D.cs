/*
 * Single-image animation: the constructor registers ImagePath once through SpriteAdvancedManager
 * and wraps the id in one frame. That frame is returned for any time, at index 0 and normalized
 * position 0.
 */
using Ixtarex.Engine;

namespace Game.Components.Graphics._2D
{
    // An animation with an unique picture
    public class StillAnimation2D : IAnimation2D
    {
        Animation2DFrame frame;

        /// <summary>
        /// Changing this after construction leaves the already built frame unchanged.
        /// </summary>
        public string ImagePath;
        public StillAnimation2D(string id, string imagePath)
        {
            this.Id = id;
            this.ImagePath = imagePath;

            var spriteAdvManager = SpriteAdvancedManager.GetInstance();
            frame = new Animation2DFrame(spriteAdvManager.CreateFrame2D(imagePath));
        }
        public override Animation2DFrame GetFrame(float normalizedTime)
        {
            return frame;
        }

        public override int GetFrameIndex(float normalizedTime)
        {
            return 0;
        }
        public override float GetNormalizedForSpecificFrame(int frameIndex)
        {
            return 0.0f;
        }
    }
}
