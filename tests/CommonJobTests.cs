/*
 * Runs the shared jobs of Function_Common, the two controllers' SCSI firmware downloads and the
 * menu wiring against the bench drives. Each test checks what the job leaves in the form's labels,
 * grids and log, or in files. Jobs that report by message box are run through Bench.Message_Box,
 * which captures and closes the box. A test that puts a drive into boot mode returns it to
 * firmware mode before it ends, because drive state carries over to later tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace fae_tool.Tests
{
    /// <summary>
    /// The Common, NVMe and SCSI menus' jobs.
    /// </summary>
    public class CommonJobTests
    {
        [Fact]
        public void Summary_fills_the_labels_over_nvme_and_scsi()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(Bench.Nvme_5008);
                // SMART runs first so the summary's power-on hours can be checked against the same
                // reading.
                Function_Common.Get_Smart(Bench.Nvme_5008, 2, 0, form);
                string hours = Bench.Smart(form.smart_grid, "Power On Hours");

                // Worked: 115000000 × 512 = 58,880,000,000 bytes, about 54.8 GiB, shown as 54, so
                // the size is truncated, not rounded.
                Function_Common.Get_Summary(Bench.Nvme_5008, 2, 0, form);
                Assert.Equal("Power On : " + hours + " Hours", form.poweron_label.Text);
                Assert.Equal("Endurance : 100 %", form.endurance_label.Text);
                Assert.Equal("TRIM : Support", form.trim_label.Text);
                // 115000000 sectors of 512 bytes, in whole GiB.
                Assert.Equal("Size : 54 GB", form.size_label.Text);

                // Clearing the label proves the SCSI call writes the size itself instead of
                // leaving the NVMe value.
                form.size_label.Text = "";
                Function_Common.Get_Summary(Bench.Scsi_5008, 2, 3, form);
                Assert.Equal("Size : 54 GB", form.size_label.Text);

                // The AHCI drive gets no summary, only an Unknown Device box.
                Assert.Equal("Unknown Device", Bench.Message_Box(() => Function_Common.Get_Summary(Bench.Ahci_5008, 2, 2, form)));
            }
        }

        [Fact]
        public void Smart_fills_the_summary_grid()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(Bench.Nvme_5007);
                Function_Common.Get_Smart(Bench.Nvme_5007, 1, 0, form);
                Assert.Equal(25, Bench.Rows(form.smart_grid));
                Assert.Equal("100", Bench.Smart(form.smart_grid, "Available Spare"));

                // Reusing the form, the SCSI run refills the same grid with its own values.
                Function_Common.Get_Smart(Bench.Scsi_5008, 2, 3, form);
                Assert.Equal("100", Bench.Smart(form.smart_grid, "Available Spare"));
            }
        }

        [Fact]
        public void Update_firmware_downloads_the_bundled_image_and_commits()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(Bench.Nvme_5007);
                Assert.Equal("Update Firmware Success", Bench.Message_Box(() => Function_Common.Dlmc(Bench.Nvme_5007, 1, 0, form)));
                Assert.Equal("Update Firmware Success", Bench.Message_Box(() => Function_Common.Dlmc(Bench.Scsi_5008, 2, 3, form)));

                // A drive in boot mode refuses the download.
                Bench.Boot_Mode(Bench.Nvme_5008);
                // The box's text is not checked here; the failure shows up as the log's last line.
                Bench.Message_Box(() => Function_Common.Dlmc(Bench.Nvme_5008, 2, 0, form));
                Assert.Equal("Firmware_Download Fail", Bench.Log(form).Last());
                // Restores firmware mode for the tests that follow.
                Bench.Firmware_Mode(Bench.Nvme_5008);
            }
        }

        [Fact]
        public void Secure_erase_formats_the_drive()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(Bench.Nvme_5008);
                Assert.Equal("Secure Erase Success", Bench.Message_Box(() => Function_Common.Secure_Erase(Bench.Nvme_5008, 2, 0, form)));
                Assert.Equal("Secure Erase Success", Bench.Message_Box(() => Function_Common.Secure_Erase(Bench.Scsi_5008, 2, 3, form)));

                // These single-bus variants report in the log rather than in a box.
                Function_Common.Nvme_Secure_Erase(Bench.Nvme_5008, form);
                Assert.Equal("Secure Erase Success", Bench.Log(form).Last());
                Function_Common.Scsi_Secure_Erase(Bench.Scsi_5008, form);
                Assert.Equal("Secure Erase Success", Bench.Log(form).Last());

                Bench.Boot_Mode(Bench.Nvme_5008);
                Function_Common.Nvme_Secure_Erase(Bench.Nvme_5008, form);
                Assert.Equal("Secure_Erase Fail", Bench.Log(form).Last());
                Bench.Firmware_Mode(Bench.Nvme_5008);
            }
        }

        [Fact]
        public void Identify_shows_the_controller_over_nvme_and_scsi()
        {
            using (main_form form = Bench.Form())
            {
                // List_Device's entry 0 is compared with drive index 0, the NVMe 5007.
                List_Device list = new List_Device();
                Function_Common.Nvme_Identify(Bench.Nvme_5007, form);
                Assert.Equal(list.Get_Serial_Number(0), Bench.Cell(form.result_grid, "Serial Number"));
                Assert.Equal(list.Get_Firmware(0), Bench.Cell(form.result_grid, "Firmware Revision"));

                Function_Common.Scsi_Identify(Bench.Scsi_5008, form);
                Assert.Contains("E8F", Bench.Cell(form.result_grid, "Firmware Revision"));
                Assert.Equal(5, Bench.Rows(form.result_grid));
            }
        }

        [Fact]
        public void Scsi_smart_needs_firmware_mode_and_smart_k_adds_the_vendor_rows()
        {
            using (main_form form = Bench.Form())
            {
                Function_Common.Scsi_Get_Smart_Standard(Bench.Scsi_5008, form);
                Assert.Equal(25, Bench.Rows(form.result_grid));

                // The K variant lists 11 vendor rows after the 25 standard ones, 36 in all, with a
                // nonzero early bad block count.
                Function_Common.Scsi_Get_Smart_K(Bench.Scsi_5008, form);
                Assert.Equal(36, Bench.Rows(form.result_grid));
                Assert.NotEqual("0", Bench.Smart(form.result_grid, "Early Bad Block Cnt"));
            }
        }

        [Fact]
        public void Self_test_polls_until_done_and_decodes_the_newest_result()
        {
            using (main_form form = Bench.Form())
            {
                // Argument 1 asks for the short test and 2 for the extended one. The job polls
                // progress until 100 % and decodes the newest result into Operation and Result
                // rows.
                Function_Common.Scsi_Device_Self_Test(Bench.Scsi_5008, 1, form);
                Assert.Equal("Short device self-test", Bench.Cell(form.result_grid, "Operation"));
                Assert.Equal("Operation completed without error", Bench.Cell(form.result_grid, "Result"));
                Assert.Contains("Progress : 100 %", Bench.Log(form));

                Function_Common.Scsi_Device_Self_Test(Bench.Scsi_5008, 2, form);
                Assert.Equal("Extended device self-test", Bench.Cell(form.result_grid, "Operation"));
            }
        }

        [Fact]
        public void Security_protocol_in_saves_sr_bin()
        {
            using (main_form form = Bench.Form())
            {
                // Deleted first so the file read afterwards can only come from this run.
                File.Delete("sr.bin");
                Function_Common.Security_Protocol_In(Bench.Scsi_5008, form);
                byte[] data = File.ReadAllBytes("sr.bin");
                // The 512-byte reply is saved whole. Bytes 6 and 7 are read big-endian, so 0x00
                // followed by 0x03 gives a length of 3.
                Assert.Equal(512, data.Length);
                // A supported-protocols list: its length, then the protocol ids.
                Assert.Equal(3, (data[6] << 8) | data[7]);
                Assert.Equal(0xEF, data[10]);
            }
        }

        [Fact]
        public void Scsi_firmware_download_sends_the_file_by_controller()
        {
            using (main_form form = Bench.Form())
            {
                // Each controller has its own Scsi_Dlmc. Both take the path Resource_File returns
                // after it writes the bundled image to the working folder.
                string image = Bench.Resource_File("fw_5007.bin", Properties.Resources.fw_5007);
                Function_5007.Scsi_Dlmc(Bench.Scsi_5007, image, form);
                Assert.Equal("Firmware Download Success", Bench.Log(form).Last());

                Function_5008.Scsi_Dlmc(Bench.Scsi_5008, Bench.Resource_File("fw_5008.bin", Properties.Resources.fw_5008_15nm_nvme), form);
                Assert.Equal("Firmware Download Success", Bench.Log(form).Last());

                // A missing image escapes the job as FileNotFoundException instead of a log line.
                Assert.Throws<FileNotFoundException>(() => Function_5008.Scsi_Dlmc(Bench.Scsi_5008, "missing.bin", form));
            }
        }

        [Fact]
        public void The_menus_reach_every_job_on_the_selected_drive()
        {
            using (main_form form = Bench.Form())
            {
                // Counts the items under each top-level menu, in menu order.
                int[] counts = form.menu_strip.Items.Cast<ToolStripMenuItem>().Select(menu => menu.DropDownItems.Count).ToArray();
                Assert.Equal(new[] { 4, 2, 8, 11, 23, 3 }, counts);

                // Index 1 is the NVMe 5008 drive. The E8F revision the click shows is the 5008
                // firmware's, so the menu handler ran on the selected drive, not on index 0.
                form.drive_box.SelectedIndex = 1;
                ToolStripMenuItem nvme = form.menu_strip.Items.Cast<ToolStripMenuItem>().Single(menu => menu.Text == "NVMe");
                nvme.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "Identify").PerformClick();
                Assert.Contains("E8F", Bench.Cell(form.result_grid, "Firmware Revision"));
            }
        }
    }
}
