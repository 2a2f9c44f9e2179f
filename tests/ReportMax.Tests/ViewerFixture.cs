using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RalvoBex.ReportMax;
using Xunit;

// WinForms under Mono wants one thread at a time creating and using controls.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportMax.Tests
{
    /// <summary>Shared setup for tests that run a layout through ReportMaxViewer.</summary>
    internal static class ViewerFixture
    {
        public const string Header = "<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n<REPORTMAX Version=\"1.0\" Compressed=\"0\">\n";
        public const string Font = "Font=\"0 0 0 0 0 0 0 100000 (DejaVu Sans)\"";

        public static string DataPath(string strName)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(ViewerFixture).Assembly.Location), "data", strName);
        }

        /// <summary>Orders(Customer, Product, Qty): nCustomers groups of nRowsEach rows.</summary>
        public static DataSet Orders(int nCustomers, int nRowsEach)
        {
            DataTable table = new DataTable("Orders");
            table.Columns.Add("Customer", typeof(string));
            table.Columns.Add("Product", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            for (int c = 0; c < nCustomers; c++)
                for (int r = 0; r < nRowsEach; r++)
                    table.Rows.Add("Customer " + (char)('A' + c), "Product " + (c * nRowsEach + r + 1), r + 1);
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        // Dispose every viewer (using): under Mono its toolbar text box throws when left to the finalizer.

        /// <summary>A viewer with its handle made; ds is handed over in Report_SetDataSource.</summary>
        public static ReportMaxViewer NewViewer(DataSet ds)
        {
            ReportMaxViewer viewer = new ReportMaxViewer();
            viewer.AutoExecute = false;
            viewer.Report_SetDataSource += (ref DataSet dataset, ref bool bCancel) => { dataset = ds; };
            viewer.CreateControl();
            return viewer;
        }

        /// <summary>Runs a layout file of data/ the way a program does: ReportFile, then AutoExecute on OnCreateControl.</summary>
        public static ReportMaxViewer Run(string strLayout, DataSet ds, Action<ReportMaxViewer> setup = null)
        {
            ReportMaxViewer viewer = new ReportMaxViewer();
            viewer.ReportFile = DataPath(strLayout);
            viewer.Report_SetDataSource += (ref DataSet dataset, ref bool bCancel) => { dataset = ds; };
            if (setup != null) setup(viewer);
            viewer.CreateControl();
            return viewer;
        }

        /// <summary>A one-page layout text from SECTION blocks.</summary>
        public static string Layout(params string[] aSections)
        {
            return Header + "<PAGE Name=\"P\" UnitType=\"0\" PageSize=\"18\" TopMargin=\"0.5\" BottomMargin=\"0.5\"><IMG></IMG>\n"
                + string.Concat(aSections) + "</PAGE>\n</REPORTMAX>\n";
        }

        /// <summary>A SECTION block; each control is a full control tag.</summary>
        public static string Section(string strName, rmSectionType nType, double nHeight, string strExtra, params string[] aControls)
        {
            string s = "<SECTION Name=\"" + strName + "\" Type=\"" + (int)nType + "\" Height=\"" + nHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\"" + strExtra + "><CONTROLS>\n";
            foreach (string c in aControls) s += c + "\n";
            return s + "</CONTROLS>\n</SECTION>\n";
        }

        /// <summary>Each print page as "Section|Section|..." by section name.</summary>
        public static List<string> PageSections(ReportMaxViewer viewer)
        {
            List<string> a = new List<string>();
            foreach (ReportMaxPage page in viewer.m_aPrintPages)
            {
                List<string> names = new List<string>();
                foreach (ReportMaxSection s in page.m_aSections) names.Add(s.Name);
                a.Add(string.Join("|", names));
            }
            return a;
        }

        /// <summary>The text of every textbox on a page, in order.</summary>
        public static List<string> Texts(ReportMaxPage page)
        {
            List<string> a = new List<string>();
            foreach (ReportMaxSection s in page.m_aSections)
                foreach (ReportMaxControl c in s.m_aFields)
                    if (c is ReportMaxTextbox) a.Add(((ReportMaxTextbox)c).Text);
            return a;
        }
    }
}
