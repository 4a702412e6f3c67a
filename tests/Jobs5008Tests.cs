/*
 * Runs the Function_5008 jobs on the NVMe 5008 drive, and the AHCI variants on the AHCI 5008
 * drive. It checks grids, logs, CSV files, charts, workbooks and dump files against values read
 * straight from the drive. System_Info and Vendor_Smart re-read the drive on each call, so values
 * taken before a job can be compared after it. Several tests check refusals: wrong mode,
 * out-of-range addresses, a too-long name, a bad channel and a 5007 dump. Tests that load a burner
 * or enter boot mode return the drive to firmware mode at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace fae_tool.Tests
{
    /// <summary>
    /// The 5008 and AHCI menus' jobs, on the 5008 drives of the default bench.
    /// </summary>
    public class Jobs5008Tests
    {
        const byte drive = Bench.Nvme_5008;

        /// <summary>
        /// Asserts the dump succeeded before parsing the 4096-byte buffer into the system info
        /// structure.
        /// </summary>
        static SYSTEM_INFO_5008 System_Info()
        {
            byte[] buffer = new byte[4096];
            Assert.True(Command.Nvme_Dump_System_Info_5008(drive, buffer));
            return Common.Byte_To_Struct<SYSTEM_INFO_5008>(buffer);
        }

        static VENDOR_SMART_5008 Vendor_Smart()
        {
            byte[] buffer = new byte[4096];
            Assert.True(Command.Nvme_Dump_Vendor_Smart_5008(drive, buffer));
            return Common.Byte_To_Struct<VENDOR_SMART_5008>(buffer);
        }

        [Fact]
        public void Modify_model_name_rewrites_the_info_block()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Success logs Write Infoblock. The name is then read back through identify, with
                // trailing padding trimmed.
                Function_5008.Nvme_Modify_Info(drive, "FIELD TEST NAME", form);
                Assert.Equal("Write Infoblock", Bench.Log(form).Last());
                Function_Common.Nvme_Identify(drive, form);
                Assert.Equal("FIELD TEST NAME", Bench.Cell(form.result_grid, "Model Number").TrimEnd());

                // 41 characters exceed the 40-character limit, so the job logs that and leaves the
                // earlier name in place.
                Function_5008.Nvme_Modify_Info(drive, new string('X', 41), form);
                Assert.Equal("MN Max Length 40", Bench.Log(form).Last());
                Function_Common.Nvme_Identify(drive, form);
                Assert.Equal("FIELD TEST NAME", Bench.Cell(form.result_grid, "Model Number").TrimEnd());
            }
        }

        [Fact]
        public void Register_and_sram_tests_write_and_compare_under_the_burner()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // The span from 0x60000000 to 0x60000008 gives three logged test addresses before
                // the verdict.
                Function_5008.Nvme_Register_Test(drive, 4, 0x60000000, 0x60000008, form);
                Assert.Equal("Test Success", Bench.Log(form).Last());
                Assert.Equal(3, Bench.Log(form).Count(line => line.StartsWith("Register Test Address")));

                Function_5008.Nvme_Sram_Test(drive, 0, 0, 0x400, form);
                Assert.Equal("Test Succcess", Bench.Log(form).Last());
                Assert.Equal(3, Bench.Log(form).Count(line => line.StartsWith("SRAM Test Address")));
                // Both tests ran under a loaded burner, so firmware mode is restored.
                Bench.Firmware_Mode(drive);
            }
        }

        [Fact]
        public void Register_and_sram_tests_refuse_addresses_out_of_range()
        {
            using (main_form form = Bench.Form())
            {
                // Here the register start is below 0x60000000; in the next call it is above the
                // end.
                Function_5008.Nvme_Register_Test(drive, 1, 0x5FFFFFFC, 0x60000000, form);
                Assert.Equal("Address Range 0x60000000 ~ 0x70000000", Bench.Log(form).Last());
                Function_5008.Nvme_Register_Test(drive, 1, 0x60000010, 0x60000000, form);
                Assert.Equal("Address Range 0x60000000 ~ 0x70000000", Bench.Log(form).Last());
                // 0x17BE01 is one past the SRAM limit of 0x17BE00.
                Function_5008.Nvme_Sram_Test(drive, 1, 0, 0x17BE01, form);
                Assert.Equal("Address Range 0 ~ 0x17BE00", Bench.Log(form).Last());
                // No Load Burner line appears: the range checks reject the request before any
                // burner is loaded.
                Assert.DoesNotContain("Load Burner", Bench.Log(form));
            }
        }

        [Fact]
        public void Sram_verify_reads_the_signature_and_the_result()
        {
            using (main_form form = Bench.Form())
            {
                // The verdict comes back as the last log line.
                Function_5008.Nvme_Sram_Verify(drive, form);
                Assert.Equal("Verify : Pass", Bench.Log(form).Last());
            }
        }

        [Fact]
        public void Load_burner_picks_the_image_by_flash_type_or_takes_the_file()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // An empty path makes the job choose an image by flash type, while a real path is
                // loaded as given. Either way the drive then reports E8B.
                Assert.True(Function_5008.Nvme_Isp_Burner(drive, "", 3000, form));
                Assert.Contains("E8B", Bench.Firmware(drive));

                Assert.True(Function_5008.Nvme_Isp_Burner(drive, Bench.Resource_File("rma.bin", Properties.Resources.rma_5008), 3000, form));
                Assert.Contains("E8B", Bench.Firmware(drive));
                Bench.Firmware_Mode(drive);
            }
        }

        [Fact]
        public void List_bad_block_shows_each_ce_and_writes_every_block_to_the_csv()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Snapshot of the bad block totals that the CSV and grid are checked against.
                SYSTEM_INFO_5008 info = System_Info();
                File.Delete("bad_block.csv");
                Function_5008.Nvme_List_Bad_Block(drive, form);

                // One row for each of the 8 CEs; column 2 holds each CE's early count as a boxed
                // int.
                Assert.Equal(8, Bench.Rows(form.result_grid));
                int early = 0;
                foreach (DataGridViewRow row in form.result_grid.Rows)
                    if (!row.IsNewRow)
                        early += (int)row.Cells[2].Value;
                // The summed early counts must equal the system info's early total.
                Assert.Equal(info.system_sta_log.total_early_bad_block_count, early);
                string[] csv = File.ReadAllLines("bad_block.csv");
                // Two lines per CE plus one per bad block. With 5 early and 3 later blocks, for
                // example, the file would have 16 + 8 = 24 lines.
                Assert.Equal(8 * 2 + info.system_sta_log.total_early_bad_block_count + info.system_sta_log.total_later_bad_block_count, csv.Length);
                // Physical CE bit 8 is logical CE 1.
                Assert.Equal("1", Bench.Cell(form.result_grid, "8"));

                // The AHCI variant fills the same 8-row grid and names the saved file in its last
                // log line.
                Function_5008.Ahci_List_Bad_Block(Bench.Ahci_5008, form);
                Assert.Equal(8, Bench.Rows(form.result_grid));
                Assert.Equal("Save File 'bad_block.csv'", Bench.Log(form).Last());
            }
        }

        [Fact]
        public void Dump_erase_count_writes_the_csv_and_charts_the_same_counts()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                File.Delete("erase_count.csv");
                Function_5008.Nvme_Dump_Erase_Count(drive, form);

                string[] csv = File.ReadAllLines("erase_count.csv");
                // A header line plus one line per block: 1 + 256 = 257.
                Assert.Equal(257, csv.Length);
                var series = form.result_chart.Series[0];
                // The chart holds one point per block, 256 in all.
                Assert.Equal(256, series.Points.Count);
                for (int i = 0; i < 256; i++)
                {
                    // Column 1 of each CSV line is the count; a bad block is charted as -1 instead
                    // of a number.
                    string count = csv[i + 1].Split(',')[1].Trim();
                    Assert.Equal(count == "bad block" ? -1 : double.Parse(count), series.Points[i].YValues[0]);
                }
                var area = form.result_chart.ChartAreas[0];
                Assert.Equal("Block", area.AxisX.Title);
                Assert.Equal("Erase Count", area.AxisY.Title);
                Assert.Equal(0, area.AxisX.Minimum);
                Assert.Equal(255, area.AxisX.Maximum);
            }
        }

        [Fact]
        public void List_erase_count_charts_one_ce_and_all_writes_every_table()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Charts channel 1, CE 1. The axis covers blocks 0 to 511 and only good blocks
                // become points, so the count lies between 1 and 511.
                Function_5008.Nvme_List_Erase_Count(drive, 1, 1, form);
                var area = form.result_chart.ChartAreas[0];
                Assert.Equal(511, area.AxisX.Maximum);
                Assert.Equal("Erase Count", area.AxisY.Title);
                int points = form.result_chart.Series[0].Points.Count;
                Assert.InRange(points, 1, 511);

                File.Delete("list_erase_count.csv");
                Function_5008.Nvme_List_Erase_Count_All(drive, form);
                string[] csv = File.ReadAllLines("list_erase_count.csv");
                // A header plus 512 block lines; each line holds the block number and then one
                // count per table.
                Assert.Equal(513, csv.Length);
                Assert.StartsWith("Block Number, CH0CE0_count, CH0CE1_count, CH1CE0_count", csv[0]);
                // CH1 CE1 is the fourth table: its good blocks are the points charted above.
                Assert.Equal(points, csv.Skip(1).Count(line => line.Split(',')[4].Trim() != "bad block"));

                // Channel 9 makes the job log a failure.
                Function_5008.Nvme_List_Erase_Count(drive, 9, 0, form);
                Assert.Equal("List Erase Count Fail", Bench.Log(form).Last());
            }
        }

        [Fact]
        public void Scan_flash_id_lists_all_64_ces()
        {
            using (main_form form = Bench.Form())
            {
                Function_5008.Nvme_Scan_Falsh_Id(drive, form);
                // All 64 CE slots are listed, labelled from CE 0 upward.
                Assert.Equal(64, Bench.Rows(form.result_grid));
                Assert.StartsWith("98 ", Bench.Cell(form.result_grid, "CE 0"));
            }
        }

        [Fact]
        public void Firmware_download_needs_firmware_mode()
        {
            using (main_form form = Bench.Form())
            {
                string image = Bench.Resource_File("fw_5008.bin", Properties.Resources.fw_5008_15nm_nvme);
                Bench.Firmware_Mode(drive);
                // A successful download ends with the commit log line.
                Function_5008.Nvme_Dlmc(drive, image, form);
                Assert.Equal("Firmware Commit", Bench.Log(form).Last());

                Bench.Boot_Mode(drive);
                Function_5008.Nvme_Dlmc(drive, image, form);
                Assert.Equal("Need Run On FW mode", Bench.Log(form).Last());
                Bench.Firmware_Mode(drive);
            }
        }

        [Fact]
        public void Device_info_variants_derive_capacity_and_wear()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Worked: 8 × 512 × 16 = 65536 MB.
                Function_5008.Nvme_Get_Device_Info(drive, form);
                // 8 CEs of 512 blocks of 16 MB.
                Assert.Equal("65536 MB", Bench.Cell(form.result_grid, "Physical Size"));
                Assert.Equal("TOSHIBA", Bench.Cell(form.result_grid, "Flash Maker"));
                Assert.Equal("TLC_16384", Bench.Cell(form.result_grid, "Flash Type"));
                Assert.Equal("F1 : OK  QC : OK  Self Burn : OK  F1 + Build Bad Table : OK", Bench.Cell(form.result_grid, "Good Card Mark"));
                Assert.StartsWith("E8F", Bench.Cell(form.result_grid, "FW Version"));
                Assert.Equal(15, Bench.Rows(form.result_grid));

                // The K and Sis variants list 13 and 11 rows.
                Function_5008.Nvme_Get_Device_Info_K(drive, form);
                Assert.Equal(13, Bench.Rows(form.result_grid));
                Function_5008.Nvme_Get_Device_Info_Sis(drive, form);
                Assert.Equal(11, Bench.Rows(form.result_grid));
                Assert.NotEqual("Host Write Is 0", Bench.Cell(form.result_grid, "TBW"));
            }
        }

        [Fact]
        public void Smart_variants_show_the_standard_and_vendor_rows()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Read once; the grids must show these same vendor values.
                VENDOR_SMART_5008 smart = Vendor_Smart();
                Function_5008.Nvme_Get_Smart_Standard(drive, form);
                Assert.Equal(25, Bench.Rows(form.result_grid));
                Function_5008.Nvme_Get_Smart_Sis(drive, form);
                Assert.Equal(smart.c1.d2_d3_avg_erase_cnt.ToString(), Bench.Smart(form.result_grid, "User Avg Erase Cnt"));
                Function_5008.Nvme_Get_Smart_K(drive, form);
                // K lists the 25 standard rows plus 11 vendor rows, as the SCSI K variant does.
                Assert.Equal(36, Bench.Rows(form.result_grid));
                Function_5008.Nvme_Get_Smart(drive, form);
                Assert.Equal(smart.c1.tot_later_bb_cnt.ToString(), Bench.Smart(form.result_grid, "tot_later_bb_cnt"));
                // Exactly four rows follow ce31_read_err at the end of the full vendor list.
                Assert.Equal("ce31_read_err", form.result_grid.Rows[Bench.Rows(form.result_grid) - 5].Cells[1].Value);
            }
        }

        [Fact]
        public void Rd_dump_is_read_back_by_rd_parse_into_section_files_and_a_workbook()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Both dumps are saved as rd_dump.bin, so each is copied under its own name into
                // one folder before the next dump overwrites it.
                Directory.CreateDirectory("dumps");
                Function_5008.Nvme_Rd_Dump(drive, form);
                File.Copy("rd_dump.bin", Path.Combine("dumps", "nvme_dump.bin"), true);
                Function_5008.Ahci_Rd_Dump(Bench.Ahci_5008, form);
                File.Copy("rd_dump.bin", Path.Combine("dumps", "ahci_dump.bin"), true);

                // Each dump is parsed into a folder named after its file, created in the working
                // folder: nvme_dump and ahci_dump.
                Function_5008.RD_Parse_Folder_5008(Path.GetFullPath("dumps"), form);
                Assert.Contains("Save Excel 'PCIe_Device_Info_5008.xlsx'", Bench.Log(form));
                byte[] system_info = File.ReadAllBytes(Path.Combine("nvme_dump", "system_info.bin"));
                // Bytes 410 to 412 of the parsed system info hold the start of the firmware
                // revision.
                Assert.Equal("E8F", System.Text.Encoding.ASCII.GetString(system_info, 410, 3));
                Assert.Equal(4096, File.ReadAllBytes(Path.Combine("nvme_dump", "uart.bin")).Length);
                Assert.True(File.Exists(Path.Combine("ahci_dump", "drive.bin")));
                // The AHCI dump has a drive section but no identify controller file.
                Assert.False(File.Exists(Path.Combine("ahci_dump", "id_con.bin")));

                var book = new Microsoft.Office.Interop.Excel.Application().Workbooks.Open(Path.Combine("nvme_dump", "PCIe_Device_Info_5008.xlsx"));
                // Sheet 3 starts with the standard SMART headers and continues with vendor fields;
                // sheet 5 holds the log.
                var smart = (Microsoft.Office.Interop.Excel._Worksheet)book.Worksheets[3];
                Assert.Equal("Critical Warning", smart.Cells[1, 1]);
                Assert.Equal("copy_ecc_err_cnt", smart.Cells[1, 4]);
                var log = (Microsoft.Office.Interop.Excel._Worksheet)book.Worksheets[5];
                Assert.NotNull(log.Cells[1, 1]);
            }
        }

        [Fact]
        public void Rd_parse_refuses_a_5007_dump()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(Bench.Nvme_5007);
                Function_5007.Nvme_Rd_Dump(Bench.Nvme_5007, form);
                File.Copy("rd_dump.bin", "dump_5007.bin", true);
                // The 5007 dump is rejected with a message ending in 5008 Dump bin, before any
                // output folder is made.
                Function_5008.RD_Parse_5008(Path.GetFullPath("dump_5007.bin"), form);
                Assert.EndsWith("5008 Dump bin", Bench.Log(form).Last());
                Assert.False(Directory.Exists("dump_5007"));
            }
        }

        [Fact]
        public void Clear_smart_zeroes_the_vendor_error_counters()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // The later bad block total is read first: clearing SMART zeroes the error
                // counters but keeps this total.
                uint later = Vendor_Smart().c1.tot_later_bb_cnt;
                Function_5008.Nvme_Clear_Smart(drive, form);
                Assert.Equal("Clear SMART Success", Bench.Log(form).Last());
                Assert.Equal(0u, Vendor_Smart().c0.host_tot_uncor_err_cnt);
                Assert.Equal(later, Vendor_Smart().c1.tot_later_bb_cnt);
            }
        }

        [Fact]
        public void A_drive_in_the_wrong_mode_stops_a_job_part_way()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Boot_Mode(drive);
                // In boot mode the system info dump fails, so the job stops and fills no rows.
                Function_5008.Nvme_Get_Device_Info(drive, form);
                Assert.Equal("Dump System Fail", Bench.Log(form).Last());
                Assert.Equal(0, Bench.Rows(form.result_grid));
                Bench.Firmware_Mode(drive);
            }
        }

        [Fact]
        public void Ahci_erase_all_block_loads_the_burner_first()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(Bench.Ahci_5008);
                // The AHCI erase leaves the drive under a burner reporting E8B, so firmware mode
                // is restored afterwards.
                Function_5008.Ahci_Erase_All_Block(Bench.Ahci_5008, 1, form);
                Assert.Equal("Erase All Block Success", Bench.Log(form).Last());
                Assert.Contains("E8B", Bench.Firmware(Bench.Ahci_5008));
                Bench.Firmware_Mode(Bench.Ahci_5008);
            }
        }

        [Fact]
        public void Rma_info_appends_a_record_and_lists_every_item()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // With the file deleted, this run writes the first record, numbered 1, under a
                // header line.
                File.Delete("rma_data_5008.csv");
                Function_5008.Nvme_RMA_Info(drive, form);

                // Eight item rows, Save Log among them, and one CSV record marked Pass.
                Assert.Equal(8, Bench.Rows(form.result_grid));
                Assert.Equal("PASS", Bench.Cell(form.result_grid, "Save Log"));
                string[] csv = File.ReadAllLines("rma_data_5008.csv");
                Assert.Equal(2, csv.Length);
                Assert.StartsWith("RMA No., Model Name", csv[0]);
                Assert.StartsWith("1, ", csv[1]);
                Assert.Contains(", Pass, ", csv[1]);
                Bench.Firmware_Mode(drive);
            }
        }
    }
}
