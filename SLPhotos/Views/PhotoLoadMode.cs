/*
 * Enumerations for photo load sources and page view layouts, with explicit numeric values.
 */
namespace SLPhotos.Views
{
    public enum PhotoLoadMode
    {
        PersonSet = 0,
        PersonRecent = 1,
        PersonInterest = 2,
        PersonFav = 3,
        PhotoAll = 4
    }

    public enum PhotoPageView
    {
        Thumbnail = 0,
        Parallel = 1,
        Single = 2
    }
}
