<%@ Page Language="C#" %>
<%@ Register Assembly="ReportMaxWebViewer" Namespace="RalvoBex.ReportMax" TagPrefix="rm" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    // The viewer loads ReportFile and runs it before the page renders; the data comes from here.
    void Page_Load(object sender, EventArgs e)
    {
        Viewer.Report_SetDataSource += SetDataSource;
    }

    void SetDataSource(ref DataSet dataset, ref bool bCancel)
    {
        dataset = new DataSet();
        DataTable orders = dataset.Tables.Add("Orders");
        orders.Columns.Add("Customer");
        orders.Columns.Add("Product");
        orders.Columns.Add("Amount", typeof(decimal));
        string[] customers = { "Alder Ltd", "Birch & Co", "Cedar Inc" };
        string[] products = { "Bolts", "Nuts", "Screws", "Washers", "Hinges", "Brackets" };
        for (int i = 0; i < 36; i++)
        {
            orders.Rows.Add(customers[i / 12], products[i % 6], 10 + i * 2.5m);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>ReportMax web demo</title></head>
<body style="background-color:#e0e0e0">
    <form id="form1" runat="server">
        <rm:ReportMaxWebViewer ID="Viewer" runat="server" ReportFile="demo.rmd" />
    </form>
</body>
</html>
