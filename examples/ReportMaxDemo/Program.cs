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
            viewer.Report_SetDataSource += (ref DataSet dataset, ref bool bCancel) => { dataset = Orders(); };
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
    }
}
