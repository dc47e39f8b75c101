/*
 * Choices for how photo icons appear when they are shown.
 */
namespace SLPhotos.Controls.UI
{
    public enum PhotoIconAppearEffect
    {
        Fade,
        Flip,
        Drop,
        None
    }
}
