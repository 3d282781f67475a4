/*
 * Carries whether an image load succeeded, set through the constructor.
 */
namespace Ixtarex.Engine.UI.Controls
{
    public class ImageLoadingResult
    {
        public bool Success { get; set; }

        public ImageLoadingResult(bool success)
        {
            Success = success;
        }
    }
}
