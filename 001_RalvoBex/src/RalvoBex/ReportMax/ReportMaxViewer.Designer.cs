namespace RalvoBex.ReportMax
{
    partial class ReportMaxViewer
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip tbMain;
        private System.Windows.Forms.ToolStripButton cmdSave;
        private System.Windows.Forms.ToolStripButton cmdPrint;
        private System.Windows.Forms.ToolStripButton cmdPageUp;
        private System.Windows.Forms.ToolStripButton cmdPageDown;
        private System.Windows.Forms.ToolStripButton cmdZoomIn;
        private System.Windows.Forms.ToolStripButton cmdZoomOut;
        private System.Windows.Forms.ToolStripButton cmdRefresh;
        private System.Windows.Forms.ToolStripTextBox txtGotoPage;
        private System.Windows.Forms.ToolStripLabel lblOf;
        private System.Windows.Forms.ToolStripButton cmdGotoPage;
        private System.Windows.Forms.VScrollBar vScrollBar;
        private System.Windows.Forms.HScrollBar hScrollBar;
        private System.Windows.Forms.Panel pnCorner;
        private System.Windows.Forms.PrintDialog dlgPrint;
        private System.Drawing.Printing.PrintDocument docPrint;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.ToolStripButton NewToolbarButton(System.Drawing.Image image, string strToolTip, System.EventHandler handler)
        {
            System.Windows.Forms.ToolStripButton button = new System.Windows.Forms.ToolStripButton();
            button.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            button.Image = image;
            button.ToolTipText = strToolTip;
            button.Click += handler;
            return button;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tbMain = new System.Windows.Forms.ToolStrip();
            this.cmdSave = NewToolbarButton(Main.IDB_SAVE, "Export", new System.EventHandler(this.cmdSave_Click));
            this.cmdPrint = NewToolbarButton(Main.IDB_PRINT, "Print", new System.EventHandler(this.cmdPrint_Click));
            this.cmdPageUp = NewToolbarButton(Main.IDB_PAGEUP, "Previous page", new System.EventHandler(this.cmdPageUp_Click));
            this.cmdPageDown = NewToolbarButton(Main.IDB_PAGEDOWN, "Next page", new System.EventHandler(this.cmdPageDown_Click));
            this.cmdZoomIn = NewToolbarButton(Main.IDB_ZOOMIN, "Zoom in", new System.EventHandler(this.cmdZoomIn_Click));
            this.cmdZoomOut = NewToolbarButton(Main.IDB_ZOOMOUT, "Zoom out", new System.EventHandler(this.cmdZoomOut_Click));
            this.cmdRefresh = NewToolbarButton(Main.IDB_REFRESH, "Actual size", new System.EventHandler(this.cmdRefresh_Click));
            this.txtGotoPage = new System.Windows.Forms.ToolStripTextBox();
            this.lblOf = new System.Windows.Forms.ToolStripLabel();
            this.cmdGotoPage = NewToolbarButton(Main.IDB_GOTO, "Go to page", new System.EventHandler(this.cmdGotoPage_Click));
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.pnCorner = new System.Windows.Forms.Panel();
            this.dlgPrint = new System.Windows.Forms.PrintDialog();
            this.docPrint = new System.Drawing.Printing.PrintDocument();
            this.tbMain.SuspendLayout();
            this.SuspendLayout();
            //
            // tbMain
            //
            this.tbMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tbMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.cmdSave, this.cmdPrint, this.cmdPageUp, this.cmdPageDown, this.cmdZoomIn,
                this.cmdZoomOut, this.cmdRefresh, this.txtGotoPage, this.lblOf, this.cmdGotoPage});
            this.tbMain.Location = new System.Drawing.Point(0, 0);
            this.tbMain.Name = "tbMain";
            this.tbMain.Size = new System.Drawing.Size(600, 25);
            //
            // txtGotoPage
            //
            this.txtGotoPage.Name = "txtGotoPage";
            this.txtGotoPage.Size = new System.Drawing.Size(40, 25);
            this.txtGotoPage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtGotoPage_KeyDown);
            //
            // lblOf
            //
            this.lblOf.Name = "lblOf";
            this.lblOf.Text = " of 0";
            //
            // vScrollBar
            //
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Location = new System.Drawing.Point(582, 25);
            this.vScrollBar.Size = new System.Drawing.Size(18, 357);
            this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
            this.vScrollBar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.vScrollBar_KeyDown);
            //
            // hScrollBar
            //
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Location = new System.Drawing.Point(0, 382);
            this.hScrollBar.Size = new System.Drawing.Size(582, 18);
            this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
            this.hScrollBar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.hScrollBar_KeyDown);
            //
            // pnCorner
            //
            this.pnCorner.Name = "pnCorner";
            this.pnCorner.Location = new System.Drawing.Point(582, 382);
            this.pnCorner.Size = new System.Drawing.Size(18, 18);
            //
            // dlgPrint
            //
            this.dlgPrint.AllowSomePages = true;
            this.dlgPrint.Document = this.docPrint;
            this.dlgPrint.UseEXDialog = true;
            //
            // docPrint
            //
            this.docPrint.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.docPrint_BeginPrint);
            this.docPrint.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.docPrint_PrintPage);
            //
            // ReportMaxViewer
            //
            this.Controls.Add(this.pnCorner);
            this.Controls.Add(this.hScrollBar);
            this.Controls.Add(this.vScrollBar);
            this.Controls.Add(this.tbMain);
            this.Name = "ReportMaxViewer";
            this.Size = new System.Drawing.Size(600, 400);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HandlePaint);
            this.SizeChanged += new System.EventHandler(this.ReportMaxViewer_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ReportMaxViewer_KeyDown);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ReportMaxViewer_Scroll);
            this.tbMain.ResumeLayout(false);
            this.tbMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
