using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    public class CommonTests
    {
        // Index 18 is Letter, 7 is A4, 0 is 11 x 17 inches; an unknown index falls back to A4.
        [Theory]
        [InlineData(18, 0, 612f, 792f)]
        [InlineData(18, 1, 792f, 612f)]
        [InlineData(7, 0, 595.3f, 841.9f)]
        [InlineData(7, 1, 841.9f, 595.3f)]
        [InlineData(0, 1, 1224f, 792f)]
        [InlineData(99, 0, 595.3f, 841.9f)]
        public void PageSizeIndexToEnumGivesThePageInPoints(int nIndex, int nOrientation, float fWidth, float fHeight)
        {
            var rc = Common.PageSizeIndexToEnum(new ReportMaxPage(), nIndex, (rmPrintOrientation)nOrientation);

            Assert.Equal(fWidth, rc.Width, 0);
            Assert.Equal(fHeight, rc.Height, 0);
        }
    }
}
