/*
 * Opens a window holding a report viewer for orders.rmx and feeds it in-memory data through two
 * events: the main report gets the orders table, and each subreport gets a contacts table built
 * for the customer on the row it prints for. Each event call builds a fresh DataSet.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using RalvoBex.ReportMax;

namespace ReportMaxDemo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "ReportMax demo";
            form.Width = 900;
            form.Height = 700;

            ReportMaxViewer viewer = new ReportMaxViewer();
            viewer.Dock = DockStyle.Fill;
            viewer.ReportFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "orders.rmx");
            // The handler fills the ref dataset and leaves bCancel as it was passed in.
            viewer.Report_SetDataSource += (ref DataSet dataset, ref bool bCancel) => { dataset = Orders(); };
            // The subreport in each customer's header lists that customer's contacts. Its layout,
            // contacts.rmx, is named by file name: the program's folder is the current one.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // The cast holds because Orders makes Customer a string column; strReport is not
            // checked, so any subreport gets the contacts table.
            viewer.SubReport_SetDataSource += (string strReport, DataRow row, ref DataSet dataset) => { dataset = Contacts((string)row["Customer"]); };
            form.Controls.Add(viewer);

            Application.Run(form);
        }

        // Six customers with ten order lines each: three printed pages.
        static DataSet Orders()
        {
            DataTable table = new DataTable("Orders");
            table.Columns.Add("Customer", typeof(string));
            table.Columns.Add("Product", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            string[] customers = { "Alder & Co", "Birch Ltd", "Cedar Inc", "Dogwood GmbH", "Elm SA", "Fir BV" };
            for (int i = 0; i < 60; i++)
                table.Rows.Add(customers[i / 10], "Product " + (i + 1), 1 + i % 7);
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        static DataSet Contacts(string strCustomer)
        {
            DataTable table = new DataTable("Contacts");
            table.Columns.Add("Contact", typeof(string));
            table.Columns.Add("Phone", typeof(string));
            table.Rows.Add("Sales desk, " + strCustomer, "555-0100");
            table.Rows.Add("Accounts, " + strCustomer, "555-0199");
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }
    }
}
