/*
 * Shared setup for the test classes. A static constructor moves the process into a fresh temp
 * folder, where jobs and tests write their relative files. Constants index the bench's drives,
 * helpers switch a drive between boot and firmware mode, and readers pull log lines, grid cells
 * and the firmware revision back out. Tests run one at a time because they share that folder and
 * the drives' modes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace fae_tool.Tests
{
    /// <summary>
    /// The default bench of the device stand-in, and what the tests need to drive the jobs.
    /// </summary>
    static class Bench
    {
        public const byte Nvme_5007 = 0, Nvme_5008 = 1, Ahci_5008 = 2, Scsi_5008 = 3, Scsi_5007 = 4;

        /// <summary>
        /// Runs once, before any Bench member is first used, so every test already sits in the new
        /// folder.
        /// </summary>
        static Bench()
        {
            // Jobs write their files to the working folder.
            string folder = Path.Combine(Path.GetTempPath(), "fae_tool_tests_" + DateTime.Now.Ticks);
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public static main_form Form()
        {
            return new main_form();
        }

        public static string[] Log(main_form form)
        {
            // Blank lines are dropped so Last() yields the newest message.
            return form.info_box.Lines.Where(line => line != "").ToArray();
        }

        public static int Rows(DataGridView grid)
        {
            // Skips the placeholder row the grid keeps for user entry.
            return grid.Rows.Cast<DataGridViewRow>().Count(row => !row.IsNewRow);
        }

        public static string Cell(DataGridView grid, string item, int column = 1)
        {
            foreach (DataGridViewRow row in grid.Rows)
                if (!row.IsNewRow && row.Cells[0].Value.ToString() == item)
                    return row.Cells[column].Value.ToString();
            // Thrown so a missing row fails the test and names the item.
            throw new Exception("No row " + item);
        }

        public static string Smart(DataGridView grid, string description)
        {
            foreach (DataGridViewRow row in grid.Rows)
                if (!row.IsNewRow && row.Cells[1].Value.ToString() == description)
                    return row.Cells[2].Value.ToString();
            throw new Exception("No row " + description);
        }

        /// <summary>
        /// Back to firmware mode: a jump to boot, then a jump with no burner programmed.
        /// </summary>
        public static void Firmware_Mode(byte drive)
        {
            Boot_Mode(drive);
            Command.Nvme_Isp_Jump_Fw_5007(drive);
        }

        public static void Boot_Mode(byte drive)
        {
            // Only the NVMe 5007 index takes the 5007 jump.
            if (drive == Nvme_5007)
                Command.Nvme_Isp_Jump_Boot_5007(drive);
            else
                Command.Nvme_Isp_Jump_Boot_5008(drive);
        }

        public static string Firmware(byte drive)
        {
            byte[] identify = new byte[4096];
            // The AHCI drive answers with ATA identify data. The others fill an identify
            // controller structure, and its FR field is returned.
            if (drive == Ahci_5008)
            {
                Command.Ahci_Identify_5008(drive, identify);
                return Common.Ata_String(identify, 46, 8);
            }
            if (drive == Scsi_5008)
                Command.Scsi_Identify_Controller(drive, identify);
            else
                Command.Identify_Controller(drive, 0, identify);
            return new string(Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify).FR);
        }

        /// <summary>
        /// Runs a job that opens a message box, closes the box and returns its text.
        /// </summary>
        public static string Message_Box(Action job)
        {
            string text = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            // A WinForms timer ticks only while messages are pumped, so during job it fires inside
            // the message loop of the box the job opens. Each 100 ms tick closes every open form
            // that has a private msgbox_text field and keeps that field's text. The text stays
            // null if no box opens.
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                {
                    FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null)
                    {
                        text = (string)field.GetValue(box);
                        box.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                job();
            }
            finally
            {
                // Done in finally so that a failing job leaves no timer behind to close boxes in
                // later tests.
                timer.Stop();
                timer.Dispose();
            }
            return text;
        }

        public static string Resource_File(string name, byte[] data)
        {
            File.WriteAllBytes(name, data);
            return Path.GetFullPath(name);
        }
    }
}
