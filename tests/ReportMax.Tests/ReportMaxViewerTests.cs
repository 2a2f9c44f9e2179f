using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    public class ReportMaxViewerTests
    {
        [Fact]
        public void OrdersLayoutRunsIntoThreePages()
        {
            ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10));

            List<string> pages = ViewerFixture.PageSections(viewer);
            Assert.Equal(3, pages.Count);
            Assert.StartsWith("ReportHeader|PageHeader|CustomerHeader|Detail|", pages[0]);
            Assert.EndsWith("|Detail|ReportFooter|PageFooter", pages[2]);
            Assert.Contains("Page 2 of 3", ViewerFixture.Texts(viewer.m_aPrintPages[1]));
        }
    }
}
