/*
 * Declares the callback signatures that report and sub-report events use. In the signatures that
 * take `ref bool bCancel`, a handler's assignment to it is seen by whoever raised the event once
 * the call returns. The signatures whose names start with `SubReport` take a `strReport` string
 * first, so one handler can serve several sub-reports. `ReportMaxWebViewer` declares events of
 * these types and raises the sub-report ones through its `Fire` methods.
 */
using System.Collections.Generic;
using System.Data;

namespace RalvoBex.ReportMax
{
    public delegate void ReportStartHandler(ReportMaxPage FilePage, ref bool bCancel);
    public delegate void ReportNewPageFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
    /// <summary>
    /// Gets the whole list of finished pages, not a single page.
    /// </summary>
    public delegate void ReportEndHandler(List<ReportMaxPage> aPrintPages);
    public delegate void ReportReportHeaderFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
    public delegate void ReportReportFooterFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
    public delegate void ReportPageHeaderFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
    public delegate void ReportPageFooterFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
    public delegate void ReportGroupHeaderFormatHandler(ReportMaxSection Section1, string strGroupName, ref bool bCancel);
    /// <summary>
    /// Gets both the section being formatted and the data row that feeds it.
    /// </summary>
    public delegate void ReportDetailFormatHandler(ReportMaxSection Detail, DataRow row, ref bool bCancel);

    public delegate void Test_Report_Handler(string val);
    /// <summary>
    /// `dataset` is passed by ref, so a handler can assign a new `DataSet`, and the caller sees
    /// that object after the call.
    /// </summary>
    public delegate void ReportSetDataSourceHandler(ref DataSet dataset, ref bool bCancel);

    ////-- * Event SubReportLoad **
    public delegate void SubReportLoadHandler(string strReport);
    ////-- * Event SubReportStart **
    public delegate void SubReportStartHandler(string strReport, ReportMaxPage FilePage);
    ////-- * Event SubReport_Detail_Format **
    public delegate void SubReportDetailFormatHandler(string strReport, ReportMaxSection Section, DataRow row);
    ////-- * Event SubReportGroupHeaderFormat *-- 
    public delegate void SubReportGroupHeaderFormatHandler(string strReport, ReportMaxSection Detail, DataRow row,
        string strGroupName);
    ////-- * Event SubReportGroupFooterFormat *-- 
    public delegate void SubReportGroupFooterFormatHandler(string strReport, ReportMaxSection Detail, DataRow row,
        string strGroupName);
    ////-- * Events SubReport_ReportHeader_Format, SubReport_ReportFooter_Format **
    public delegate void SubReportReportHeaderFormatHandler(string strReport, ReportMaxPage FilePage);
    /// <summary>
    /// The header and footer handlers share one shape: the sub-report name and the page.
    /// </summary>
    public delegate void SubReportReportFooterFormatHandler(string strReport, ReportMaxPage FilePage);

    ////-- * Event SubReportEnd *-- 
    public delegate void SubReportEndHandler(string strReport, ReportMaxPage PrintPage);

    ////-- * Event SubReportSetDataSource *-- 
    public delegate void SubReportSetDataSourceHandler(string strReport, DataRow row, ref DataSet DataSet);


}
