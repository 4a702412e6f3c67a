/*
 * Turns each menu click into one call on the drive picked in drive_box. Add_Job wraps every job,
 * and the click handler writes controller and device_interface just before the job's lambda runs
 * and reads them. Jobs then report back through the public members. Update_Info writes log lines.
 * Get_Grid or Get_Chart hands over an emptied control to fill, and Display_Grid or Display_Chart
 * then swaps it into view. The Update_ label setters fill the summary panel.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using fae_tool;

/// <summary>
/// The main window. It lists the drives once at start, runs each job from the menus on the
/// selected drive (on the UI thread, so the window is blocked while a job runs), and gives the
/// jobs the log box, the result grid and chart, and the summary panel. It is declared in the
/// global namespace because Function_5007.cs aliases it with `using PARENT = main_form;`.
/// </summary>
partial class main_form : Form
{
    /// <summary>
    /// Built once in List_Drives; entry i matches drive_box item i because the items are added in
    /// the same order, so SelectedIndex can index it directly.
    /// </summary>
    List_Device device_list;

    // The controller (1 = 5007, 2 = 5008) and interface (0 NVMe, 2 AHCI, 3 SCSI) of the drive
    // the running job was started on.
    int controller;
    int device_interface;

    public main_form()
    {
        InitializeComponent();
        // Without this the index would be -1, and the Register Test and SRAM Test jobs pass it on
        // as the pattern.
        pattern_box.SelectedIndex = 0;
        // Both calls touch controls, so they must follow InitializeComponent; List_Drives may also
        // log "No Device Found" to info_box.
        Build_Menus();
        List_Drives();
    }

    /// <summary>
    /// One menu item per job, grouped by menu. d is the selected drive's
    /// address; controller and device_interface are set before the job runs.
    /// </summary>
    void Build_Menus()
    {
        // The lambdas read the controller and device_interface fields when a job runs, not when
        // the menu is built, so they see what the click handler just set.
        Add_Job(menu_common, "Summary", d => Function_Common.Get_Summary(d, controller, device_interface, this));
        Add_Job(menu_common, "SMART", d => Function_Common.Get_Smart(d, controller, device_interface, this));
        Add_Job(menu_common, "Update Firmware", d => Function_Common.Dlmc(d, controller, device_interface, this));
        Add_Job(menu_common, "Secure Erase", d => Function_Common.Secure_Erase(d, controller, device_interface, this));

        Add_Job(menu_nvme, "Identify", d => Function_Common.Nvme_Identify(d, this));
        Add_Job(menu_nvme, "Secure Erase", d => Function_Common.Nvme_Secure_Erase(d, this));

        Add_Job(menu_scsi, "Identify", d => Function_Common.Scsi_Identify(d, this));
        Add_Job(menu_scsi, "Secure Erase", d => Function_Common.Scsi_Secure_Erase(d, this));
        Add_Job(menu_scsi, "SMART", d => Function_Common.Scsi_Get_Smart_Standard(d, this));
        Add_Job(menu_scsi, "SMART K", d => Function_Common.Scsi_Get_Smart_K(d, this));
        Add_Job(menu_scsi, "Self Test Short", d => Function_Common.Scsi_Device_Self_Test(d, 1, this));
        Add_Job(menu_scsi, "Self Test Extended", d => Function_Common.Scsi_Device_Self_Test(d, 2, this));
        Add_Job(menu_scsi, "Security Protocol In", d => Function_Common.Security_Protocol_In(d, this));
        Add_Job(menu_scsi, "Firmware Download", d =>
        {
            // Only controller 1 goes to Function_5007; 2, and also 0 or any unknown value, goes to
            // Function_5008.
            if (controller == 1)
                Function_5007.Scsi_Dlmc(d, path_box.Text, this);
            else
                Function_5008.Scsi_Dlmc(d, path_box.Text, this);
        });

        Add_Job(menu_5007, "Device Info", d => Function_5007.Nvme_Get_Device_Info(d, this));
        Add_Job(menu_5007, "Scan Flash ID", d => Function_5007.Nvme_Scan_Falsh_Id(d, this));
        Add_Job(menu_5007, "Flash Test", d => Function_5007.Nvme_Flash_Test(d, path_box.Text, this));
        Add_Job(menu_5007, "Erase All Block", d => Function_5007.Nvme_Erase_All_Block(d, this));
        Add_Job(menu_5007, "Scan Bad Block", d => Function_5007.Nvme_Scan_Bad_Block(d, this));
        Add_Job(menu_5007, "Decode Bad Block", d => Function_5007.Nvme_Decode_Bad_Block(d, this));
        Add_Job(menu_5007, "SMART Standard", d => Function_5007.Nvme_Get_Smart_Standard(d, this));
        Add_Job(menu_5007, "SMART", d => Function_5007.Nvme_Get_Smart(d, this));
        Add_Job(menu_5007, "RD Dump", d => Function_5007.Nvme_Rd_Dump(d, this));
        Add_Job(menu_5007, "Clear SMART", d => Function_5007.Nvme_Clear_Smart(d, this));
        // value_box is read as hex, so "1A" gives 26; blank or non-hex text throws before the job
        // starts, and Add_Job logs it.
        Add_Job(menu_5007, "LBA to PCA", d => Function_5007.Nvme_Lba_to_Pca(d, Convert.ToUInt64(value_box.Text.Trim(), 16), this));

        Add_Job(menu_5008, "Modify Model Name", d => Function_5008.Nvme_Modify_Info(d, value_box.Text, this));
        Add_Job(menu_5008, "Register Test", d => Function_5008.Nvme_Register_Test(d, pattern_box.SelectedIndex, Hex(start_box), Hex(end_box), this));
        Add_Job(menu_5008, "SRAM Test", d => Function_5008.Nvme_Sram_Test(d, pattern_box.SelectedIndex, Hex(start_box), Hex(end_box), this));
        Add_Job(menu_5008, "SRAM Verify", d => Function_5008.Nvme_Sram_Verify(d, this));
        // The 3000 is passed through unchanged; only the true or false result is turned into a log
        // line here.
        Add_Job(menu_5008, "Load Burner", d =>
            Update_Info(Function_5008.Nvme_Isp_Burner(d, path_box.Text, 3000, this) ? "Load Burner Success" : "Load Burner Fail"));
        Add_Job(menu_5008, "List Bad Block", d => Function_5008.Nvme_List_Bad_Block(d, this));
        Add_Job(menu_5008, "Dump Erase Count", d => Function_5008.Nvme_Dump_Erase_Count(d, this));
        Add_Job(menu_5008, "Scan Flash ID", d => Function_5008.Nvme_Scan_Falsh_Id(d, this));
        Add_Job(menu_5008, "List Erase Count All", d => Function_5008.Nvme_List_Erase_Count_All(d, this));
        // In the default unchecked context each cast keeps only the low 8 bits of the parsed
        // value, so "1FF" becomes 0xFF (255).
        Add_Job(menu_5008, "List Erase Count", d => Function_5008.Nvme_List_Erase_Count(d, (byte)Hex(start_box), (byte)Hex(end_box), this));
        Add_Job(menu_5008, "Firmware Download", d => Function_5008.Nvme_Dlmc(d, path_box.Text, this));
        Add_Job(menu_5008, "Device Info", d => Function_5008.Nvme_Get_Device_Info(d, this));
        Add_Job(menu_5008, "Device Info K", d => Function_5008.Nvme_Get_Device_Info_K(d, this));
        Add_Job(menu_5008, "Device Info SIS", d => Function_5008.Nvme_Get_Device_Info_Sis(d, this));
        Add_Job(menu_5008, "SMART", d => Function_5008.Nvme_Get_Smart(d, this));
        Add_Job(menu_5008, "SMART Standard", d => Function_5008.Nvme_Get_Smart_Standard(d, this));
        Add_Job(menu_5008, "SMART K", d => Function_5008.Nvme_Get_Smart_K(d, this));
        Add_Job(menu_5008, "SMART SIS", d => Function_5008.Nvme_Get_Smart_Sis(d, this));
        Add_Job(menu_5008, "RD Dump", d => Function_5008.Nvme_Rd_Dump(d, this));
        // These two jobs read files named in path_box and ignore d, so they run with no drive
        // selected.
        Add_Job(menu_5008, "RD Parse", d => Function_5008.RD_Parse_5008(path_box.Text, this), false);
        Add_Job(menu_5008, "RD Parse Folder", d => Function_5008.RD_Parse_Folder_5008(path_box.Text, this), false);
        Add_Job(menu_5008, "Clear SMART", d => Function_5008.Nvme_Clear_Smart(d, this));
        Add_Job(menu_5008, "RMA Info", d => Function_5008.Nvme_RMA_Info(d, this));

        // Unlike the hex boxes, value_box is parsed here as decimal: "10" gives 10, and "300"
        // throws OverflowException, which Add_Job logs.
        Add_Job(menu_ahci, "Erase All Block", d => Function_5008.Ahci_Erase_All_Block(d, Convert.ToByte(value_box.Text.Trim()), this));
        Add_Job(menu_ahci, "RD Dump", d => Function_5008.Ahci_Rd_Dump(d, this));
        Add_Job(menu_ahci, "List Bad Block", d => Function_5008.Ahci_List_Bad_Block(d, this));
    }

    /// <summary>
    /// Adds one job to a menu. A job that needs a drive is not run when none is selected; one
    /// that needs none gets address 0 when no drive is selected. An exception from the job (or
    /// from parsing its parameters) is logged as "&lt;item&gt; Fail, &lt;message&gt;".
    /// </summary>
    void Add_Job(ToolStripMenuItem menu, string text, Action<byte> job, bool need_drive = true)
    {
        ToolStripMenuItem item = new ToolStripMenuItem(text);
        item.Click += (sender, e) =>
        {
            int index = drive_box.SelectedIndex;
            if (index < 0 && need_drive)
            {
                Update_Info("No Device Selected");
                return;
            }
            // Reset on every click so a job run with no drive never sees the previous drive's
            // address, controller or interface.
            byte device = 0;
            controller = 0;
            device_interface = 0;
            if (index >= 0)
            {
                device = device_list.Get_Address(index);
                controller = device_list.Get_Controller(index);
                device_interface = device_list.Get_Interface(index);
            }
            // The header joins the menu text and item text, e.g. "==== <menu text> SMART ====",
            // because several menus share item names.
            Update_Info("==== " + menu.Text + " " + text + " ====");
            // The job runs synchronously on the UI thread; the finally block restores the cursor
            // even when the job throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                job(device);
            }
            catch (Exception ex)
            {
                // Catching every exception keeps one failed job from closing the window; only the
                // message is logged.
                Update_Info(text + " Fail, " + ex.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        };
        menu.DropDownItems.Add(item);
    }

    /// <summary>
    /// Fills the drive selector, one item per drive found, and selects the first.
    /// </summary>
    void List_Drives()
    {
        device_list = new List_Device();
        int count = device_list.Get_Count();
        for (int i = 0; i < count; i++)
        {
            // Each item reads "address | model | firmware | serial | interface | controller", with
            // the byte address in decimal and unknown codes shown as "Unknown".
            drive_box.Items.Add(device_list.Get_Address(i) + " | " + Clean(device_list.Get_Model_Name(i)) + " | "
                + Clean(device_list.Get_Firmware(i)) + " | " + Clean(device_list.Get_Serial_Number(i)) + " | "
                + Interface_Name(device_list.Get_Interface(i)) + " | " + Controller_Name(device_list.Get_Controller(i)));
        }
        // Selecting the first drive lets a job run without the user choosing one first.
        if (count > 0)
            drive_box.SelectedIndex = 0;
        else
            Update_Info("No Device Found");
    }

    static string Clean(string s)
    {
        // A null field becomes "", and spaces, NULs and tabs are stripped from both ends.
        return s == null ? "" : s.Trim(' ', '\0', '\t');
    }

    static string Interface_Name(int device_interface)
    {
        // Code 1 has no name here and shows as "Unknown", like any other value not listed.
        switch (device_interface)
        {
            case 0: return "NVMe";
            case 2: return "AHCI";
            case 3: return "SCSI";
            default: return "Unknown";
        }
    }

    static string Controller_Name(int controller)
    {
        switch (controller)
        {
            case 1: return "5007";
            case 2: return "5008";
            default: return "Unknown";
        }
    }

    static UInt32 Hex(TextBox box)
    {
        // Base 16 also accepts a leading "0x"; empty or non-hex text throws FormatException, and a
        // value above FFFFFFFF throws OverflowException.
        return Convert.ToUInt32(box.Text.Trim(), 16);
    }

    void browse_button_Click(object sender, EventArgs e)
    {
        // Only an OK result changes path_box, so cancelling keeps the previous path.
        if (open_file_dialog.ShowDialog(this) == DialogResult.OK)
            path_box.Text = open_file_dialog.FileName;
    }

    public void Update_Info(string info)
    {
        info_box.AppendText(info + Environment.NewLine);
        // The UI thread is busy running the job, so without Refresh the text would not repaint
        // until the job returned.
        info_box.Refresh();
    }

    public void Update_Info(string info, string log_file)
    {
        Update_Info(info);
        // The line is shown on screen first; File.AppendAllText creates the file if it is missing,
        // and a write error propagates to Add_Job's catch.
        File.AppendAllText(log_file, info + Environment.NewLine);
    }

    public DataGridView Get_Grid()
    {
        // The caller gets an empty grid to fill and must then call Display_Grid, because the chart
        // may still be the visible one.
        result_grid.Rows.Clear();
        result_grid.Columns.Clear();
        return result_grid;
    }

    public void Display_Grid()
    {
        // The grid and chart share one area, so exactly one of them is shown at a time.
        result_chart.Visible = false;
        result_grid.Visible = true;
        result_grid.Refresh();
    }

    public Chart Get_Chart()
    {
        // Every series and area is removed; the caller must add a chart area before the chart
        // draws anything, then call Display_Chart.
        result_chart.Series.Clear();
        result_chart.ChartAreas.Clear();
        return result_chart;
    }

    public void Display_Chart()
    {
        result_grid.Visible = false;
        result_chart.Visible = true;
        result_chart.Refresh();
    }

    public DataGridView Get_Smart_Grid()
    {
        // smart_grid is separate from result_grid, and neither Display_Grid nor Display_Chart
        // hides it.
        smart_grid.Rows.Clear();
        smart_grid.Columns.Clear();
        return smart_grid;
    }

    public void Update_Poweron(UInt64 hours)
    {
        // Values are shown as given with no unit conversion, e.g. 1234 shows "Power On : 1234
        // Hours"; the other Update_ setters work the same way.
        poweron_label.Text = "Power On : " + hours + " Hours";
    }

    public void Update_Endurance(byte spare)
    {
        endurance_label.Text = "Endurance : " + spare + " %";
    }

    public void Update_Trim(bool support)
    {
        trim_label.Text = "TRIM : " + (support ? "Support" : "Not Support");
    }

    public void Update_Size(UInt64 gb)
    {
        size_label.Text = "Size : " + gb + " GB";
    }
}
