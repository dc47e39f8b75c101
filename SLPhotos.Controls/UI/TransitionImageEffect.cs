/*
 * Choices for image transition animations and for which image size to show.
 */
namespace SLPhotos.Controls.UI
{
    public enum TransitionImageEffect
    {
        Fade,
        Flip,
        FlipFront,
        None
    }

    public enum TransitionImageSize
    {
        Small,
        Medium,
        Large,
        Original
    }
}
