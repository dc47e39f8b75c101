/*
 * Tests the embed panel for the member lakeside. A shared helper opens the albums page, opens the
 * member box and waits until the embed code holds the NSID. One test checks the logo link, the
 * default initParams, the small logo size and closing the panel. The other checks that the chosen
 * mode, effect, seconds and size reach both the initParams and the preview's photos.
 */
using Browser;
using Xunit;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class EmbedTests
    {
        readonly AppFixture f;
        public EmbedTests(AppFixture f) { this.f = f; }

        // Opens lakeside's embed panel from the member box on the albums page, once the album list has come.
        BrowserHost OpenPanel()
        {
            var b = f.App("/photos/lakeside/sets");
            b.WaitFor(v => v.Contains("txtSetCount: 2 sets"));
            b.Run("enter person");
            b.Run("click Embed code");
            b.WaitFor(v => v.Contains("uid=10002@N01,"));
            // The host is returned open, so the caller must dispose it, as both tests do with
            // using.
            return b;
        }

        [Fact]
        public void EmbedPanelGivesTheLogoLinkAndTheEmbedCode()
        {
            using (var b = OpenPanel())
            {
                var view = b.Run("show");
                Assert.Contains("txtLinkText: [<a href=\"http://www.photo-showcase.example/#/photos/10002@N01/sets\"><img src=\"http://www.photo-showcase.example/Images/", view);
                Assert.Contains("120x32.png\" width=\"120\" height=\"32\"", view);
                // These are the default options: flip effect, border 2, 7 seconds, 100 photos,
                // interesting mode and an empty set id.
                Assert.Contains("<param name=\"initParams\" value=\"uid=10002@N01,eff=flip,border=2,sec=7,count=100,mode=interest,sid=\" />", view);
                Assert.Contains("width=\"240\" height=\"240\"", view);
                // The small radio button swaps the 120x32 logo for the 80x16 one.
                b.Run("click rdoSmall");
                Assert.Contains("80x16.png\" width=\"80\" height=\"16\"", b.Run("show"));
                b.Run("click Close");
                Assert.DoesNotContain("txtEmbedText", b.WaitFor(v => !v.Contains("txtEmbedText")));
            }
        }

        // The chosen options go into the initParams and into the preview, which runs the widget on that member's photos.
        [Theory]
        [InlineData("Recent", "mode=recent,sid=", "20004_")]
        [InlineData("Favorites", "mode=fav,sid=", "30001_")]
        [InlineData("Album", "mode=set,sid=72101", "20001_")]
        public void EmbedCodeAndPreviewFollowTheChosenMode(string mode, string param, string photo)
        {
            using (var b = OpenPanel())
            {
                // Album is chosen first and then the tested mode, so Recent and Favorites are
                // checked after leaving Album. The sets list (with Lake mornings) shows only while
                // Album stays chosen, and then sid carries 72101.
                b.Run("select ddlPhotoMode Album");
                b.Run("select ddlPhotoMode " + mode);
                b.Run("select ddlEffect Fade");
                b.Run("select ddlSecond 3 sec");
                b.Run("select ddlImgSize 160 px");
                var view = b.Run("show");
                Assert.Contains("value=\"uid=10002@N01,eff=fade,border=2,sec=3,count=100," + param + "\"", view);
                Assert.Contains("width=\"160\" height=\"160\"", view);
                Assert.Equal(mode == "Album", view.Contains("ddlSets: Lake mornings"));
                b.Run("click Preview");
                // The preview's photo address must start with the ID prefix of the mode's source,
                // for example 20004_ for the recent photos.
                Assert.Matches(@"imgPhoto: http://farm\d\.static\.flickr\.com/\d+/" + photo, b.WaitFor(v => v.Contains("imgPhoto: ")));
            }
        }
    }
}
