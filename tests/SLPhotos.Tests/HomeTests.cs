using Xunit;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class HomeTests
    {
        readonly AppFixture f;
        public HomeTests(AppFixture f) { this.f = f; }

        [Fact]
        public void HomeShowsTheNewestInterestingPhotosAsASlideshow()
        {
            using (var b = f.App(""))
            {
                var view = b.WaitFor(v => v.Contains("(1 of 5)"));
                Assert.Contains("address: http://www.photo-viewer.example/#/home", view);
                Assert.Contains("txtPhotoTitle: Morning mist by", view);
                Assert.Contains("lnkPhotoUser: lakeside -> /photos/10002@N01/sets", view);
                b.Run("click >");
                Assert.Contains("(2 of 5)", b.WaitFor(v => v.Contains("(2 of 5)")));
            }
        }
    }
}
