/*
 * Checks that setting UnitaryUserRotation on a page writes the rotation into every job area, and
 * that the page reports ToBeDefined while its areas disagree.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Wpf
{
    /// <summary>The rotation the page viewer (018) writes back to a job page.</summary>
    public class LantavoViewerRotationTests
    {
        [Fact]
        public void TheUserRotationSetOnAPageGoesToEveryArea()
        {
            var page = new LantavoJobPage();
            page.JobAreas.Add(new LantavoJobArea());
            page.JobAreas.Add(new LantavoJobArea { ScalingSetting = new LantavoScalingSetting { UserRotation = LantavoRotation.Rotation180 } });
            // The two areas do not share one rotation, so the page has no single value to report.
            Assert.Equal(LantavoRotation.ToBeDefined, page.UnitaryUserRotation);

            page.UnitaryUserRotation = LantavoRotation.Rotation90;

            Assert.All(page.JobAreas, a => Assert.Equal(LantavoRotation.Rotation90, a.ScalingSetting.UserRotation));
            Assert.Equal(LantavoRotation.Rotation90, page.UnitaryUserRotation);
        }
    }
}
