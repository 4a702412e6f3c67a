/*
 * Drives the Function_5007 jobs on the NVMe 5007 drive and checks their output against state read
 * straight from the drive through Command dumps: vendor SMART, the info block and identify data.
 * Vendor_Smart re-reads the drive on each call, so a test can take a value before a job and
 * compare it afterwards. Most tests first put the drive in firmware mode. Those whose job loads a
 * burner or needs boot mode put the drive back in firmware mode at the end, so later tests find it
 * there.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace fae_tool.Tests
{
    /// <summary>
    /// The 5007 menu's jobs, on the NVMe 5007 drive of the default bench.
    /// </summary>
    public class Jobs5007Tests
    {
        const byte drive = Bench.Nvme_5007;

        /// <summary>
        /// Fails the test at once if the dump command reports failure, instead of parsing an
        /// unfilled buffer.
        /// </summary>
        static VENDOR_SMART_5007 Vendor_Smart()
        {
            byte[] buffer = new byte[4096];
            Assert.True(Command.Nvme_Dump_Vendor_Smart_5007(drive, buffer));
            return Common.Byte_To_Struct<VENDOR_SMART_5007>(buffer);
        }

        [Fact]
        public void Device_info_decodes_the_system_info()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Worked: 4 × 1010 × 8 = 32320 MB, which the job reports as 32768 MB.
                Function_5007.Nvme_Get_Device_Info(drive, form);
                // 4 CEs of 1010 blocks of 8 MB snap to 32 GB.
                Assert.Equal("32768 MB", Bench.Cell(form.result_grid, "Physical Size"));
                Assert.Equal("Toshiba", Bench.Cell(form.result_grid, "Flash Maker"));
                Assert.Equal("TLC_16K", Bench.Cell(form.result_grid, "Flash Type"));
                Assert.Equal("4", Bench.Cell(form.result_grid, "CE Number"));
            }
        }

        [Fact]
        public void Scan_flash_id_lists_the_populated_ces()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                Function_5007.Nvme_Scan_Falsh_Id(drive, form);
                Assert.Equal(4, Bench.Rows(form.result_grid));
                // Cells keyed by channel and CE hold the space-separated ID bytes.
                Assert.StartsWith("98 ", Bench.Cell(form.result_grid, "CH1 CE1"));
            }
        }

        [Fact]
        public void Flash_test_runs_under_the_given_burner_and_reports_the_verdict()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                string serial = new List_Device().Get_Serial_Number(0);
                // The job writes a log named after the drive's serial, so any old one is deleted
                // first.
                File.Delete(serial + ".log");
                byte[] info_before = new byte[1024], info_after = new byte[1024];
                Assert.True(Command.Nvme_Dump_Infoblock_5007(drive, info_before));
                // The bundled firmware image is written out as the burner file the job runs under.
                Function_5007.Nvme_Flash_Test(drive, Bench.Resource_File("burner_5007.bin", Properties.Resources.fw_5007), form);

                Assert.Equal("Test Result Success", Bench.Cell(form.result_grid, serial));
                string[] log = File.ReadAllLines(serial + ".log");
                Assert.Contains("Progress 100%", log);
                // Four physical-channel lines, matching the four CEs device info reports, with the
                // verdict as the last line.
                Assert.Equal(4, log.Count(line => line.StartsWith("(Phy CH")));
                Assert.Equal("Test Result Success", log.Last());
                Assert.Contains("E7F", Bench.Firmware(drive));
                // The drive keeps its own info block, with chg_set bit 0 and the flash clock set.
                Assert.True(Command.Nvme_Dump_Infoblock_5007(drive, info_after));
                // Apart from these two bytes the block must match byte for byte, so the job may
                // change no other field.
                info_before[0] |= 0x1;
                info_before[1] = 2;
                Assert.Equal(info_before, info_after);
            }
        }

        [Fact]
        public void Erase_all_block_loads_the_burner_and_raises_the_erase_counts()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // Taken before the erase so the total device erase count can be shown to rise.
                uint before = Vendor_Smart().TotDevEraseCnt;
                Function_5007.Nvme_Erase_All_Block(drive, form);
                Assert.Equal("Erase All Block Success", Bench.Log(form).Last());
                Assert.Contains("E7B", Bench.Firmware(drive));
                Assert.True(Vendor_Smart().TotDevEraseCnt > before);
                // Leaves the burner, which reports E7B, for firmware mode.
                Bench.Firmware_Mode(drive);
            }
        }

        [Fact]
        public void Scan_bad_block_counts_agree_with_the_smart_totals()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                VENDOR_SMART_5007 smart = Vendor_Smart();
                Function_5007.Nvme_Scan_Bad_Block(drive, form);
                Assert.Equal(4, Bench.Rows(form.result_grid));
                // Column 1 of each CE row holds a boxed uint, and the unboxing cast throws if the
                // job stored any other type.
                uint total = 0;
                foreach (DataGridViewRow row in form.result_grid.Rows)
                    if (!row.IsNewRow)
                        total += (uint)row.Cells[1].Value;
                // The four per-CE counts must add up to the early plus later bad blocks from
                // SMART.
                Assert.Equal(smart.EarlyBadBlockCnt + smart.LaterBadBlockCnt, total);
                Bench.Firmware_Mode(drive);
            }
        }

        [Fact]
        public void Decode_bad_block_writes_one_sheet_per_kind()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                VENDOR_SMART_5007 smart = Vendor_Smart();
                File.Delete("bad_block.xlsx");
                // The job's last line releases the Excel object as COM, which Mono refuses.
                Assert.Throws<ArgumentException>(() => Function_5007.Nvme_Decode_Bad_Block(drive, form));
                // The file is saved and logged before the release that throws.
                Assert.Equal("Create Excel Success", Bench.Log(form).Last());

                Microsoft.Office.Interop.Excel.Workbook book = new Microsoft.Office.Interop.Excel.Application().Workbooks.Open("bad_block.xlsx");
                // Five sheets: all bad blocks first, early ones second, later runtime ones last.
                Assert.Equal(5, book.Worksheets.Count);
                var all = (Microsoft.Office.Interop.Excel._Worksheet)book.Worksheets[1];
                var early = (Microsoft.Office.Interop.Excel._Worksheet)book.Worksheets[2];
                Assert.Equal("All Bad Block", all.Name);
                Assert.Equal("Later Runtime Bad Block", ((Microsoft.Office.Interop.Excel._Worksheet)book.Worksheets[5]).Name);
                Assert.Equal(smart.EarlyBadBlockCnt + smart.LaterBadBlockCnt, (uint)Rows_Of(all));
                Assert.Equal(smart.EarlyBadBlockCnt, (uint)Rows_Of(early));
                Assert.Equal("0x80", early.Cells[2, 4]);
            }
        }

        /// <summary>
        /// Counts the filled rows below the header by walking column 1 from row 2 until it meets a
        /// null cell. With rows 2 to 5 filled and row 6 null, it returns 6 - 2 = 4.
        /// </summary>
        static int Rows_Of(Microsoft.Office.Interop.Excel._Worksheet sheet)
        {
            int row = 2;
            while (sheet.Cells[row, 1] != null)
                row++;
            return row - 2;
        }

        [Fact]
        public void Smart_shows_the_standard_and_vendor_rows()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                // 25 standard rows; the vendor variant adds 20 more.
                Function_5007.Nvme_Get_Smart_Standard(drive, form);
                Assert.Equal(25, Bench.Rows(form.result_grid));

                Function_5007.Nvme_Get_Smart(drive, form);
                Assert.Equal(25 + 20, Bench.Rows(form.result_grid));
                Assert.Equal(Vendor_Smart().EarlyBadBlockCnt.ToString(), Bench.Smart(form.result_grid, "Early Bad Block Cnt"));
            }
        }

        [Fact]
        public void Rd_dump_packs_every_section_into_an_encrypted_file()
        {
            using (main_form form = Bench.Form())
            {
                // The dump is taken in boot mode, and the identify section then reports E7B.
                Bench.Boot_Mode(drive);
                File.Delete("rd_dump.bin");
                Function_5007.Nvme_Rd_Dump(drive, form);

                byte[] file = File.ReadAllBytes("rd_dump.bin");
                byte[] data = new byte[file.Length];
                // The file is stored encrypted. The test gets the readable header back by running
                // the file through Encrypt_Data again.
                Command.Encrypt_Data(file, data, (uint)file.Length);
                DUMP_HEADER header = Common.Byte_To_Struct<DUMP_HEADER>(data);
                Assert.Equal(5007u, header.controller_id);
                // Two channels of two CEs, 1024 blocks each after rounding.
                Assert.Equal(4096u, header.dbt_size);
                // That is 2 × 2 × 1024 = 4096 for the size above.
                Assert.Equal(26112u, header.dbt_offset);
                Assert.Equal(65536u, header.drive_size);
                // The drive section comes last and ends exactly at the end of the file.
                Assert.Equal(header.drive_offset + header.drive_size, (uint)file.Length);
                Assert.Equal("E7B", new string(Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(data.Skip((int)header.identify_controller_offset).ToArray()).FR).Substring(0, 3));
                Bench.Firmware_Mode(drive);
            }
        }

        [Fact]
        public void Clear_smart_zeroes_the_vendor_error_counters_in_firmware_mode_only()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Boot_Mode(drive);
                // In boot mode the job only logs that it needs firmware mode.
                Function_5007.Nvme_Clear_Smart(drive, form);
                Assert.Equal("Need Run On FW mode", Bench.Log(form).Last());

                Bench.Firmware_Mode(drive);
                Function_5007.Nvme_Clear_Smart(drive, form);
                Assert.Equal("Clear SMART Success", Bench.Log(form).Last());
                Assert.Equal(0u, Vendor_Smart().UNCError);
            }
        }

        [Fact]
        public void Lba_to_pca_finds_the_physical_address_within_the_namespace()
        {
            using (main_form form = Bench.Form())
            {
                Bench.Firmware_Mode(drive);
                Function_5007.Nvme_Lba_to_Pca(drive, 0x1000, form);
                // 0x1000 lies inside the namespace, so an address is logged.
                Assert.StartsWith("Physical Cluster Address : 0x", Bench.Log(form).Last());

                // 62500000 sectors: the last LBA is 0x3B9AC9F.
                Function_5007.Nvme_Lba_to_Pca(drive, 62500000, form);
                // 62500000 is 0x3B9ACA0, one past the last LBA; the bound is printed as eight hex
                // digits.
                Assert.Equal("LBA Out Of Range(0x0 ~ 0x03B9AC9F)", Bench.Log(form).Last());
            }
        }

        [Fact]
        public void Infoblock_crc_packs_little_endian_words()
        {
            byte[] block = new byte[1024];
            // Bytes follow i × 7 truncated to a byte. For example, i = 40 gives 280, stored as 24,
            // so the words are not all alike.
            for (int i = 0; i < block.Length; i++)
                block[i] = (byte)(i * 7);
            uint crc = Function_5007.Get_Infoblock_Crc(block);

            // The 5008 rule chains the same words sector by sector, so both agree on 1024 bytes.
            Assert.Equal(crc, Function_5008.Get_Infoblock_Crc(block));
            // Flipping one bit of the last byte must change the CRC, so the final word is covered.
            block[1023] ^= 1;
            Assert.NotEqual(crc, Function_5007.Get_Infoblock_Crc(block));
        }
    }
}
