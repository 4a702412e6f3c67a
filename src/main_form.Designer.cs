partial class main_form
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Top to bottom: the menu, the parameter panel (drive, path, value, start, end, pattern),
    /// the summary on the left beside the result area (grid and chart in the same place), and
    /// the log box along the bottom.
    /// </summary>
    private void InitializeComponent()
    {
        this.menu_strip = new System.Windows.Forms.MenuStrip();
        this.menu_common = new System.Windows.Forms.ToolStripMenuItem();
        this.menu_nvme = new System.Windows.Forms.ToolStripMenuItem();
        this.menu_scsi = new System.Windows.Forms.ToolStripMenuItem();
        this.menu_5007 = new System.Windows.Forms.ToolStripMenuItem();
        this.menu_5008 = new System.Windows.Forms.ToolStripMenuItem();
        this.menu_ahci = new System.Windows.Forms.ToolStripMenuItem();
        this.param_panel = new System.Windows.Forms.Panel();
        this.drive_label = new System.Windows.Forms.Label();
        this.drive_box = new System.Windows.Forms.ComboBox();
        this.path_label = new System.Windows.Forms.Label();
        this.path_box = new System.Windows.Forms.TextBox();
        this.browse_button = new System.Windows.Forms.Button();
        this.value_label = new System.Windows.Forms.Label();
        this.value_box = new System.Windows.Forms.TextBox();
        this.start_label = new System.Windows.Forms.Label();
        this.start_box = new System.Windows.Forms.TextBox();
        this.end_label = new System.Windows.Forms.Label();
        this.end_box = new System.Windows.Forms.TextBox();
        this.pattern_label = new System.Windows.Forms.Label();
        this.pattern_box = new System.Windows.Forms.ComboBox();
        this.summary_box = new System.Windows.Forms.GroupBox();
        this.poweron_label = new System.Windows.Forms.Label();
        this.endurance_label = new System.Windows.Forms.Label();
        this.trim_label = new System.Windows.Forms.Label();
        this.size_label = new System.Windows.Forms.Label();
        this.smart_grid = new System.Windows.Forms.DataGridView();
        this.result_panel = new System.Windows.Forms.Panel();
        this.result_grid = new System.Windows.Forms.DataGridView();
        this.result_chart = new System.Windows.Forms.DataVisualization.Charting.Chart();
        this.info_box = new System.Windows.Forms.TextBox();
        this.open_file_dialog = new System.Windows.Forms.OpenFileDialog();
        this.menu_strip.SuspendLayout();
        this.param_panel.SuspendLayout();
        this.summary_box.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.smart_grid)).BeginInit();
        this.result_panel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.result_grid)).BeginInit();
        this.SuspendLayout();
        //
        // menu_strip
        //
        this.menu_strip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_common, this.menu_nvme, this.menu_scsi, this.menu_5007, this.menu_5008, this.menu_ahci});
        this.menu_strip.Location = new System.Drawing.Point(0, 0);
        this.menu_strip.Name = "menu_strip";
        this.menu_strip.Size = new System.Drawing.Size(984, 24);
        this.menu_common.Name = "menu_common";
        this.menu_common.Text = "Common";
        this.menu_nvme.Name = "menu_nvme";
        this.menu_nvme.Text = "NVMe";
        this.menu_scsi.Name = "menu_scsi";
        this.menu_scsi.Text = "SCSI";
        this.menu_5007.Name = "menu_5007";
        this.menu_5007.Text = "5007";
        this.menu_5008.Name = "menu_5008";
        this.menu_5008.Text = "5008";
        this.menu_ahci.Name = "menu_ahci";
        this.menu_ahci.Text = "AHCI";
        //
        // param_panel: drive on the first row, the job parameters on the second
        //
        this.param_panel.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.drive_label, this.drive_box, this.path_label, this.path_box, this.browse_button,
            this.value_label, this.value_box, this.start_label, this.start_box,
            this.end_label, this.end_box, this.pattern_label, this.pattern_box});
        this.param_panel.Dock = System.Windows.Forms.DockStyle.Top;
        this.param_panel.Name = "param_panel";
        this.param_panel.Size = new System.Drawing.Size(984, 66);
        this.drive_label.AutoSize = true;
        this.drive_label.Location = new System.Drawing.Point(8, 11);
        this.drive_label.Text = "Drive";
        this.drive_box.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.drive_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.drive_box.Location = new System.Drawing.Point(60, 8);
        this.drive_box.Name = "drive_box";
        this.drive_box.Size = new System.Drawing.Size(916, 21);
        this.path_label.AutoSize = true;
        this.path_label.Location = new System.Drawing.Point(8, 39);
        this.path_label.Text = "Path";
        this.path_box.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.path_box.Location = new System.Drawing.Point(60, 36);
        this.path_box.Name = "path_box";
        this.path_box.Size = new System.Drawing.Size(322, 20);
        this.browse_button.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.browse_button.Location = new System.Drawing.Point(386, 35);
        this.browse_button.Name = "browse_button";
        this.browse_button.Size = new System.Drawing.Size(30, 22);
        this.browse_button.Text = "...";
        this.browse_button.Click += new System.EventHandler(this.browse_button_Click);
        this.value_label.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.value_label.AutoSize = true;
        this.value_label.Location = new System.Drawing.Point(426, 39);
        this.value_label.Text = "Value";
        this.value_box.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.value_box.Location = new System.Drawing.Point(468, 36);
        this.value_box.Name = "value_box";
        this.value_box.Size = new System.Drawing.Size(120, 20);
        this.start_label.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.start_label.AutoSize = true;
        this.start_label.Location = new System.Drawing.Point(598, 39);
        this.start_label.Text = "Start";
        this.start_box.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.start_box.Location = new System.Drawing.Point(636, 36);
        this.start_box.Name = "start_box";
        this.start_box.Size = new System.Drawing.Size(80, 20);
        this.start_box.Text = "0";
        this.end_label.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.end_label.AutoSize = true;
        this.end_label.Location = new System.Drawing.Point(724, 39);
        this.end_label.Text = "End";
        this.end_box.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.end_box.Location = new System.Drawing.Point(756, 36);
        this.end_box.Name = "end_box";
        this.end_box.Size = new System.Drawing.Size(80, 20);
        this.end_box.Text = "0";
        this.pattern_label.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.pattern_label.AutoSize = true;
        this.pattern_label.Location = new System.Drawing.Point(846, 39);
        this.pattern_label.Text = "Pattern";
        this.pattern_box.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.pattern_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.pattern_box.Items.AddRange(new object[] { "0 Random", "1 0000", "2 FFFF", "3 00FF", "4 55AA" });
        this.pattern_box.Location = new System.Drawing.Point(892, 36);
        this.pattern_box.Name = "pattern_box";
        this.pattern_box.Size = new System.Drawing.Size(84, 21);
        //
        // summary_box: the four summary labels above the SMART grid
        //
        this.summary_box.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.poweron_label, this.endurance_label, this.trim_label, this.size_label, this.smart_grid});
        this.summary_box.Dock = System.Windows.Forms.DockStyle.Left;
        this.summary_box.Name = "summary_box";
        this.summary_box.Size = new System.Drawing.Size(320, 411);
        this.summary_box.Text = "Summary";
        this.poweron_label.AutoSize = true;
        this.poweron_label.Location = new System.Drawing.Point(10, 20);
        this.poweron_label.Name = "poweron_label";
        this.poweron_label.Text = "Power On :";
        this.endurance_label.AutoSize = true;
        this.endurance_label.Location = new System.Drawing.Point(10, 42);
        this.endurance_label.Name = "endurance_label";
        this.endurance_label.Text = "Endurance :";
        this.trim_label.AutoSize = true;
        this.trim_label.Location = new System.Drawing.Point(10, 64);
        this.trim_label.Name = "trim_label";
        this.trim_label.Text = "TRIM :";
        this.size_label.AutoSize = true;
        this.size_label.Location = new System.Drawing.Point(10, 86);
        this.size_label.Name = "size_label";
        this.size_label.Text = "Size :";
        this.smart_grid.AllowUserToAddRows = false;
        this.smart_grid.AllowUserToDeleteRows = false;
        this.smart_grid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.smart_grid.Location = new System.Drawing.Point(6, 110);
        this.smart_grid.Name = "smart_grid";
        this.smart_grid.ReadOnly = true;
        this.smart_grid.RowHeadersVisible = false;
        this.smart_grid.Size = new System.Drawing.Size(308, 295);
        //
        // result_panel: the result grid and the chart share the place, one visible at a time
        //
        this.result_panel.Controls.Add(this.result_grid);
        this.result_panel.Controls.Add(this.result_chart);
        this.result_panel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.result_panel.Name = "result_panel";
        this.result_grid.AllowUserToAddRows = false;
        this.result_grid.AllowUserToDeleteRows = false;
        this.result_grid.Dock = System.Windows.Forms.DockStyle.Fill;
        this.result_grid.Name = "result_grid";
        this.result_grid.ReadOnly = true;
        this.result_chart.Dock = System.Windows.Forms.DockStyle.Fill;
        this.result_chart.Name = "result_chart";
        this.result_chart.Visible = false;
        //
        // info_box: the log
        //
        this.info_box.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.info_box.Multiline = true;
        this.info_box.Name = "info_box";
        this.info_box.ReadOnly = true;
        this.info_box.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.info_box.Size = new System.Drawing.Size(984, 160);
        this.info_box.WordWrap = false;
        //
        // main_form: the Fill control first, the edge controls after it, so they dock first
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(984, 661);
        this.Controls.Add(this.result_panel);
        this.Controls.Add(this.summary_box);
        this.Controls.Add(this.info_box);
        this.Controls.Add(this.param_panel);
        this.Controls.Add(this.menu_strip);
        this.MainMenuStrip = this.menu_strip;
        this.MinimumSize = new System.Drawing.Size(800, 500);
        this.Name = "main_form";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "fae_tool";
        this.menu_strip.ResumeLayout(false);
        this.menu_strip.PerformLayout();
        this.param_panel.ResumeLayout(false);
        this.param_panel.PerformLayout();
        this.summary_box.ResumeLayout(false);
        this.summary_box.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.smart_grid)).EndInit();
        this.result_panel.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.result_grid)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    internal System.Windows.Forms.MenuStrip menu_strip;
    internal System.Windows.Forms.ToolStripMenuItem menu_common;
    internal System.Windows.Forms.ToolStripMenuItem menu_nvme;
    internal System.Windows.Forms.ToolStripMenuItem menu_scsi;
    internal System.Windows.Forms.ToolStripMenuItem menu_5007;
    internal System.Windows.Forms.ToolStripMenuItem menu_5008;
    internal System.Windows.Forms.ToolStripMenuItem menu_ahci;
    private System.Windows.Forms.Panel param_panel;
    private System.Windows.Forms.Label drive_label;
    internal System.Windows.Forms.ComboBox drive_box;
    private System.Windows.Forms.Label path_label;
    internal System.Windows.Forms.TextBox path_box;
    private System.Windows.Forms.Button browse_button;
    private System.Windows.Forms.Label value_label;
    internal System.Windows.Forms.TextBox value_box;
    private System.Windows.Forms.Label start_label;
    internal System.Windows.Forms.TextBox start_box;
    private System.Windows.Forms.Label end_label;
    internal System.Windows.Forms.TextBox end_box;
    private System.Windows.Forms.Label pattern_label;
    internal System.Windows.Forms.ComboBox pattern_box;
    private System.Windows.Forms.GroupBox summary_box;
    internal System.Windows.Forms.Label poweron_label;
    internal System.Windows.Forms.Label endurance_label;
    internal System.Windows.Forms.Label trim_label;
    internal System.Windows.Forms.Label size_label;
    internal System.Windows.Forms.DataGridView smart_grid;
    private System.Windows.Forms.Panel result_panel;
    internal System.Windows.Forms.DataGridView result_grid;
    internal System.Windows.Forms.DataVisualization.Charting.Chart result_chart;
    internal System.Windows.Forms.TextBox info_box;
    private System.Windows.Forms.OpenFileDialog open_file_dialog;
}
