/*
 * Runs diagnostic, test and maintenance operations against one SSD controller family over NVMe,
 * AHCI and SCSI commands, reporting every step on the main form's status line and showing results
 * in its grid or chart. Many methods first dump the 4096-byte system info block, whose out_size
 * sector counts (times 512) size the later infoblock, drive log and erase-count reads. Register,
 * SRAM and RMA runs first load a burner through Nvme_Isp_Burner, which moves the device from
 * running mode 1 to mode 2. Dump methods pack tables behind a 512-byte DUMP_HEADER, encrypt them
 * and save the result; RD_Parse_5008 unpacks such files into section files and a workbook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Excel = Microsoft.Office.Interop.Excel;

namespace fae_tool
{
    /// <summary>
    /// Holds only static methods and no fields, so every call works only on its arguments, on
    /// device replies and on files in the current directory.
    /// </summary>
    class Function_5008
    {
        /// <summary>
        /// Rewrites the model number stored in the device infoblock. It dumps system info to learn
        /// the infoblock size, dumps the infoblock, edits it, recomputes its CRC and writes the
        /// whole block back. A failed dump or an over-long value stops the method before anything
        /// is written to the device.
        /// </summary>
        public static void Nvme_Modify_Info(byte device, String value, main_form form)
        {
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            INFOBLOCK_5008 infoblock = new INFOBLOCK_5008();

            form.Update_Info("Dump System Info");
            byte[] rd_system_info = new byte[4096];
            // System info is read first because the infoblock length is not fixed. It is
            // out_size.dump_system_table_info_block sectors of 512 bytes, so 8 sectors give a
            // 4096-byte buffer.
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            // The raw 4096 bytes are decoded into the struct only to read out_size; nothing else
            // from system info is used here.
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
            uint table_info_block_size = system_info.out_size.dump_system_table_info_block * 512;
            byte[] rd_infoblock = new byte[table_info_block_size];
             form.Update_Info("Dump Infoblock");
            if (Command.Nvme_Dump_Infoblock_5008(device, table_info_block_size, rd_infoblock)==false)
            {
                form.Update_Info("Dump Infoblock Fail");
                return;
            }
            infoblock = Common.Byte_To_Struct<INFOBLOCK_5008>(rd_infoblock);
            // Bit 0x40 of enable1_info.config is set along with the model number change. The OR
            // keeps all other config bits as they were.
            infoblock.enable1_info.config |= 0x40;
            // All 40 model-number bytes are first filled with ASCII spaces, so a shorter value
            // ends up space-padded instead of keeping the tail of the old name. For example, "ABC"
            // leaves bytes 3 to 39 as 0x20.
            for(int i=0;i<40;i++)
                infoblock.host_info.model_num[i]=0x20;
            // Encoding.ASCII yields one byte per char and turns non-ASCII chars into '?'. So
            // s1.Length equals value.Length, and the copy loop stays in bounds once the length
            // check passes.
            byte[] s1 = System.Text.Encoding.ASCII.GetBytes(value);
            // The check comes after the in-memory padding but before any device write, so a value
            // of 41 or more chars leaves the device untouched.
            if (value.Length > 40)
            {
                form.Update_Info("MN Max Length 40");
                return;
            }
            for (int i = 0; i < value.Length; i++)
                infoblock.host_info.model_num[i] = s1[i];
            // The CRC field is zeroed before serializing, so the checksum covers the block with
            // zero in its own slot; the real CRC is then stored and the struct serialized again.
            // Both copies take table_info_block_size bytes from Struct_To_Byte, so the struct must
            // serialize to at least that many bytes.
            infoblock.rsvd_crc = 0;
            Array.Copy(Common.Struct_To_Byte<INFOBLOCK_5008>(infoblock), 0, rd_infoblock, 0, table_info_block_size);
            // rd_infoblock now holds the edited struct bytes with rsvd_crc equal to 0, which is
            // the input Get_Infoblock_Crc expects here.
            UInt32 crc = Get_Infoblock_Crc(rd_infoblock);
            infoblock.rsvd_crc = crc;
            Array.Copy(Common.Struct_To_Byte<INFOBLOCK_5008>(infoblock), 0, rd_infoblock, 0, table_info_block_size);
            form.Update_Info("Write Infoblock");
            // A failed write is only reported; there is no retry and no read-back of the written
            // block.
            if (Command.Nvme_Write_Info_Block_5008(device, rd_infoblock) == false)
                form.Update_Info("Write Infoblock Fail");     
        }
        /// <summary>
        /// Computes the infoblock checksum by cutting the buffer into 512-byte sectors, turning
        /// each into 128 little-endian 32-bit words and chaining Command.Calculate_Crc across
        /// sectors. The running value seeds each call, starting from 0. Bytes after the last whole
        /// sector are ignored, and a buffer shorter than 512 bytes returns 0 without any call. For
        /// example, 1024 bytes give two calls, the second seeded by the first result.
        /// </summary>
        public static UInt32 Get_Infoblock_Crc(byte[] infoblock)
        {
            // The word buffer is reused for every sector. A 512-byte sector yields exactly 128
            // words, so every slot is overwritten on each pass.
            UInt32[] data = new UInt32[128];
            UInt32 ptr_crc;
            UInt32 crc = 0;
            for (int i = 0; i < infoblock.Length/512; i++)
            {
                ptr_crc = (UInt32)i*512;
                for (int j = 0; j < 512; j += 4) {
                    // Bytes are assembled little-endian: bytes 01 02 03 04 at offset j become the
                    // word 0x04030201.
                    UInt32 data_32 = ((UInt32)(infoblock[ptr_crc+j+3]) << 24) | ((UInt32)(infoblock[ptr_crc+j+2]) << 16) | ((UInt32)(infoblock[ptr_crc+j+1]) << 8) | (infoblock[ptr_crc+j]);
                    data[j/4] = data_32;
                }
                // The word count is fixed at 128, matching one full sector per call.
                crc = Command.Calculate_Crc(data, 128, crc);
            }
            return crc;
        }
        /// <summary>
        /// Writes a pattern to controller registers in 4-byte steps from start_address to
        /// end_address inclusive, reads each register back and stops at the first mismatch. Both
        /// addresses must lie in 0x60000000..0x70000000, with end not below start. The burner is
        /// loaded before the loop, so the device is left in burner mode.
        /// </summary>
        public static void Nvme_Register_Test(byte device, int pattern_mode, UInt32 start_address, UInt32 end_address, main_form form)
        {
            // Only the first 4 bytes of each 512-byte buffer take part in a register write or
            // compare.
            byte[] data = new byte[512];
            byte[] read_data = new byte[512];
            if (start_address < 0x60000000 || start_address > 0x70000000)
            {
                form.Update_Info("Address Range 0x60000000 ~ 0x70000000");
                return;
            }
            if (end_address < start_address || end_address > 0x70000000)
            {
                form.Update_Info("Address Range 0x60000000 ~ 0x70000000");
                return;
            }
            // The status line echoes the accepted range as eight-digit hex.
            form.Update_Info("Address : 0x" + start_address.ToString("X8") +"~"+ end_address.ToString("X8"));
            // Pattern modes are 0 random, 1 all zero, 2 all 0xFF, 3 alternating 0x00/0xFF and 4
            // alternating 0x55/0xAA. Any other mode leaves data as the zero bytes of the new array
            // and prints no pattern line.
            if (pattern_mode == 0)
            {
                form.Update_Info("Pattern : Random");
                Random ran = new Random();
                for (int i = 0; i < 512; i++)
                {
                    // Random.Next treats its upper bound as exclusive, so random bytes fall in
                    // 0..254. A new unseeded Random is created on each call.
                    data[i] = (byte)ran.Next(0, 255);
                }
            }
            else if (pattern_mode == 1)
            {
                form.Update_Info("Pattern : 0000");
                for (int i = 0; i < 512; i++)
                {
                    data[i] = 0;
                }
            }
            else if (pattern_mode == 2)
            {
                form.Update_Info("Pattern : FFFF");
                for (int i = 0; i < 512; i++)
                {
                    data[i] = 0xFF;
                }
            }
            else if (pattern_mode == 3)
            {
                form.Update_Info("Pattern : 00FF");
                // Modes 3 and 4 fill byte pairs, so 256 iterations cover all 512 bytes; even
                // offsets get the first value and odd offsets the second.
                for (int i = 0; i < 256; i++)
                {
                    data[i * 2] = 0;
                    data[i * 2 + 1] = 255;
                }
            }
            else if (pattern_mode == 4)
            {
                form.Update_Info("Pattern : 55AA");
                for (int i = 0; i < 256; i++)
                {
                    data[i * 2] = 85;
                    data[i * 2 + 1] = 170;
                }
            }
           
            form.Update_Info("Load Burner");
            // The string overload with an empty path chooses the burner image from embedded
            // resources by flash type. A false result means that overload has already shown its
            // own failure message.
            if (Nvme_Isp_Burner(device, "", 3000, form)==false)
                return;
            // The loop is inclusive, so (end - start) / 4 + 1 registers are tested. For example,
            // 0x60000000 to 0x60000010 tests 5 registers at offsets 0, 4, 8, 0xC and 0x10. An end
            // that is not 4-aligned is rounded down to the last whole step.
            for (int i = 0; i <= (end_address - start_address) / 4; i++)
            {
                form.Update_Info("Register Test Address : 0x" + (start_address + (i*4)).ToString("X8"));
                // Write and read failures are only reported, and the compare still runs. A failed
                // read is therefore usually followed by a compare failure against stale read_data
                // bytes.
                if (Command.Nvme_Direct_Write_Register_5008(device, (UInt32)(start_address + (i * 4)), 4, data) == false)
                    form.Update_Info("Write SRAM Fail");

                if (Command.Nvme_Direct_Read_Register_5008(device, (UInt32)(start_address + (i * 4)), 4, read_data) == false)
                    form.Update_Info("Read SRAM Fail");

                for (int j = 0; j < 4; j++)
                {
                    // The message gives the byte index within the 4-byte word and the value read
                    // back. The address is in the status line printed just before it.
                    if (data[j]!=read_data[j])
                    {
                        form.Update_Info("Compare Fail index:" + j +"data : 0x"+read_data[j].ToString("X2"));
                        return;
                    }
                } 
            }
            // Reached only when every register in the range compared equal.
            form.Update_Info("Test Success");
        }
        /// <summary>
        /// Follows the flow of Nvme_Register_Test but on SRAM offsets 0..0x17BE00, in 512-byte
        /// chunks that are compared whole. The last chunk starts at or below end_address and covers
        /// 512 bytes, so it can reach up to 511 bytes past end_address.
        /// </summary>
        public static void Nvme_Sram_Test(byte device, int pattern_mode, UInt32 start_address, UInt32 end_address, main_form form)
        {
            byte[] data = new byte[512];
            byte[] read_data = new byte[512];
            // Both bounds are checked against the same upper limit; the end must also not lie
            // below the start.
            if (start_address < 0 || start_address > 0x17BE00) 
            {
                form.Update_Info("Address Range 0 ~ 0x17BE00");
                return;
            }
            if (end_address < start_address || end_address > 0x17BE00)
            {
                form.Update_Info("Address Range 0 ~ 0x17BE00");
                return;
            }
            form.Update_Info("Address : 0x" + start_address.ToString("X8") + "~" + end_address.ToString("X8"));
            if (pattern_mode == 0)
            {
                form.Update_Info("Pattern : Random");
                Random ran = new Random();
                for (int i = 0; i < 512; i++)
                {
                    data[i] = (byte)ran.Next(0, 255);
                }
            }
            else if (pattern_mode == 1)
            {
                form.Update_Info("Pattern : 0000");
                for (int i = 0; i < 512; i++)
                {
                    data[i] = 0;
                }
            }
            else if (pattern_mode == 2)
            {
                form.Update_Info("Pattern : FFFF");
                for (int i = 0; i < 512; i++)
                {
                    data[i] = 0xFF;
                }
            }
            else if (pattern_mode == 3)
            {
                form.Update_Info("Pattern : 00FF");
                for (int i = 0; i < 256; i++)
                {
                    data[i * 2] = 0;
                    data[i * 2 + 1] = 255;
                }
            }
            else if (pattern_mode == 4)
            {
                form.Update_Info("Pattern : 55AA");
                for (int i = 0; i < 256; i++)
                {
                    data[i * 2] = 85;
                    data[i * 2 + 1] = 170;
                }

            }
            form.Update_Info("Load Burner");
            if (Nvme_Isp_Burner(device, "", 3000, form) == false)
                return;

            // The chunk count is inclusive: (end - start) / 512 + 1. For example, start 0 and end
            // 0x400 give chunks at 0, 0x200 and 0x400, and the last one covers 0x400..0x5FF.
            for (int i = 0; i <= (end_address - start_address) / 512; i++)
            {
                form.Update_Info("SRAM Test Address : 0x" + (start_address + (i * 512)).ToString("X8"));
                // Every chunk is written with the same 512-byte pattern. Failures are reported and
                // the loop still goes on to the compare.
                if (Command.Nvme_Direct_Write_Sram_5008(device, (UInt32)(start_address + (i * 512)), 512, data) == false)
                    form.Update_Info("Write SRAM Fail");

                if (Command.Nvme_Direct_Read_Sram_5008(device, (UInt32)(start_address + (i * 512)), 512, read_data) == false)
                    form.Update_Info("Read SRAM Fail");

                // All 512 bytes are compared; the first differing byte ends the test with its
                // index and read value.
                for (int j = 0; j < 512; j++)
                {
                    if (data[j]!=read_data[j])
                    {
                        form.Update_Info("Compare Fail index:" + j +"data : 0x"+read_data[j].ToString("X2"));
                        return;
                    }
                } 
            }
            form.Update_Info("Test Succcess");
        }
        /// <summary>
        /// Reads two fixed SRAM addresses and loads no burner first. The 512 bytes at 0x4A108000
        /// must start with one of two six-byte signatures. Then byte 4 of the block at 0x4A107000
        /// decides the result: zero shows Pass, any other value shows Fail.
        /// </summary>
        public static void Nvme_Sram_Verify(byte device,main_form form)
        {
            byte[] read_data = new byte[512];
            form.Update_Info("Check Fatal Error");
            if (Command.Nvme_Direct_Read_Sram_5008(device, 0x4A108000, 512, read_data) == false)
            {
                form.Update_Info("Check Fatal Command Fail");
                return;
            }
            // The empty statements after the first two conditions make a match fall through to the
            // second read. Only a buffer matching neither signature returns early with "Unknown".
            if (read_data[0] == 0x50 && read_data[1] == 0x68 && read_data[2] == 0x49 && read_data[3] == 0x73 && read_data[4] == 0x4F && read_data[5] == 0x6E);
            else if (read_data[0] == 0x4C && read_data[1] == 0x69 && read_data[2] == 0x74 && read_data[3] == 0x65 && read_data[4] == 0x4F && read_data[5] == 0x6E);
            else
            {
                form.Update_Info("Verify : Unknown");
                return;
            }

            // read_data is reused, so this read replaces the signature block before byte 4 is
            // tested.
            if (Command.Nvme_Direct_Read_Sram_5008(device, 0x4A107000, 512, read_data) == false)
            {
                form.Update_Info("Check Fatal Command Fail");
                return;
            }
            if (read_data[4] == 0x00)
                form.Update_Info("Verify : Pass");
            else
                form.Update_Info("Verify : Fail");
        }
        /// <summary>
        /// Loads and starts a burner from an in-memory image. all_bin must begin with a 512-byte
        /// BIN_HEADER_5008 followed by the burner bytes. The device must be in running mode 1; it
        /// is then programmed, jumped into, given sleep milliseconds to self-test, and must finally
        /// report mode 2. On failure it returns false after printing the failing step.
        /// </summary>
        public static bool Nvme_Isp_Burner(byte device, byte[] all_bin, int sleep, main_form form)
        {
            UInt32 burner_bin_addr;
            UInt32 burner_bin_size;

            byte[] header = new byte[512];
            BIN_HEADER_5008 bin_header = new BIN_HEADER_5008();

            // The jump is skipped when the device is already in mode 1. After a jump, the mode is
            // read again through the 5007 helper and must be 1.
            if (Function_Common.Nvme_Get_Running_Mode_5008(device) != 1) 
            {
                form.Update_Info("Jump To Boot");
                if (Command.Nvme_Isp_Jump_Boot_5008(device) == false)
                {
                    form.Update_Info("Jump To Boot Fail");
                    return false;
                }
                form.Update_Info("Check Boot Mode");
                if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 1)
                {
                    form.Update_Info("Need Run On Boot Mode");
                    return false;
                }
            }

            // all_bin must hold at least 512 bytes, or Array.Copy throws before any device command
            // is sent.
            Array.Copy(all_bin, 0, header, 0, 512);
            bin_header = Common.Byte_To_Struct<BIN_HEADER_5008>(header);

            burner_bin_addr = 512;
            // The size field is stored in the other byte order, so it is swapped before use as a
            // length. all_bin must hold 512 bytes plus that many, or the next copy throws.
            burner_bin_size = Common.Endian_Swap(bin_header.burner_bin_size);

            byte[] burner_bin = new byte[burner_bin_size];
            // The burner bytes start right after the 512-byte header; the header itself is not
            // programmed.
            Array.Copy(all_bin, burner_bin_addr, burner_bin, 0, burner_bin_size);

            form.Update_Info("Program Burner");
            if (Command.Nvme_Isp_Program_Burner_5007(device, 1, burner_bin_size, burner_bin) == false)
            {
                form.Update_Info("Isp Program Burner Fail");
                return false;
            }
            form.Update_Info("Jump to Burner");
            if (Command.Nvme_Isp_Jump_Fw_5007(device) == false)
            {
                form.Update_Info("Jump to Burner Fail");
                return false;
            }
            // The message shows the wait in whole seconds: 3000 gives 3 and 300000 gives 300.
            form.Update_Info("Burner Self Test " + (sleep / 1000) +" Seconds");
            // Blocks the calling thread for the full wait before the device is queried again.
            System.Threading.Thread.Sleep(sleep);
            byte[] rd_system_info = new byte[4096];
            form.Update_Info("Dump System Info");
            // A failed dump is only reported. The mode check that follows decides success, and the
            // buffer is not read afterwards.
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Info Fail");
            }
            form.Update_Info("Check Burner Mode");
            // Mode 2 is the only running mode accepted after the jump.
            if (Function_Common.Nvme_Get_Running_Mode_5008(device) != 2)
            {
                form.Update_Info("Need Run On Burner Mode");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Picks the burner image and hands it to the byte-array overload. A non-empty file_path is
        /// read whole from disk, and File.ReadAllBytes throws on a missing file without a catch
        /// here. An empty path enters mode 1, scans flash IDs and selects one of two embedded
        /// images for flash type 1 or 3. The inner call is given a fixed 3000 ms wait, whatever
        /// sleep was passed.
        /// </summary>
        public static bool Nvme_Isp_Burner(byte device, string file_path, int sleep, main_form form)
        {
            byte[] binary;
            byte[] flash_id = new byte[1024];
            if (file_path !="")
                binary = System.IO.File.ReadAllBytes(file_path);
            else
            {
                // Mode 1 is set up here so the flash-ID scan runs in it, and the inner overload
                // then normally skips its own jump.
                if (Function_Common.Nvme_Get_Running_Mode_5008(device) != 1)
                {
                    form.Update_Info("Jump To Boot");
                    if (Command.Nvme_Isp_Jump_Boot_5008(device) == false)
                    {
                        form.Update_Info("Jump To Boot Fail");
                        return false;
                    }
                    form.Update_Info("Check Boot Mode");
                    if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 1)
                    {
                        form.Update_Info("Need Run On Boot Mode");
                        return false;
                    }
                }
                form.Update_Info("Scan Flash ID");
                // The 1024-byte buffer receives all flash IDs, and Get_Flash_Type classifies it as
                // a whole.
                if (Command.Nvme_Scan_All_Flash_Id_5007(device, flash_id) == false)
                {
                    form.Update_Info("Scan Flash ID Fail");
                    return false;
                }
                // Get_Flash_Type may run twice on the same buffer. Any type other than 1 or 3 has
                // no image and ends with false.
                if (Function_Common.Get_Flash_Type(flash_id) == 1)
                    binary = fae_tool.Properties.Resources.fw_5008_bisc2_nvme;
                else if (Function_Common.Get_Flash_Type(flash_id) == 3)
                    binary = fae_tool.Properties.Resources.fw_5008_15nm_nvme;
                else 
                {
                    form.Update_Info("Flash ID Not Match");
                    return false;
                }
            }
               
            if (Nvme_Isp_Burner(device, binary, 3000,form) == false)
                return false;   
            return true;
        }
        /// <summary>
        /// Loads the burner through Function_Common.Ahci_Load_Burner_5008, then issues the
        /// erase-all command, passing the caller's mode byte unchanged. It stops at the first
        /// failure; the loader prints its own messages.
        /// </summary>
        public static void Ahci_Erase_All_Block(byte device, byte mode, main_form form)
        {
            form.Update_Info("Load Burner");
            if (Function_Common.Ahci_Load_Burner_5008(device, form) == false)
                return;
            form.Update_Info("Load Burner Success");
            form.Update_Info("Erase All Block");
            if (Command.Ahci_Erase_All_Block_5008(device, mode) == false)
            {
                form.Update_Info("Erase All Block Fail");
                return;
            }
            form.Update_Info("Erase All Block Success");
        }
        /// <summary>
        /// Builds an AHCI dump. System info, infoblock, vendor SMART and drive log are read in that
        /// order, placed behind a DUMP_HEADER, encrypted and saved as rd_dump.bin in the current
        /// directory. Sections this path does not read get size and offset 0, which RD_Parse_5008
        /// treats as absent. Any failed read stops before a file is written.
        /// </summary>
        public static void Ahci_Rd_Dump(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            DUMP_HEADER dump_header = new DUMP_HEADER();

            form.Update_Info("Dump System Info");
            if (Command.Ahci_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Info Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
            // Both variable-length sections take their sizes from system info sector counts, so
            // system info has to be read first.
            uint table_info_block_size = system_info.out_size.dump_system_table_info_block * 512;
            byte[] rd_infoblock = new byte[table_info_block_size];
            form.Update_Info("Dump Infoblock");
            if (Command.Ahci_Dump_Infoblock_5008(device, table_info_block_size, rd_infoblock) == false)
            {
                form.Update_Info("Dump Infoblock Fail");
                return;
            }
            form.Update_Info("Dump Vendor SMART");
            if (Command.Ahci_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            // Drive log size is dump_system_table_drive_log sectors times 512, the same scheme as
            // the infoblock.
            uint drive_log_size = system_info.out_size.dump_system_table_drive_log * 512;
            byte[] drive_log = new byte[drive_log_size];
            form.Update_Info("Dump Drive Log");
            if (Command.Ahci_Dump_Drive_Log_5008(device, drive_log_size, drive_log) == false)
            {
                form.Update_Info("Dump Drive Log Fail");
                return;
            }
           
            // Layout: the header at 0 (512 bytes), the infoblock at 512, vendor SMART next, then
            // system info, with the drive log last. With a 4096-byte infoblock, vendor SMART
            // starts at 4608, system info at 8704 and the drive log at 12800. The total is 12800
            // plus the drive log size.
            dump_header.infoblock_size = table_info_block_size;
            dump_header.infoblock_offset = 512;
            dump_header.standard_smart_size = 0;
            dump_header.standard_smart_offset = 0;
            dump_header.vendor_smart_size = 4096;
            dump_header.vendor_smart_offset = 512 + table_info_block_size;
            dump_header.system_info_size = 4096;
            dump_header.system_info_offset = 512 + table_info_block_size + 4096;
            dump_header.identify_controller_size = 0;
            dump_header.identify_controller_offset = 0;
            dump_header.identify_namespace_size = 0;
            dump_header.identify_namespace_offset = 0;
            dump_header.dbt_size = 0;
            dump_header.dbt_offset = 0;
            dump_header.error_information_size = 0;
            dump_header.error_information_offset = 0;
            dump_header.variable_table_size = 0;
            dump_header.variable_table_offset = 0;
            dump_header.drive_size = drive_log_size;
            dump_header.drive_offset = 512 + table_info_block_size + 4096*2;
            dump_header.uart_log_size = 0;
            dump_header.uart_log_offset =0;
            // RD_Parse_5008 rejects any file whose header controller_id is not 5008.
            dump_header.controller_id = 5008;
            // The buffer length equals the drive log offset plus its size, so the last section
            // ends exactly at the buffer's end.
            byte[] all_data = new byte[512 + table_info_block_size + 4096 * 2 + drive_log_size];
            byte[] data = new byte[512 + table_info_block_size + 4096 * 2 + drive_log_size];
            // Only the first 512 bytes of the serialized header are copied, because the infoblock
            // starts at offset 512.
            Array.Copy(Common.Struct_To_Byte<DUMP_HEADER>(dump_header), 0, all_data, 0, 512);
            Array.Copy(rd_infoblock, 0, all_data, dump_header.infoblock_offset, dump_header.infoblock_size);
            Array.Copy(rd_vendor_smart, 0, all_data, dump_header.vendor_smart_offset, dump_header.vendor_smart_size);
            Array.Copy(rd_system_info, 0, all_data, dump_header.system_info_offset, dump_header.system_info_size);
            Array.Copy(drive_log, 0, all_data, dump_header.drive_offset, dump_header.drive_size);
            form.Update_Info("Encrypt Data");
            // Output goes to a second buffer of the same length, and all_data stays unencrypted in
            // memory.
            if (Command.Encrypt_Data(all_data, data, 512 + table_info_block_size + 4096 * 2 + drive_log_size) == false)
            {
                form.Update_Info("Encrypt Data Fail");
                return;
            }
            form.Update_Info("Save Bin 'rd_dump.bin'");
            // The fixed file name in the current directory is shared with Nvme_Rd_Dump and
            // Nvme_RMA_Info.
            if (Common.Byte_To_File("rd_dump.bin", data) == false)
                form.Update_Info("Save Bin Fail");
        }
        /// <summary>
        /// Reads the bad block list and shows one summary row per enabled chip enable in the grid.
        /// It also writes bad_block.csv, with each summary followed by its bad blocks. The reply
        /// holds a 512-byte area of 8-byte per-CE summaries, then one 4-byte entry per bad block.
        /// The entry count is the sum of the early and later totals from system info.
        /// </summary>
        public static void Nvme_List_Bad_Block(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            Int32 bad_blk_count = 0;
            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Info Fail");
                return;
            }

            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
            bad_blk_count = system_info.system_sta_log.total_early_bad_block_count+ system_info.system_sta_log.total_later_bad_block_count;

            // The reply size is the 512-byte summary area plus 4 bytes per bad block, rounded up
            // to whole 512-byte sectors. For example, 100 blocks give 912 bytes, rounded to 1024;
            // 128 blocks give exactly 1024, which is kept.
            uint list_bad_block_size = (UInt32)(bad_blk_count * 4 + 512);
            if (list_bad_block_size % 512 != 0)
                list_bad_block_size = (list_bad_block_size / 512 + 1) * 512;

            byte[] rd_list_bad_block = new byte[list_bad_block_size];
            form.Update_Info("List Bad Block");
            if (Command.Nvme_List_Bad_Block_5008(device, list_bad_block_size, rd_list_bad_block) == false)
            {
                form.Update_Info("List Bad Block Fail");
                return;
            }
            form.Update_Info("Decode Bad Block");

            DataGridView grid = form.Get_Grid();
            // The code later sizes these six columns by position, so their order must stay in step
            // with the sizing block at the end.
            grid.Columns.Add("Physical CE", "Physical CE");
            grid.Columns.Add("Logical CE", "Logical CE");
            grid.Columns.Add("Early", "Early");
            grid.Columns.Add("Read", "Read");
            grid.Columns.Add("Program", "Program");
            grid.Columns.Add("Erase", "Erase");

            int ce;
            int i;
            int cnt = 0;
            int early, read, program, erase;
            // Bit n of ce_bit_map marks physical CE n as enabled, and only bits 0..63 are walked.
            UInt64 chip_en = system_info.flash_conf.ce_bit_map;            
            string filePath = "bad_block.csv";
            int index;
            UInt32 record;
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath, false))
                {
                    for (UInt32 physical_ce = 0; physical_ce < 64; physical_ce++)
                    {
                        if (((chip_en >> (Int32)physical_ce) & 0x01) != 0)
                        {
                            // Logical CE is built from the two parts of the physical index: the
                            // quotient by 8 becomes the low part and the remainder times 4 the
                            // high part. Physical 9 gives 1 + 1*4 = 5, and physical 3 gives 0 +
                            // 3*4 = 12.
                            ce = ((Int32)physical_ce / 8) + ((Int32)physical_ce % 8) * 4;
                            
                            // Summary record cnt sits at byte cnt*8 and holds four little-endian
                            // 16-bit counts: early, read, program and erase. cnt counts accepted
                            // records, not physical CEs, so records are packed with no gaps for
                            // disabled CEs. The 512-byte area fits 64 records.
                            early = rd_list_bad_block[cnt * 8] + (rd_list_bad_block[cnt * 8 + 1] << 8);
                            read = rd_list_bad_block[cnt * 8 + 2] + (rd_list_bad_block[cnt * 8 + 3] << 8);
                            program = rd_list_bad_block[cnt * 8 + 4] + (rd_list_bad_block[cnt * 8 + 5] << 8);
                            erase = rd_list_bad_block[cnt * 8 + 6] + (rd_list_bad_block[cnt * 8 + 7] << 8);

                            // An early count of 0xFFFF marks an unused record. It is skipped and
                            // cnt does not advance, so the next enabled CE reads the same record
                            // slot.
                            if (early != 0xFFFF)
                            {
                                grid.Rows.Add(physical_ce, ce, early, read, program, erase);
                                // The column header line is written again before every CE summary,
                                // so the CSV is a series of small blocks rather than one table.
                                writer.WriteLine("Physical CE, Logical CE, Early, Read, Program, Erase");
                                writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + early.ToString() + ", " + read.ToString() + ", " + program.ToString() + ", " + erase.ToString());
                                // Every bad block entry is scanned for each CE. Entry i at 512 +
                                // i*4 holds a 16-bit little-endian block index, then a byte naming
                                // its summary record, then a type byte. Types 240 to 243 put the
                                // index in the Early, Read, Program or Erase column; other types
                                // write nothing.
                                for (i = 0; i < bad_blk_count; i++)
                                {
                                    index = rd_list_bad_block[512+i * 4] + (rd_list_bad_block[512 + i * 4+1] << 8);
                                    record = rd_list_bad_block[512 + i * 4 + 2];
                                    // Entries are matched to the current CE through the record
                                    // number, which must equal the packed position cnt and not the
                                    // physical CE number.
                                    if (record == cnt)
                                    {
                                        if (rd_list_bad_block[512+i * 4 + 3] == 240)                                       
                                            writer.WriteLine(physical_ce.ToString() +", "+ ce.ToString() +", "+ "0x"+index.ToString("X4")+", , , ");                                                                                   
                                        else if (rd_list_bad_block[512 + i * 4 + 3] == 241)
                                            writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " +  ", "+"0x"+ index.ToString("X4") +", , " );
                                        else if (rd_list_bad_block[512 + i * 4 + 3] == 242)
                                            writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + ", , " + "0x"+ index.ToString("X4") +", ");
                                        else if (rd_list_bad_block[512 + i * 4 + 3] == 243)
                                            writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + ", , , " +"0x"+ index.ToString("X4") );
                                    
                                    }
                                }
                                // cnt advances only after a CE's entries have been written, so
                                // entries tagged with this record number all land under this CE.
                                cnt++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while creating or writing the file ends the method before the grid
                // is sized or shown. Rows already added stay in the grid.
                form.Update_Info("Save File Fail" + ex.Message);
                return;
            }
            // Columns 0 and 1 stretch to fill the grid, and the four count columns get a fixed
            // width of 80.
            grid.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 80;
            grid.Columns[3].Width=80;
            grid.Columns[4].Width=80;
            grid.Columns[5].Width=80;
            form.Display_Grid();
            form.Update_Info("Save File 'bad_block.csv'");
        }
        /// <summary>
        /// AHCI counterpart of Nvme_List_Bad_Block, with the same decoding and output but reading
        /// system info and the bad block list through AHCI commands. Both write bad_block.csv, so
        /// the later run replaces the earlier file.
        /// </summary>
        public static void Ahci_List_Bad_Block(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            Int32 bad_blk_count = 0;
            form.Update_Info("Dump System Info");
            if (Command.Ahci_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Info Fail");
                return;
            }

            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
            bad_blk_count = system_info.system_sta_log.total_early_bad_block_count + system_info.system_sta_log.total_later_bad_block_count;

            // Same sizing rule as the NVMe version. With zero bad blocks it asks for exactly 512
            // bytes, the summary area alone.
            uint list_bad_block_size = (UInt32)(bad_blk_count * 4 + 512);
            if (list_bad_block_size % 512 != 0)
                list_bad_block_size = (list_bad_block_size / 512 + 1) * 512;

            byte[] rd_list_bad_block = new byte[list_bad_block_size];
            form.Update_Info("List Bad Block");
            if (Command.Ahci_List_Bad_Block_5008(device, list_bad_block_size, rd_list_bad_block) == false)
            {
                form.Update_Info("List Bad Block Fail");
                return;
            }
            form.Update_Info("Decode Bad Block");

            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Physical CE", "Physical CE");
            grid.Columns.Add("Logical CE", "Logical CE");
            grid.Columns.Add("Early", "Early");
            grid.Columns.Add("Read", "Read");
            grid.Columns.Add("Program", "Program");
            grid.Columns.Add("Erase", "Erase");

            int ce;
            int i;
            int cnt = 0;
            int early, read, program, erase;
            // The enabled-CE mask comes from the same flash_conf field used on the NVMe path.
            UInt64 chip_en = system_info.flash_conf.ce_bit_map;
            string filePath = "bad_block.csv";
            int index;
            UInt32 record;
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath, false))
                {
                    for (UInt32 physical_ce = 0; physical_ce < 64; physical_ce++)
                    {
                        if (((chip_en >> (Int32)physical_ce) & 0x01) != 0)
                        {
                            // Same CE mapping as the NVMe version; for example, physical 17 gives
                            // 2 + 1*4 = 6.
                            ce = ((Int32)physical_ce / 8) + ((Int32)physical_ce % 8) * 4;

                            early = rd_list_bad_block[cnt * 8] + (rd_list_bad_block[cnt * 8 + 1] << 8);
                            read = rd_list_bad_block[cnt * 8 + 2] + (rd_list_bad_block[cnt * 8 + 3] << 8);
                            program = rd_list_bad_block[cnt * 8 + 4] + (rd_list_bad_block[cnt * 8 + 5] << 8);
                            erase = rd_list_bad_block[cnt * 8 + 6] + (rd_list_bad_block[cnt * 8 + 7] << 8);

                            // Records with an early count of 0xFFFF are skipped without advancing
                            // cnt, keeping the packed record order.
                            if (early != 0xFFFF)
                            {
                                grid.Rows.Add(physical_ce, ce, early, read, program, erase);
                                writer.WriteLine("Physical CE, Logical CE, Early, Read, Program, Erase");
                                writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + early.ToString() + ", " + read.ToString() + ", " + program.ToString() + ", " + erase.ToString());
                                for (i = 0; i < bad_blk_count; i++)
                                {
                                    index = rd_list_bad_block[512 + i * 4] + (rd_list_bad_block[512 + i * 4 + 1] << 8);
                                    record = rd_list_bad_block[512 + i * 4 + 2];
                                    // A bad block entry belongs to the CE whose packed record
                                    // number equals the entry's third byte.
                                    if (record == cnt)
                                    {
                                        if (rd_list_bad_block[512 + i * 4 + 3] == 240)
                                            writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + "0x" + index.ToString("X4") + ", , , ");
                                        else if (rd_list_bad_block[512 + i * 4 + 3] == 241)
                                            writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + ", " + "0x" + index.ToString("X4") + ", , ");
                                        else if (rd_list_bad_block[512 + i * 4 + 3] == 242)
                                            writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + ", , " + "0x" + index.ToString("X4") + ", ");
                                        else if (rd_list_bad_block[512 + i * 4 + 3] == 243)
                                            writer.WriteLine(physical_ce.ToString() + ", " + ce.ToString() + ", " + ", , , " + "0x" + index.ToString("X4"));

                                    }
                                }
                                cnt++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                form.Update_Info("Save File Fail" + ex.Message);
                return;
            }
            grid.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 80;
            grid.Columns[3].Width = 80;
            grid.Columns[4].Width = 80;
            grid.Columns[5].Width = 80;
            form.Display_Grid();
            form.Update_Info("Save File 'bad_block.csv'");
        }
        /// <summary>
        /// Reads the per-block erase count table, writes erase_count.csv and plots one point per
        /// block, placing bad blocks at -1. One of two commands reads the table, chosen by text
        /// found in the raw system info.
        /// </summary>
        public static void Nvme_Dump_Erase_Count(byte device,main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[] rd_erase_count;
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();

            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
            uint rd_size;
            // Characters at positions 413, 415 and 417 of the raw system info are tested: 'T', '0'
            // and a letter from A to H select the older command, which reads a fixed 8192 bytes
            // from system table 50. Any other content uses the size given in out_size.
            if ((char)rd_system_info[413] == 'T' && (char)rd_system_info[415] == '0' && ((char)rd_system_info[417] == 'A' || (char)rd_system_info[417] == 'B' || (char)rd_system_info[417] == 'C' || (char)rd_system_info[417] == 'D' || (char)rd_system_info[417] == 'E' || (char)rd_system_info[417] == 'F' || (char)rd_system_info[417] == 'G' || (char)rd_system_info[417] == 'H'))
            {
                rd_size = 8192;
                rd_erase_count = new byte[rd_size];
                form.Update_Info("Dump Erase Count Info");
                if (Command.Nvme_Dump_System_Table_Old_5008(device, 50, rd_size, rd_erase_count) == false)
                {
                    form.Update_Info("Dump Erase Count Fail");
                    return;
                }
            }
            else
            {
                // The sector count is multiplied by 512. A zero count ends the method instead of
                // sending a zero-length read.
                rd_size = system_info.out_size.dump_system_table_erase_count_table * 512;
                if (rd_size == 0)
                {
                    form.Update_Info("Erase Count Table Size is 0");
                    return;
                }
                             
                rd_erase_count = new byte[rd_size];
                form.Update_Info("Dump Erase Count Info");
                if (Command.Nvme_Dump_Erase_Count_5008(device, rd_size, rd_erase_count) == false)
                {
                    form.Update_Info("Dump Erase Count Fail");
                    return;
                }
            }


            // The chart series is built while the CSV is written and added to the chart only after
            // the file closes without error.
            Chart chart = form.Get_Chart();
            Series series1 = new Series();

            series1.Color = System.Drawing.Color.Blue;
            series1.ChartType = SeriesChartType.Point;
            series1.Enabled = true;
            UInt32 data;
            string filePath = "erase_count.csv";
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath, false))
                {
                    writer.WriteLine("Block Number, Erase Count");
                    // Each block has a 4-byte little-endian count, for total_vb blocks, so the
                    // buffer must hold total_vb*4 bytes; 2048 blocks need 8192 bytes.
                    for (Int32 block = 0; block < system_info.flash_set.total_vb; block++)
                    {
                        data = rd_erase_count[block * 4] + ((UInt32)(rd_erase_count[block * 4 + 1]) << 8) + ((UInt32)(rd_erase_count[block * 4 + 2]) << 16) + ((UInt32)(rd_erase_count[block * 4 + 3]) << 24);
                        // 0xFFFFFFFF marks a bad block. It is written as text and plotted at -1,
                        // below every real count.
                        if (data == 0xFFFFFFFF)
                        {
                            writer.WriteLine(block.ToString() + ", bad block");
                            series1.Points.AddXY((double)block, (double)-1);
                        }
                        else
                        {
                            writer.WriteLine(block.ToString() + ", " + data.ToString());
                            series1.Points.AddXY((double)block, (double)data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                form.Update_Info("Save File Fail" + ex.Message);
                return;
            }

            // A file error returns earlier, so reaching this point means the CSV is complete and
            // the chart can be shown.
            form.Update_Info("Save File '"+filePath+"'");
            chart.Series.Add(series1);
            chart.ChartAreas.Add("chart");
            chart.ChartAreas[0].AxisX.Title = "Block";
            chart.ChartAreas[0].AxisY.Title = "Erase Count";
            chart.ChartAreas[0].AxisX.Minimum = 0;
            // The X axis spans 0 to total_vb - 1, one unit per block.
            chart.ChartAreas[0].AxisX.Maximum = system_info.flash_set.total_vb-1;
            form.Display_Chart();
        }
        /// <summary>
        /// Reads the flash ID table and shows 64 rows, one per CE, each with 8 bytes in hex. The
        /// 512-byte reply holds 64 IDs of 8 bytes, with CE i at byte i*8. Disabled CEs still get a
        /// row showing whatever bytes the reply holds there.
        /// </summary>
        public static void Nvme_Scan_Falsh_Id(byte device, main_form form)
        {
            byte[] rd_id = new byte[512];
            form.Update_Info("Scan Flash ID");
            if (Command.Nvme_Get_All_Flash_Id_5008(device, rd_id) == false)
            {
                form.Update_Info("Scan Flash ID Fail");
                return;
            }
            form.Update_Info("Decode Flash ID");
            DataGridView grid = form.Get_Grid();

            grid.Columns.Add("Address", "Address");
            grid.Columns.Add("Flash ID", "Flash ID");
            string data = "";
            for (int i = 0; i < 64; i++)
            {
                // Bytes are shown in the order they arrive, separated by single spaces, for
                // example "98 3C ...".
                data = rd_id[i * 8].ToString("X2") + " " + rd_id[i * 8 + 1].ToString("X2") + " " + rd_id[i * 8 + 2].ToString("X2") + " " + rd_id[i * 8 + 3].ToString("X2") + " " + rd_id[i * 8 + 4].ToString("X2") + " " + rd_id[i * 8 + 5].ToString("X2") + " " + rd_id[i * 8 + 6].ToString("X2") + " " + rd_id[i * 8 + 7].ToString("X2");
                grid.Rows.Add("CE " + i, data);
            }
            grid.Columns[0].Width = 200;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }
        /// <summary>
        /// Reads the erase count table of every channel/bank pair, keeps all of them in memory,
        /// then writes list_erase_count.csv with one row per block and one column per pair. Nothing
        /// is written until every read succeeds, and a single failed read ends the method.
        /// </summary>
        public static void Nvme_List_Erase_Count_All(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[,,] rd_erase_count ;
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();

            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);

            // out_size.list_erase_count is the per-pair table length in sectors, and zero ends the
            // method.
            uint rd_size = system_info.out_size.list_erase_count*512;
            if (rd_size == 0)
            {
                form.Update_Info("Erase Count Table Size is 0");
                return;
            }
            UInt32 channel = system_info.flash_conf.channel_number;
            UInt32 bank = system_info.flash_conf.bank_number;
            // Memory use is channel * bank * rd_size bytes. The byte loop counters limit channel
            // and bank to 255 each.
            rd_erase_count = new byte[channel, bank, rd_size];
            string data_str;
            UInt32 data;
            byte[] rd_data = new byte[rd_size];
            for (byte channel_loop = 0; channel_loop < channel; channel_loop++)
            {
                for (byte bank_loop = 0; bank_loop < bank; bank_loop++)
                {
                    form.Update_Info("List Erase Count CH_" + channel_loop.ToString() + " CE_" + bank_loop.ToString());
                    // The loop indices are passed straight through as the channel and CE
                    // arguments.
                    if (Command.Nvme_List_Erase_Count_5008(device, channel_loop, bank_loop, rd_size,rd_data )== false)
                    {
                        form.Update_Info("List Erase Count Fail");
                        return;
                    } 
                    // Data is copied byte by byte out of the shared rd_data buffer, which is
                    // reused for every pair.
                    for (int i = 0; i < rd_size; i++)
                        rd_erase_count[channel_loop,bank_loop,i] = rd_data[i];
                }
            }

            string filePath = "list_erase_count.csv";
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath, false))
                {
                    // The header is "Block Number, " followed by "CHxCEy_count, " for each pair in
                    // channel-major order; 2 channels and 2 banks give CH0CE0, CH0CE1, CH1CE0,
                    // CH1CE1. Data rows use the same nested order so columns line up, and each
                    // line ends with ", ".
                    data_str = "Block Number, ";
                    for (byte channel_loop = 0; channel_loop < channel; channel_loop++)
                    {
                        for (byte bank_loop = 0; bank_loop < bank; bank_loop++)
                        {
                            data_str = data_str + "CH" + channel_loop.ToString() + "CE" + bank_loop.ToString() + "_count, ";
                        }
                    }
                    writer.WriteLine(data_str);
                    for (int block = 0; block < system_info.flash_conf.block_per_ce; block++)
                    {
                        data_str = block.ToString() + ", ";
                        for (byte channel_loop = 0; channel_loop < channel; channel_loop++)
                        {
                            for (byte bank_loop = 0; bank_loop < bank; bank_loop++)
                            {
                                // Block b's count is the 4 little-endian bytes at b*4 of that
                                // pair's table, so rd_size must be at least block_per_ce*4 bytes.
                                data = rd_erase_count[channel_loop,bank_loop,block * 4] + ((UInt32)(rd_erase_count[channel_loop, bank_loop, block * 4 + 1]) << 8) + ((UInt32)(rd_erase_count[channel_loop, bank_loop, block * 4 + 2]) << 16) + ((UInt32)(rd_erase_count[channel_loop, bank_loop, block * 4 + 3]) << 24);
                                // 0xFFFFFFFF is written as "bad block" in that pair's column while
                                // the other pairs show numbers.
                                if (data == 0xFFFFFFFF)
                                {
                                    data_str += "bad block, ";
                                }
                                else
                                {
                                    data_str = data_str + data.ToString() + ", ";
                                }
                            }
                        }
                        writer.WriteLine(data_str);
                    }
                }
            }
            catch (Exception ex)
            {
                form.Update_Info("Save File Fail" + ex.Message);
                return;
            }
            form.Update_Info("Save File '" + filePath + "'");
        }
        /// <summary>
        /// Single-pair version: reads one channel/CE table and plots counts against block number,
        /// leaving bad blocks out of the chart instead of plotting them. No file is written.
        /// </summary>
        public static void Nvme_List_Erase_Count(byte device,byte channel, byte ce, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[] rd_erase_count;
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            
            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
            
            // Uses the same per-pair size field as Nvme_List_Erase_Count_All; zero ends the
            // method.
            uint rd_size = system_info.out_size.list_erase_count*512;
            if (rd_size == 0)
            {
                form.Update_Info("Erase Count Table Size is 0");
                return;
            }
             
            rd_erase_count = new byte[rd_size];
            form.Update_Info("List Erase Count Info");
            if (Command.Nvme_List_Erase_Count_5008(device,channel,ce, rd_size, rd_erase_count) == false)
            {
                form.Update_Info("List Erase Count Fail");
                return;
            }
            Chart chart = form.Get_Chart();
            Series series1 = new Series();

            series1.Color = System.Drawing.Color.Blue;
            series1.ChartType = SeriesChartType.Point;
            series1.Enabled = true;
            UInt32 data;
           
            // The loop walks block_per_ce entries of 4 little-endian bytes each.
            for (int i = 0; i < system_info.flash_conf.block_per_ce; i++)
            {
                 data = rd_erase_count[i*4] + ((UInt32)(rd_erase_count[i*4+1]) << 8) + ((UInt32)(rd_erase_count[i*4+2]) << 16) + ((UInt32)(rd_erase_count[i*4+3]) << 24);
                 // Skipped bad blocks leave gaps along X, while the axis still spans 0 to
                 // block_per_ce - 1.
                 if(data!=0xFFFFFFFF)
                    series1.Points.AddXY((double)i, (double)data);
              }
            
            chart.Series.Add(series1);
            chart.ChartAreas.Add("chart");
            chart.ChartAreas[0].AxisX.Title = "Block";
            chart.ChartAreas[0].AxisY.Title = "Erase Count";
            chart.ChartAreas[0].AxisX.Minimum = 0;
            chart.ChartAreas[0].AxisX.Maximum = system_info.flash_conf.block_per_ce-1;
            form.Display_Chart();
        }
        /// <summary>
        /// SCSI firmware update: reads the whole file, requires running mode 3, sends the image in
        /// one download with its full length, then commits. Both commands report success with 0.
        /// File.ReadAllBytes runs before the mode check and throws on a bad path.
        /// </summary>
        public static void Scsi_Dlmc(byte device, string file_path, main_form form)
        {
            byte[] binary = System.IO.File.ReadAllBytes(file_path);

            form.Update_Info("Check FW Mode");
            if (Function_Common.Scsi_Get_Running_Mode(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Firmware Download");

            // The image length is sent as a 32-bit count taken from the array length.
            if (Command.Scsi_Firmware_Download(device, binary, (UInt32)binary.Length) != 0)
            {
                form.Update_Info("Firmware_Download Fail");
                return;
            }
            
            form.Update_Info("Firmware Commit");
            if (Command.Scsi_Firmware_Commit(device) != 0)
            {
                form.Update_Info("Firmware Commit Fail");
                return;
            }
            form.Update_Info("Firmware Download Success");
        }
        /// <summary>
        /// NVMe version of Scsi_Dlmc, using the generic Firmware_Download and Firmware_Commit
        /// commands and the 5008 running-mode check. It prints a message on failure, but a
        /// successful commit ends without a success line.
        /// </summary>
        public static void Nvme_Dlmc(byte device, string file_path, main_form form)
        {
            byte[] binary = System.IO.File.ReadAllBytes(file_path);

            form.Update_Info("Check FW Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5008(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Firmware Download");

            // Both commands treat a return of 0 as success; any other value stops the update.
            if (Command.Firmware_Download(device, 0, binary, (UInt32)binary.Length) != 0)
            {
                form.Update_Info("Firmware_Download Fail");
                return;
            }
            form.Update_Info("Firmware Commit");
            if (Command.Firmware_Commit(device, 0, 0, 1) != 0)
            {
                form.Update_Info("Firmware Commit Fail");
                return;
            }

        }
        /// <summary>
        /// Collects system info, standard and vendor SMART, infoblock, Identify Namespace and flash
        /// IDs, then fills an Item/Value grid. The rows cover capacity, flash geometry, wear
        /// figures, write protect state, firmware version and good card marks. A failed read stops
        /// before the grid is touched. An unknown flash type returns partway, before Display_Grid.
        /// </summary>
        public static void Nvme_Get_Device_Info(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            byte[] rd_id_name_space = new byte[4096];
            byte[] rd_flash_id = new byte[512];
            string tmp = "";

            
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            VENDOR_SMART_5008 vendor_smart = new VENDOR_SMART_5008();
            ADMIN_IDENTIFY_NAMESPACE id_name_space = new ADMIN_IDENTIFY_NAMESPACE();

            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
           
            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(rd_standard_smart);

            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            vendor_smart = Common.Byte_To_Struct<VENDOR_SMART_5008>(rd_vendor_smart);
          

            uint table_info_block_size = system_info.out_size.dump_system_table_info_block * 512;
            byte[] rd_infoblock = new byte[table_info_block_size];
            form.Update_Info("Dump Infoblock");
            // The infoblock is read only for its good card byte further down.
            if (Command.Nvme_Dump_Infoblock_5008(device, table_info_block_size, rd_infoblock) == false)
            {
                form.Update_Info("Dump Infoblock Fail");
                return;
            }

            form.Update_Info("Dump Identify Namespace");
            if (Command.Identify_Namespace(device, 0, rd_id_name_space) != 0)
            {
                form.Update_Info("Dump Identify Namespace Fail");
                return;
            }
            id_name_space = Common.Byte_To_Struct<ADMIN_IDENTIFY_NAMESPACE>(rd_id_name_space);

            form.Update_Info("Scan Flash ID");
            if (Command.Nvme_Get_All_Flash_Id_5008(device, rd_flash_id) == false)
            {
                form.Update_Info("Scan Flash ID Fail");
                return;
            }
            form.Update_Info("Decode Device Info");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Item", "Item");
            grid.Columns.Add("Result", "Value");

            // Raw physical size is ce_number * block_per_ce * block_size. The row labels it MB, so
            // block_size is in MB.
            int phy_size = (int)(system_info.flash_conf.ce_number * system_info.flash_conf.block_per_ce * system_info.flash_conf.block_size);
            int i;
            // The raw size is snapped to the power of two 2^(i+1) it lies within 20 % of, trying 2
            // MB up to 2^21 MB. For example, 1000 lies between 819.2 and 1228.8 around 1024, so it
            // becomes 1024. Adjacent ranges do not overlap, so at most one matches; a size
            // matching none keeps its raw value.
            for (i = 0; i < 21; i++)
            {
                if (phy_size > (2 << i) * 0.8 && phy_size < (2 << i) * 1.2)
                {
                    phy_size = (2 << i);
                    break;
                }
            }
            grid.Rows.Add("Physical Size", phy_size.ToString() + " MB");

            // format = 2 << (LBADS - 1) = 2^LBADS, the sector size of the active LBA format chosen
            // by the low 4 bits of FLBAS. LBADS 9 gives 512 bytes and LBADS 12 gives 4096.
            UInt64 format = ((UInt64)0x02) << (id_name_space.LBAFx[id_name_space.FLBAS & 0x0f].LBADS - 1);
            // Namespace size in MB is NSZE sectors times sector bytes, divided by 2^20 and
            // truncated. For example, NSZE 1953525168 at 512 bytes gives 953869 MB.
            UInt64 ssd = id_name_space.NSZE * format / 1024 / 1024;
            grid.Rows.Add("SSD Capacity", ssd.ToString() + " MB");
            // Over provisioning is the share of raw flash not exposed to the host. For example,
            // ssd 953869 and phy 1048576 give (1 - 0.9097) * 100 = 9.03 %.
            double over = (1 - ((double)ssd / (double)phy_size))*100;
            grid.Rows.Add("Over Provisioning", over.ToString("0.00")+" %");
            grid.Rows.Add("CE Number", system_info.flash_conf.ce_number);
            grid.Rows.Add("Channel Number", system_info.flash_conf.channel_number);
            // Known maker codes are mapped to names; the block after this maps bits per cell the
            // same way, with 19 shown as HP_TLC.
            if (system_info.flash_conf.flash_maker == 152)
                tmp = "TOSHIBA";
            else if (system_info.flash_conf.flash_maker == 44)
                tmp = "MICRON";
            else if (system_info.flash_conf.flash_maker == 137)
                tmp = "INTEL";
            else if (system_info.flash_conf.flash_maker == 173)
                tmp = "HYNIX";
            else if (system_info.flash_conf.flash_maker == 236)
                tmp = "SAMSUNG";
            grid.Rows.Add("Flash Maker", tmp);
            if (system_info.flash_conf.bit_per_die == 1)
                tmp = "SLC";
            else if (system_info.flash_conf.bit_per_die == 2)
                tmp = "MLC";
            else if (system_info.flash_conf.bit_per_die == 3)
                tmp = "TLC";
            else if (system_info.flash_conf.bit_per_die == 19)
                tmp = "HP_TLC";
            // The flash type row joins the cell type name and page size with an underscore.
            grid.Rows.Add("Flash Type", tmp + "_" + system_info.flash_conf.page_size.ToString());
            grid.Rows.Add("Total Block Per CE", system_info.flash_conf.block_per_ce);
            // The virtual block is one block from every plane of every die: dies per CE * CEs *
            // planes * block size, in the same MB unit as block_size.
            UInt32 vb_size = (UInt32)system_info.flash_conf.die_number_per_ce * (UInt32)system_info.flash_conf.ce_number  * system_info.flash_conf.plane_number * system_info.flash_conf.block_size;
            grid.Rows.Add("VB Size", vb_size + " MB");

            UInt32 spec = 0;
            // Flash type 1 sets spec to 3000 and type 3 to 1000, and spec scales the TBW estimate
            // below. Any other type ends the method.
            if (Function_Common.Get_Flash_Type(rd_flash_id) == 1)
                spec = 3000;
            else if (Function_Common.Get_Flash_Type(rd_flash_id) == 3)
                spec = 1000;
            else
            {
                form.Update_Info("Flash ID Not Match");
                return;
            }
            double wle = 0;
            // WLE is the average over the maximum user erase count, 1.0 when wear is fully even. A
            // zero maximum gets a text row and leaves wle at 0, which then makes the TBW estimate
            // 0.
            if (vendor_smart.c1.d2_d3_max_erase_cnt == 0)
            {
                grid.Rows.Add("WLE", "Max Erase Count Is 0");
            }
            else
            {
                wle = (double)vendor_smart.c1.d2_d3_avg_erase_cnt / (double)vendor_smart.c1.d2_d3_max_erase_cnt;
                grid.Rows.Add("WLE", wle.ToString("0.0000"));
            }
            // Host bytes written: standard SMART Data Units Written counts thousands of 512-byte
            // units, so the count times 1000 * 512 gives bytes. The two 8-byte halves of the
            // 16-byte field are added. For example, 2,000,000 units give 1,024,000,000,000 bytes.
            double host = (BitConverter.ToUInt64(standard_smart.DataUnitWrite, 0) + BitConverter.ToUInt64(standard_smart.DataUnitWrite, 8)) * 1000 * 512;
            if (host == 0)
            { 
                grid.Rows.Add("WAF", "Host Write Is 0");
                grid.Rows.Add("TBW", "Host Write Is 0");
            }
            else
            {
                // WAF is flash bytes erased (user erase count * VB size in MB * 2^20) over host
                // bytes. For example, 1000 erases of a 1024 MB VB make 1.0737e12 bytes; over
                // 1.024e12 host bytes this gives 1.0486.
                double waf = (double)(vendor_smart.c1.tot_d2_d3_erase_cnt * vb_size * 1024 * 1024) / host;
                grid.Rows.Add("WAF", waf.ToString("0.0000"));
                // TBW estimate is capacity in MB * spec * WLE, divided by 2^20 to give TB, then by
                // WAF. For example, 953869 * 3000 * 0.9 / 1048576 / 1.0486 gives about 2342.
                double tbw = (ssd * spec*wle)/1024/1024/waf;
                grid.Rows.Add("TBW", tbw.ToString("0"));
            }
            // Write protect states 0, 1 and 2 map to Normal, WP and Table Error.
            if (system_info.system_sta_log.write_protect == 0)
                tmp = "Normal";
            else if (system_info.system_sta_log.write_protect == 1)
                tmp = "WP";
            else if (system_info.system_sta_log.write_protect == 2)
                tmp = "Table Error";
            grid.Rows.Add("WP Info", tmp);
            // The firmware version is the first 10 bytes of fw_version, decoded as UTF-8.
            grid.Rows.Add("FW Version", System.Text.Encoding.UTF8.GetString(system_info.fw_version, 0, 10));
            tmp = "";
            // Good card marks come from infoblock byte 0xFD8: bit 0 is F1, bit 1 QC, bits 0 and 2
            // together Self Burn, and bit 4 F1 plus bad table. Self Burn needs both of its bits,
            // so it can show OK only when F1 also shows OK. The last mark is shown only when its
            // bit is set.
            if ((rd_infoblock[0xFD8] & 0x01) == 0x01)
                tmp += "F1 : OK";
            else
                tmp += "F1 : None";
            if ((rd_infoblock[0xFD8] & 0x02) == 0x02)
                tmp += "  QC : OK";
            else
                tmp += "  QC : None";
            if ((rd_infoblock[0xFD8] & 0x05) == 0x05)
                tmp += "  Self Burn : OK";
            else
                tmp += "  Self Burn : None";
            if ((rd_infoblock[0xFD8] & 0x10) == 0x10)
                tmp += "  F1 + Build Bad Table : OK";

            grid.Rows.Add("Good Card Mark", tmp);
            grid.Columns[0].Width = 200;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }
        /// <summary>
        /// Variant of Nvme_Get_Device_Info that skips the infoblock read, so it has no firmware
        /// version or good card rows. The remaining rows are computed the same way.
        /// </summary>
        public static void Nvme_Get_Device_Info_K(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            byte[] rd_id_name_space = new byte[4096];
            byte[] rd_flash_id = new byte[512];
            string tmp = "";


            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            VENDOR_SMART_5008 vendor_smart = new VENDOR_SMART_5008();
            ADMIN_IDENTIFY_NAMESPACE id_name_space = new ADMIN_IDENTIFY_NAMESPACE();

            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);

            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(rd_standard_smart);

            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            vendor_smart = Common.Byte_To_Struct<VENDOR_SMART_5008>(rd_vendor_smart);

            form.Update_Info("Dump Identify Namespace");
            if (Command.Identify_Namespace(device, 0, rd_id_name_space) != 0)
            {
                form.Update_Info("Dump Identify Namespace Fail");
                return;
            }
            id_name_space = Common.Byte_To_Struct<ADMIN_IDENTIFY_NAMESPACE>(rd_id_name_space);

            form.Update_Info("Scan Flash ID");
            if (Command.Nvme_Get_All_Flash_Id_5008(device, rd_flash_id) == false)
            {
                form.Update_Info("Scan Flash ID Fail");
                return;
            }
            form.Update_Info("Decode Device Info");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Item", "Item");
            grid.Columns.Add("Value", "Value");

            // The same power-of-two snapping as Nvme_Get_Device_Info, so 1000 raw becomes 1024 MB.
            int phy_size = (int)(system_info.flash_conf.ce_number * system_info.flash_conf.block_per_ce * system_info.flash_conf.block_size);
            int i;
            for (i = 0; i < 21; i++)
            {
                if (phy_size > (2 << i) * 0.8 && phy_size < (2 << i) * 1.2)
                {
                    phy_size = (2 << i);
                    break;
                }
            }
            grid.Rows.Add("Physical Size", phy_size.ToString() + " MB");

            // The sector size is 2^LBADS of the active format; NSZE times that, over 2^20, gives
            // MB.
            UInt64 format = ((UInt64)0x02) << (id_name_space.LBAFx[id_name_space.FLBAS & 0x0f].LBADS - 1);
            UInt64 ssd = id_name_space.NSZE * format / 1024 / 1024;
            grid.Rows.Add("SSD Capacity", ssd.ToString() + " MB");
            double over = (1 - ((double)ssd / (double)phy_size)) * 100;
            grid.Rows.Add("Over Provisioning", over.ToString("0.00") + " %");
            grid.Rows.Add("CE Number", system_info.flash_conf.ce_number);
            grid.Rows.Add("Channel Number", system_info.flash_conf.channel_number);
            if (system_info.flash_conf.flash_maker == 152)
                tmp = "TOSHIBA";
            else if (system_info.flash_conf.flash_maker == 44)
                tmp = "MICRON";
            else if (system_info.flash_conf.flash_maker == 137)
                tmp = "INTEL";
            else if (system_info.flash_conf.flash_maker == 173)
                tmp = "HYNIX";
            else if (system_info.flash_conf.flash_maker == 236)
                tmp = "SAMSUNG";
            grid.Rows.Add("Flash Maker", tmp);
            if (system_info.flash_conf.bit_per_die == 1)
                tmp = "SLC";
            else if (system_info.flash_conf.bit_per_die == 2)
                tmp = "MLC";
            else if (system_info.flash_conf.bit_per_die == 3)
                tmp = "TLC";
            else if (system_info.flash_conf.bit_per_die == 19)
                tmp = "HP_TLC";
            grid.Rows.Add("Flash Type", tmp + "_" + system_info.flash_conf.page_size.ToString());
            grid.Rows.Add("Total Block Per CE", system_info.flash_conf.block_per_ce);
            UInt32 vb_size = (UInt32)system_info.flash_conf.die_number_per_ce * (UInt32)system_info.flash_conf.ce_number * system_info.flash_conf.plane_number * system_info.flash_conf.block_size;
            grid.Rows.Add("VB Size", vb_size + " MB");

            UInt32 spec = 0;
            if (Function_Common.Get_Flash_Type(rd_flash_id) == 1)
                spec = 3000;
            else if (Function_Common.Get_Flash_Type(rd_flash_id) == 3)
                spec = 1000;
            else
            {
                form.Update_Info("Flash ID Not Match");
                return;
            }
            // A zero maximum erase count leaves wle at 0, so TBW shows 0 whenever host writes are
            // nonzero.
            double wle = 0;
            if (vendor_smart.c1.d2_d3_max_erase_cnt == 0)
            {
                grid.Rows.Add("WLE", "Max Erase Count Is 0");
            }
            else
            {
                wle = (double)vendor_smart.c1.d2_d3_avg_erase_cnt / (double)vendor_smart.c1.d2_d3_max_erase_cnt;
                grid.Rows.Add("WLE", wle.ToString("0.0000"));
            }
            // Host bytes are the Data Units Written halves added, times 1000 * 512.
            double host = (BitConverter.ToUInt64(standard_smart.DataUnitWrite, 0) + BitConverter.ToUInt64(standard_smart.DataUnitWrite, 8)) * 1000 * 512;
            if (host == 0)
            {
                grid.Rows.Add("WAF", "Host Write Is 0");
                grid.Rows.Add("TBW", "Host Write Is 0");
            }
            else
            {
                // WAF divides flash bytes erased by host bytes, both in bytes, so the units
                // cancel.
                double waf = (double)(vendor_smart.c1.tot_d2_d3_erase_cnt * vb_size * 1024 * 1024) / host;
                grid.Rows.Add("WAF", waf.ToString("0.0000"));
                double tbw = (ssd * spec * wle) / 1024 / 1024 / waf;
                grid.Rows.Add("TBW", tbw.ToString("0"));
            }
            if (system_info.system_sta_log.write_protect == 0)
                tmp = "Normal";
            else if (system_info.system_sta_log.write_protect == 1)
                tmp = "WP";
            else if (system_info.system_sta_log.write_protect == 2)
                tmp = "Table Error";
            grid.Rows.Add("WP Info", tmp);
            grid.Columns[0].Width = 200;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }
        /// <summary>
        /// Variant that, like the K version, reads no infoblock and also adds no VB Size or WLE
        /// rows. VB size and WLE are still computed because WAF and TBW use them.
        /// </summary>
        public static void Nvme_Get_Device_Info_Sis(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            byte[] rd_id_name_space = new byte[4096];
            byte[] rd_flash_id = new byte[512];
            string tmp = "";


            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            VENDOR_SMART_5008 vendor_smart = new VENDOR_SMART_5008();
            ADMIN_IDENTIFY_NAMESPACE id_name_space = new ADMIN_IDENTIFY_NAMESPACE();

            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);

            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(rd_standard_smart);

            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            vendor_smart = Common.Byte_To_Struct<VENDOR_SMART_5008>(rd_vendor_smart);

            form.Update_Info("Dump Identify Namespace");
            if (Command.Identify_Namespace(device, 0, rd_id_name_space) != 0)
            {
                form.Update_Info("Dump Identify Namespace Fail");
                return;
            }
            id_name_space = Common.Byte_To_Struct<ADMIN_IDENTIFY_NAMESPACE>(rd_id_name_space);

            form.Update_Info("Scan Flash ID");
            if (Command.Nvme_Get_All_Flash_Id_5008(device, rd_flash_id) == false)
            {
                form.Update_Info("Scan Flash ID Fail");
                return;
            }
            form.Update_Info("Decode Device Info");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Item", "Item");
            grid.Columns.Add("Value", "Value");

            // The raw size is snapped to a nearby power of two as in the other device info
            // variants.
            int phy_size = (int)(system_info.flash_conf.ce_number * system_info.flash_conf.block_per_ce * system_info.flash_conf.block_size);
            int i;
            for (i = 0; i < 21; i++)
            {
                if (phy_size > (2 << i) * 0.8 && phy_size < (2 << i) * 1.2)
                {
                    phy_size = (2 << i);
                    break;
                }
            }
            grid.Rows.Add("Physical Size", phy_size.ToString() + " MB");

            UInt64 format = ((UInt64)0x02) << (id_name_space.LBAFx[id_name_space.FLBAS & 0x0f].LBADS - 1);
            UInt64 ssd = id_name_space.NSZE * format / 1024 / 1024;
            grid.Rows.Add("SSD Capacity", ssd.ToString() + " MB");
            double over = (1 - ((double)ssd / (double)phy_size)) * 100;
            grid.Rows.Add("Over Provisioning", over.ToString("0.00") + " %");
            grid.Rows.Add("CE Number", system_info.flash_conf.ce_number);
            grid.Rows.Add("Channel Number", system_info.flash_conf.channel_number);
            if (system_info.flash_conf.flash_maker == 152)
                tmp = "TOSHIBA";
            else if (system_info.flash_conf.flash_maker == 44)
                tmp = "MICRON";
            else if (system_info.flash_conf.flash_maker == 137)
                tmp = "INTEL";
            else if (system_info.flash_conf.flash_maker == 173)
                tmp = "HYNIX";
            else if (system_info.flash_conf.flash_maker == 236)
                tmp = "SAMSUNG";
            grid.Rows.Add("Flash Maker", tmp);
            if (system_info.flash_conf.bit_per_die == 1)
                tmp = "SLC";
            else if (system_info.flash_conf.bit_per_die == 2)
                tmp = "MLC";
            else if (system_info.flash_conf.bit_per_die == 3)
                tmp = "TLC";
            else if (system_info.flash_conf.bit_per_die == 19)
                tmp = "HP_TLC";
            grid.Rows.Add("Flash Type", tmp + "_" + system_info.flash_conf.page_size.ToString());
            grid.Rows.Add("Total Block Per CE", system_info.flash_conf.block_per_ce);
            // vb_size feeds only the WAF calculation here and has no row of its own.
            UInt32 vb_size = (UInt32)system_info.flash_conf.die_number_per_ce * (UInt32)system_info.flash_conf.ce_number * system_info.flash_conf.plane_number * system_info.flash_conf.block_size;

            UInt32 spec = 0;
            if (Function_Common.Get_Flash_Type(rd_flash_id) == 1)
                spec = 3000;
            else if (Function_Common.Get_Flash_Type(rd_flash_id) == 3)
                spec = 1000;
            else
            {
                form.Update_Info("Flash ID Not Match");
                return;
            }
            // WLE feeds only the TBW estimate in this variant and has no row of its own.
            double wle = (double)vendor_smart.c1.d2_d3_avg_erase_cnt / (double)vendor_smart.c1.d2_d3_max_erase_cnt;
            double host = (BitConverter.ToUInt64(standard_smart.DataUnitWrite, 0) + BitConverter.ToUInt64(standard_smart.DataUnitWrite, 8)) * 1000 * 512;
            if (host == 0)
            {
                grid.Rows.Add("WAF", "Host Write Is 0");
                grid.Rows.Add("TBW", "Host Write Is 0");
            }
            else
            {
                double waf = (double)(vendor_smart.c1.tot_d2_d3_erase_cnt * vb_size * 1024 * 1024) / host;
                grid.Rows.Add("WAF", waf.ToString("0.0000"));
                double tbw = (ssd * spec * wle) / 1024 / 1024 / waf;
                grid.Rows.Add("TBW", tbw.ToString("0"));
            }
            if (system_info.system_sta_log.write_protect == 0)
                tmp = "Normal";
            else if (system_info.system_sta_log.write_protect == 1)
                tmp = "WP";
            else if (system_info.system_sta_log.write_protect == 2)
                tmp = "Table Error";
            grid.Rows.Add("WP Info", tmp);
            grid.Columns[0].Width = 200;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }
        /// <summary>
        /// Shows the standard SMART rows followed by one vendor row, 1B, holding the user average
        /// erase count.
        /// </summary>
        public static void Nvme_Get_Smart_Sis(byte device, main_form form)
        {
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            VENDOR_SMART_5008 vendor_smart = new VENDOR_SMART_5008();

            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(rd_standard_smart);

            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            vendor_smart = Common.Byte_To_Struct<VENDOR_SMART_5008>(rd_vendor_smart);

            form.Update_Info("Decode SMART");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            //standard
            Function_Common.Display_Standard_Smart(standard_smart, grid);
            // Uses the same d2_d3_avg_erase_cnt field that the device info views use as WLE's
            // numerator.
            grid.Rows.Add("1B", "User Avg Erase Cnt", vendor_smart.c1.d2_d3_avg_erase_cnt, "Count");

            //ending
            grid.Columns[0].Width = 30;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 70;
            grid.Columns[3].Width = 100;
            form.Display_Grid();
        }
        /// <summary>
        /// Shows standard SMART rows through Function_Common.Display_Standard_Smart, then every
        /// vendor field through Display_Vendor_Smart, in a four-column Id/Description/Value/Unit
        /// grid.
        /// </summary>
        public static void Nvme_Get_Smart(byte device, main_form form)
        {
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            VENDOR_SMART_5008 vendor_smart = new VENDOR_SMART_5008();

            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(rd_standard_smart);

            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            vendor_smart = Common.Byte_To_Struct<VENDOR_SMART_5008>(rd_vendor_smart);

            form.Update_Info("Decode SMART");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            //standard
             Function_Common.Display_Standard_Smart(standard_smart, grid);
            //vendor
             Display_Vendor_Smart(vendor_smart, grid);
            //ending
            grid.Columns[0].Width = 30;
            // Only the Description column stretches; the other three have fixed widths of 30, 70
            // and 100.
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 70;
            grid.Columns[3].Width = 100;
            form.Display_Grid();
        }
        /// <summary>
        /// Shows only the standard SMART rows; no vendor command is sent.
        /// </summary>
        public static void Nvme_Get_Smart_Standard(byte device, main_form form)
        {
            byte[] rd_standard_smart = new byte[4096];
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(rd_standard_smart);
            form.Update_Info("Decode SMART");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            Function_Common.Display_Standard_Smart(standard_smart, grid);
            //ending
            grid.Columns[0].Width = 30;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 70;
            grid.Columns[3].Width = 100;
            form.Display_Grid();
        }
        /// <summary>
        /// Appends one row per vendor SMART field, in three groups tagged C1, C0 and C1E, to a grid
        /// that already has the four Id/Description/Value/Unit columns. Byte-array fields are shown
        /// through Common.ByteArrayToString, and ce_read_err expands to 32 rows named ce0 to ce31.
        /// </summary>
        public static void Display_Vendor_Smart(VENDOR_SMART_5008 vendor_smart, DataGridView grid)
        {
            //C1
            grid.Rows.Add("C1", "copy_ecc_err_cnt", vendor_smart.c1.copy_ecc_err_cnt, "Count");
            // Rows follow the struct's field names verbatim, and the fourth column carries the
            // unit: Count, Sector, Byte, C, or "-" for a flag or plain value.
            grid.Rows.Add("C1", "reallocate_err_cnt", vendor_smart.c1.reallocate_err_cnt, "Count");
            grid.Rows.Add("C1", "cop1_workaround_cnt", vendor_smart.c1.cop1_workaround_cnt, "Count");
            grid.Rows.Add("C1", "tot_u_ecc_cnt", vendor_smart.c1.tot_u_ecc_cnt, "Count");
            grid.Rows.Add("C1", "d1_max_erase_cnt", vendor_smart.c1.d1_max_erase_cnt, "Count");
            grid.Rows.Add("C1", "d1_min_erase_cnt", vendor_smart.c1.d1_min_erase_cnt, "Count");
            grid.Rows.Add("C1", "d1_avg_erase_cnt", vendor_smart.c1.d1_avg_erase_cnt, "Count");
            grid.Rows.Add("C1", "d2_d3_max_erase_cnt", vendor_smart.c1.d2_d3_max_erase_cnt, "Count");
            grid.Rows.Add("C1", "d2_d3_min_erase_cnt", vendor_smart.c1.d2_d3_min_erase_cnt, "Count");
            grid.Rows.Add("C1", "d2_d3_avg_erase_cnt", vendor_smart.c1.d2_d3_avg_erase_cnt, "Count");
            grid.Rows.Add("C1", "tot_dev_erase_cnt", vendor_smart.c1.tot_dev_erase_cnt, "Count");
            grid.Rows.Add("C1", "tot_d1_erase_cnt", vendor_smart.c1.tot_d1_erase_cnt, "Count");
            grid.Rows.Add("C1", "tot_d2_d3_erase_cnt", vendor_smart.c1.tot_d2_d3_erase_cnt, "Count");
            grid.Rows.Add("C1", "avg_erase_cnt", vendor_smart.c1.avg_erase_cnt, "Count");
            grid.Rows.Add("C1", "d1_read_later_bb_cnt", vendor_smart.c1.d1_read_later_bb_cnt, "Count");
            grid.Rows.Add("C1", "d2_d3_read_later_bb_cnt", vendor_smart.c1.d2_d3_read_later_bb_cnt, "Count");
            grid.Rows.Add("C1", "d1_prog_later_bb_cnt", vendor_smart.c1.d1_prog_later_bb_cnt, "Count");
            grid.Rows.Add("C1", "d2_d3_prog_later_bb_cnt", vendor_smart.c1.d2_d3_prog_later_bb_cnt, "Count");
            grid.Rows.Add("C1", "d1_erase_later_bb_cnt", vendor_smart.c1.d1_erase_later_bb_cnt, "Count");
            grid.Rows.Add("C1", "d2_d3_erase_later_bb_cnt", vendor_smart.c1.d2_d3_erase_later_bb_cnt, "Count");
            grid.Rows.Add("C1", "tot_prog_vb_list_count", vendor_smart.c1.tot_prog_vb_list_count, "Count");
            grid.Rows.Add("C1", "tot_eraly_bb_cnt", vendor_smart.c1.tot_eraly_bb_cnt, "Count");
            grid.Rows.Add("C1", "tot_later_bb_cnt", vendor_smart.c1.tot_later_bb_cnt, "Count");
            grid.Rows.Add("C1", "nand_write_in_sectors", vendor_smart.c1.nand_write_in_sectors, "Sector");
            grid.Rows.Add("C1", "nand_read_in_sectors", vendor_smart.c1.nand_read_in_sectors, "Sector");
            grid.Rows.Add("C1", "erase_fail_cnt", vendor_smart.c1.erase_fail_cnt, "Count");
            grid.Rows.Add("C1", "prog_fail_cnt", vendor_smart.c1.prog_fail_cnt, "Count");
            grid.Rows.Add("C1", "data_raid_ecc_dec_pass_cnt", vendor_smart.c1.data_raid_ecc_dec_pass_cnt, "Count");
            grid.Rows.Add("C1", "data_raid_ecc_dec_fail_cnt", vendor_smart.c1.data_raid_ecc_dec_fail_cnt, "Count");
            grid.Rows.Add("C1", "tbl_raid_ecc_dec_pass_cnt", vendor_smart.c1.tbl_raid_ecc_dec_pass_cnt, "Count");
            grid.Rows.Add("C1", "tbl_raid_ecc_dec_fail_cnt", vendor_smart.c1.tbl_raid_ecc_dec_fail_cnt, "Count");
            grid.Rows.Add("C1", "read_fail_cnt", vendor_smart.c1.read_fail_cnt, "Count");
            grid.Rows.Add("C1", "tot_allowed_fail_cnt", vendor_smart.c1.tot_allowed_fail_cnt, "Count");
            grid.Rows.Add("C1", "state_mark", vendor_smart.c1.state_mark, "-");
            grid.Rows.Add("C1", "index1_load_fail_cnt", vendor_smart.c1.index1_load_fail_cnt, "Count");
            grid.Rows.Add("C1", "index0_load_fail_cnt", vendor_smart.c1.index0_load_fail_cnt, "Count");
            grid.Rows.Add("C1", "vb_list_load_fail_cnt", vendor_smart.c1.vb_list_load_fail_cnt, "Count");
            grid.Rows.Add("C1", "smart_load_fail_cnt", vendor_smart.c1.smart_load_fail_cnt, "Count");
            grid.Rows.Add("C1", "power_on_off_count_0", vendor_smart.c1.power_on_off_count_0, "Count");
            grid.Rows.Add("C1", "power_on_off_count_1", vendor_smart.c1.power_on_off_count_1, "Count");
            grid.Rows.Add("C1", "bad_mark_count_0", vendor_smart.c1.bad_mark_count_0, "Count");
            grid.Rows.Add("C1", "bad_mark_count_1", vendor_smart.c1.bad_mark_count_1, "Count");
            grid.Rows.Add("C1", "wp_water_mark", vendor_smart.c1.wp_water_mark, "-");
            grid.Rows.Add("C1", "slc_buf_utilization", vendor_smart.c1.slc_buf_utilization, "-");
            grid.Rows.Add("C1", "protect_mode", vendor_smart.c1.protect_mode, "-");
            grid.Rows.Add("C1", "controller_model", vendor_smart.c1.controller_model, "-");
            grid.Rows.Add("C1", "smart_version", vendor_smart.c1.smart_version, "-");
            grid.Rows.Add("C1", "flash_type", vendor_smart.c1.flash_type, "-");
            grid.Rows.Add("C1", "version", vendor_smart.c1.version, "-");
            grid.Rows.Add("C1", "read_retry_cnt", vendor_smart.c1.read_retry_cnt, "Count");
            grid.Rows.Add("C1", "wear_leveling_cnt", vendor_smart.c1.wear_leveling_cnt, "Count");
            grid.Rows.Add("C1", "allocated_lba", vendor_smart.c1.allocated_lba, "-");
            grid.Rows.Add("C1", "pe_cycle", vendor_smart.c1.pe_cycle, "-");
            grid.Rows.Add("C1", "dev_capacity", vendor_smart.c1.dev_capacity, "Byte");
            grid.Rows.Add("C1", "user_capacity", vendor_smart.c1.user_capacity, "Byte");
            grid.Rows.Add("C1", "fw_code_copy_cnt", vendor_smart.c1.fw_code_copy_cnt, "Count");
            grid.Rows.Add("C1", "cmd_timeout_cnt", vendor_smart.c1.cmd_timeout_cnt, "Count");
            grid.Rows.Add("C1", "fip_timeout_cnt", vendor_smart.c1.fip_timeout_cnt, "Count");
            grid.Rows.Add("C1", "init_spare_unit", vendor_smart.c1.init_spare_unit, "-");
            grid.Rows.Add("C1", "remain_spare_unit", vendor_smart.c1.remain_spare_unit, "-");
            grid.Rows.Add("C1", "remain_spare_block", vendor_smart.c1.remain_spare_block, "-");
            grid.Rows.Add("C1", "tot_valid_cnt", vendor_smart.c1.tot_valid_cnt, "Count");
            grid.Rows.Add("C1", "tot_valid_lca_cnt", vendor_smart.c1.tot_valid_lca_cnt, "Count");
            grid.Rows.Add("C1", "hb_retry_cnt", vendor_smart.c1.hb_retry_cnt, "Count");
            grid.Rows.Add("C1", "sb_retry_cnt", vendor_smart.c1.sb_retry_cnt, "Count");
            grid.Rows.Add("C1", "raid_ecc_retry_cnt", vendor_smart.c1.raid_ecc_retry_cnt, "Count");
            grid.Rows.Add("C1", "page_per_block", vendor_smart.c1.page_per_block, "-");
            grid.Rows.Add("C1", "lpm3_enter", vendor_smart.c1.lpm3_enter, "-");
            grid.Rows.Add("C1", "lpm3_enter_fail", vendor_smart.c1.lpm3_enter_fail, "-");
            grid.Rows.Add("C1", "lpm52_enter", vendor_smart.c1.lpm52_enter, "-");
            grid.Rows.Add("C1", "lpm52_enter_fail", vendor_smart.c1.lpm52_enter_fail, "-");
            grid.Rows.Add("C1", "d2_user_nodes_per_vb", vendor_smart.c1.d2_user_nodes_per_vb, "-");
            grid.Rows.Add("C1", "tot_z1_ecc_cnt", vendor_smart.c1.tot_z1_ecc_cnt, "Count");
            grid.Rows.Add("C1", "tot_z2_ecc_cnt", vendor_smart.c1.tot_z2_ecc_cnt, "Count");
            grid.Rows.Add("C1", "tot_z3_ecc_cnt", vendor_smart.c1.tot_z3_ecc_cnt, "Count");

            //C0
            grid.Rows.Add("C0", "e2e_err_cnt", vendor_smart.c0.e2e_err_cnt, "Count");
            // The C0 group reads from the c0 member of the same vendor SMART struct.
            grid.Rows.Add("C0", "host_apu_reset_cnt", vendor_smart.c0.host_apu_reset_cnt, "Count");
            grid.Rows.Add("C0", "host_link_down_cnt", vendor_smart.c0.host_link_down_cnt, "Count");
            grid.Rows.Add("C0", "host_high_priority_cnt", vendor_smart.c0.host_high_priority_cnt, "Count");
            grid.Rows.Add("C0", "host_low_priority_cnt", vendor_smart.c0.host_low_priority_cnt, "Count");
            grid.Rows.Add("C0", "host_tot_uncor_err_cnt", vendor_smart.c0.host_tot_uncor_err_cnt, "Count");
            grid.Rows.Add("C0", "host_tot_read_crc_err_cnt", vendor_smart.c0.host_tot_read_crc_err_cnt, "Count");
            grid.Rows.Add("C0", "host_tot_write_crc_err_cnt", vendor_smart.c0.host_tot_write_crc_err_cnt, "Count");
            grid.Rows.Add("C0", "host_write_uncor_sector_cnt", vendor_smart.c0.host_write_uncor_sector_cnt, "Count");
            grid.Rows.Add("C0", "host_err_invalid_dbl_write", vendor_smart.c0.host_err_invalid_dbl_write, "-");
            grid.Rows.Add("C0", "host_err_wrt_invalid_dbl", vendor_smart.c0.host_err_wrt_invalid_dbl, "-");
            grid.Rows.Add("C0", "host_err_persistent_internal", vendor_smart.c0.host_err_persistent_internal, "-");
            grid.Rows.Add("C0", "current_temperature", vendor_smart.c0.current_temperature, "C");
            grid.Rows.Add("C0", "min_temperature", vendor_smart.c0.min_temperature, "C");
            grid.Rows.Add("C0", "max_temperature", vendor_smart.c0.max_temperature, "C");
            grid.Rows.Add("C0", "host_lrw_crc_cnt", vendor_smart.c0.host_lrw_crc_cnt, "Count");
            grid.Rows.Add("C0", "host_pcie_axi_err_cnt", vendor_smart.c0.host_pcie_axi_err_cnt, "Count");
            grid.Rows.Add("C0", "sec_mode", vendor_smart.c0.sec_mode, "-");
            grid.Rows.Add("C0", "host_list_entry_ofst_inv_cnt", vendor_smart.c0.host_list_entry_ofst_inv_cnt, "Count");
            grid.Rows.Add("C0", "master_id", vendor_smart.c0.master_id, "-");
            grid.Rows.Add("C0", "master_pw", Common.ByteArrayToString(vendor_smart.c0.master_pw), "-");
            grid.Rows.Add("C0", "user_pw", Common.ByteArrayToString(vendor_smart.c0.user_pw), "-");
            grid.Rows.Add("C0", "nand_read_in_sectors", vendor_smart.c0.nand_read_in_sectors, "Sector");

            //C1E
            grid.Rows.Add("C1E", "previous_tot_dev_erase_cnt", vendor_smart.c1_ext.previous_tot_dev_erase_cnt, "Count");
            // The C1E group reads from c1_ext.
            grid.Rows.Add("C1E", "previous_tot_d1_erase_cnt", vendor_smart.c1_ext.previous_tot_d1_erase_cnt, "Count");
            grid.Rows.Add("C1E", "previous_tot_d2_d3_erase_cnt", vendor_smart.c1_ext.previous_tot_d2_d3_erase_cnt, "Count");
            grid.Rows.Add("C1E", "shutdown_issued", vendor_smart.c1_ext.shutdown_issued, "-");
            grid.Rows.Add("C1E", "z1_unecc_cnt", vendor_smart.c1_ext.z1_unecc_cnt, "Count");
            grid.Rows.Add("C1E", "z2_unecc_cnt", vendor_smart.c1_ext.z2_unecc_cnt, "Count");
            grid.Rows.Add("C1E", "z2_crc_cnt", vendor_smart.c1_ext.z2_crc_cnt, "Count");
            grid.Rows.Add("C1E", "z3_unecc_cnt", vendor_smart.c1_ext.z3_unecc_cnt, "Count");
            grid.Rows.Add("C1E", "z3_crc_cnt", vendor_smart.c1_ext.z3_crc_cnt, "Count");
            // ce_read_err must have at least 32 entries for this loop.
            for (int i = 0; i < 32; i++)
                grid.Rows.Add("C1E", "ce" + i.ToString() + "_read_err", vendor_smart.c1_ext.ce_read_err[i], "-");
            grid.Rows.Add("C1E", "bch_cor_suc_cnt", vendor_smart.c1_ext.bch_cor_suc_cnt, "Count");
            grid.Rows.Add("C1E", "dst_short_cmd_cnt", vendor_smart.c1_ext.dst_short_cmd_cnt, "Count");
            grid.Rows.Add("C1E", "dst_extended_cmd_cnt", vendor_smart.c1_ext.dst_extended_cmd_cnt, "Count");
            grid.Rows.Add("C1E", "d1_nand_write_in_sectors", vendor_smart.c1_ext.d1_nand_write_in_sectors, "Sector");
     

        }
        /// <summary>
        /// Shows standard SMART, then eleven selected vendor fields as rows 1C to 26 with readable
        /// names and units.
        /// </summary>
        public static void Nvme_Get_Smart_K(byte device, main_form form)
        {
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            VENDOR_SMART_5008 vendor_smart = new VENDOR_SMART_5008();

            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(rd_standard_smart);

            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            vendor_smart = Common.Byte_To_Struct<VENDOR_SMART_5008>(rd_vendor_smart);

            form.Update_Info("Decode SMART");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            Function_Common.Display_Standard_Smart(standard_smart, grid);
            // These row IDs continue after the standard SMART rows; each maps one vendor field to
            // a readable name.
            grid.Rows.Add("1C", "Flash Write Sector", vendor_smart.c1.nand_write_in_sectors, "Sector");
            grid.Rows.Add("1D", "UNC Error", vendor_smart.c0.host_tot_uncor_err_cnt, "Count");
            grid.Rows.Add("1E", "Early Bad Block Cnt", vendor_smart.c1.tot_eraly_bb_cnt, "Block");
            grid.Rows.Add("1F", "Later Bad Block Cnt", vendor_smart.c1.tot_later_bb_cnt, "Block");
            grid.Rows.Add("20", "Prog Later BB Cnt", vendor_smart.c1.d2_d3_prog_later_bb_cnt, "Block");
            grid.Rows.Add("21", "Erase Later BB Cnt", vendor_smart.c1.d2_d3_erase_later_bb_cnt, "Block");
            grid.Rows.Add("22", "User Total Erase Cnt", vendor_smart.c1.tot_d2_d3_erase_cnt, "Count");
            grid.Rows.Add("23", "User Max Erase Cnt", vendor_smart.c1.d2_d3_max_erase_cnt, "Count");
            grid.Rows.Add("24", "User Avg Erase Cnt", vendor_smart.c1.d2_d3_avg_erase_cnt, "Count");
            grid.Rows.Add("25", "Allocated LBA", vendor_smart.c1.allocated_lba, "Sector");
            grid.Rows.Add("26", "Read Retry Count", vendor_smart.c1.read_retry_cnt, "Count");
            grid.Columns[0].Width = 30;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 70;
            grid.Columns[3].Width = 100;
            form.Display_Grid();
        }
        /// <summary>
        /// Parses every file directly in folder_path, without subfolders, whose extension is
        /// exactly ".bin", using a case-sensitive compare, and runs RD_Parse_5008 on each in turn.
        /// </summary>
        public static void RD_Parse_Folder_5008(string folder_path, main_form form)
        {
            string[] files = Directory.GetFiles(folder_path);
            for (int i = 0; i < files.Length; i++)
            {
                if (Path.GetExtension(files[i]) == ".bin")
                {
                    form.Update_Info("Start Parse " + files[i]);
                    RD_Parse_5008(files[i], form);
                }
            }
        }
        /// <summary>
        /// Turns an rd_dump.bin into a folder of per-section .bin files plus an Excel workbook. The
        /// file is passed through Command.Encrypt_Data to recover the plain layout, the DUMP_HEADER
        /// must carry controller_id 5008, and a folder named after the file is created in the
        /// current directory. Sections with nonzero size are cut out by their header offsets, and
        /// SMART and the drive log go into the workbook through the Parse helpers.
        /// </summary>
        public static void RD_Parse_5008(string file_path, main_form form)
        {
            byte[] all_data;
            byte[] data;
            byte[] smart_standard;
            byte[] smart_vendor;
            byte[] sys_info;
            byte[] id_con;
            byte[] id_na;
            byte[] drive_log;
            byte[] error_info;
            byte[] uart;
            DUMP_HEADER dump_header = new DUMP_HEADER();
            all_data = System.IO.File.ReadAllBytes(file_path);
            data = new byte[all_data.Length];
            form.Update_Info("Decrypt Data");
            // The same Command.Encrypt_Data routine that produced the dump serves as the
            // decrypting step, with output the same length as the input.
            if (Command.Encrypt_Data(all_data, data, (uint)all_data.Length) == false)
            {
                form.Update_Info("Decrypt Data Fail");
                return;
            }
            dump_header = Common.Byte_To_Struct<DUMP_HEADER>(data);
            // Rejects dumps made by other controller paths before any folder or file is created.
            if (dump_header.controller_id != 5008)
            {
                form.Update_Info("Not PS5008 Dump bin");
                return;
            }
            // For example, an input C:\logs\rd_dump.bin gives <current dir>\rd_dump\. The trailing
            // backslash lets file names be appended directly.
            string directory = System.IO.Directory.GetCurrentDirectory() + "\\" + System.IO.Path.GetFileNameWithoutExtension(file_path) + "\\";
            form.Update_Info("Create Directory");
            if (Common.Create_Directory(directory) == false)
            {
                form.Update_Info("Create Directory " + directory + " Fail");
                return;
            }

            form.Update_Info("Create File");
            string file = directory + "PCIe_Device_Info_5008.xlsx";
            try
            {
                // The template workbook is written from resources over any file of the same name
                // before Excel opens it.
                System.IO.File.WriteAllBytes(file, Properties.Resources.PCIe_DeviceInfo_5008);
            }
            catch (Exception ex)
            {
                form.Update_Info("Create File Fail, " + ex.Message);
                return;
            }
            form.Update_Info("Parse Data");
            // Each section's offset and size come from the decrypted header, and Array.Copy throws
            // if offset plus size runs past the data.
            if (dump_header.infoblock_size != 0)
            {
                byte[] infoblock = new byte[dump_header.infoblock_size];
                Array.Copy(data, dump_header.infoblock_offset, infoblock, 0, dump_header.infoblock_size);
                form.Update_Info("Save Infoblock 'infoblock.bin'");
                if (Common.Byte_To_File(directory + "infoblock.bin", infoblock) == false)
                {
                    form.Update_Info("Save Infoblock Fail");
                    return;
                }
            }
            if (dump_header.system_info_size != 0)
            {
                sys_info = new byte[dump_header.system_info_size];
                Array.Copy(data, dump_header.system_info_offset, sys_info, 0, dump_header.system_info_size);
                form.Update_Info("Save System Info 'system_info.bin'");
                if (Common.Byte_To_File(directory + "system_info.bin", sys_info) == false)
                {
                    form.Update_Info("Save System Info Fail");
                    return;
                }
            }
            if (dump_header.identify_controller_size != 0)
            {
                id_con = new byte[dump_header.identify_controller_size];
                Array.Copy(data, dump_header.identify_controller_offset, id_con, 0, dump_header.identify_controller_size);
                form.Update_Info("Save Identify Controller 'id_con.bin'");
                if (Common.Byte_To_File(directory + "id_con.bin", id_con) == false)
                {
                    form.Update_Info("Save Identify Controller Fail");
                    return;
                }
            }
            if (dump_header.identify_namespace_size != 0)
            {
                id_na = new byte[dump_header.identify_namespace_size];
                Array.Copy(data, dump_header.identify_namespace_offset, id_na, 0, dump_header.identify_namespace_size);
                form.Update_Info("Save Identify Namespace 'id_na.bin'");
                if (Common.Byte_To_File(directory + "id_na.bin", id_na) == false)
                {
                    form.Update_Info("Save Identify Namespace Fail");
                    return;
                }
            }
            if (dump_header.error_information_size != 0)
            {
                error_info = new byte[dump_header.error_information_size];
                Array.Copy(data, dump_header.error_information_offset, error_info, 0, dump_header.error_information_size);
                form.Update_Info("Save Error Info 'error_info.bin'");
                if (Common.Byte_To_File(directory + "error_info.bin", error_info) == false)
                {
                    form.Update_Info("Save Error Info Fail");
                    return;
                }
            }
            if (dump_header.uart_log_size != 0)
            {
                uart = new byte[dump_header.uart_log_size];
                Array.Copy(data, dump_header.uart_log_offset, uart, 0, dump_header.uart_log_size);
                form.Update_Info("Save Uart Log 'uart.bin'");
                if (Common.Byte_To_File(directory + "uart.bin", uart) == false)
                {
                    form.Update_Info("Save Uart Log Fail");
                    return;
                }
            }
            Excel.Application excelApp;
            Excel._Workbook workbook = null;
            try
            {
                // Excel is started through COM interop. Turning DisplayAlerts off suppresses its
                // prompts, so SaveAs over the existing file does not wait for input.
                excelApp = new Excel.Application();

                excelApp.DisplayAlerts = false;
                workbook = excelApp.Workbooks.Open(file);
                workbook.Activate();

                if (dump_header.standard_smart_size != 0)
                {
                    // Excel sheet indices start at 1. The Parse helpers receive only excelApp and
                    // not a sheet, so the target sheet is activated before each call: sheet 3 for
                    // SMART and sheet 5 for the drive log.
                    Excel._Worksheet excelWorkSheet = (Excel._Worksheet)workbook.Worksheets[3];
                    excelWorkSheet.Activate();
                    smart_standard = new byte[dump_header.standard_smart_size];
                    Array.Copy(data, dump_header.standard_smart_offset, smart_standard, 0, dump_header.standard_smart_size);
                    Parse.Standard_Smart(excelApp, smart_standard);
                }
                if (dump_header.vendor_smart_size != 0)
                {
                    Excel._Worksheet excelWorkSheet = (Excel._Worksheet)workbook.Worksheets[3];
                    excelWorkSheet.Activate();
                    smart_vendor = new byte[dump_header.vendor_smart_size];
                    Array.Copy(data, dump_header.vendor_smart_offset, smart_vendor, 0, dump_header.vendor_smart_size);
                    Parse.Vendor_Smart_5008(excelApp, smart_vendor);
                }
                if (dump_header.drive_size != 0)
                {
                    Excel._Worksheet excelWorkSheet = (Excel._Worksheet)workbook.Worksheets[5];
                    excelWorkSheet.Activate();
                    drive_log = new byte[dump_header.drive_size];
                    Array.Copy(data, dump_header.drive_offset, drive_log, 0, dump_header.drive_size);
                    // The drive log goes to the workbook and is also saved raw as drive.bin.
                    Parse.Drive_Log_5008(excelApp, dump_header.drive_size, drive_log);
                    form.Update_Info("Save Drive Log 'drive.bin'");
                    if (Common.Byte_To_File(directory + "drive.bin", drive_log) == false)
                    {
                        form.Update_Info("Save Drive Log Fail");
                        return;
                    }
                }
                // SaveAs writes back to the same path the template was copied to.
                workbook.SaveAs(file);
                form.Update_Info("Save Excel 'PCIe_Device_Info_5008.xlsx'");
                workbook.Close(false);
                excelApp.Quit();
                // Releases the interop reference to the application after Quit.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApp);
            }
            catch (Exception ex)
            {
                form.Update_Info("Create Excel Fail, " + ex.Message);
            }
        }
        /// <summary>
        /// NVMe dump: reads system info, infoblock, standard and vendor SMART, Identify Controller,
        /// Identify Namespace, the error log, drive log and UART log. It lays them behind a
        /// DUMP_HEADER, encrypts them and saves rd_dump.bin. Only the dbt and variable table
        /// sections stay empty. Any failed read stops before a file is written.
        /// </summary>
        public static void Nvme_Rd_Dump(byte device, main_form form)
        {
            byte[] rd_system_info = new byte[4096];
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            byte[] rd_id_control = new byte[4096];
            byte[] rd_id_name_space = new byte[4096];
            byte[] rd_uart = new byte[4096];
            byte[] rd_infoblock;
            byte[] rd_error_info;
            byte[] rd_drive_log;
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            ADMIN_IDENTIFY_CONTROLLER id_controller = new ADMIN_IDENTIFY_CONTROLLER();
            DUMP_HEADER dump_header = new DUMP_HEADER();
            UInt32 table_info_block_size;
            UInt32 error_info_size;
            UInt32 drive_log_size;
            byte[] all_data;
            byte[] data;

            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
            {
                form.Update_Info("Dump System Info Fail");
                return;
            }
            system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);
            // The infoblock and drive log sizes both come from system info sector counts, so
            // system info is read first.
            table_info_block_size = system_info.out_size.dump_system_table_info_block * 512;
            rd_infoblock = new byte[table_info_block_size];
            form.Update_Info("Dump Infoblock");
            if (Command.Nvme_Dump_Infoblock_5008(device, table_info_block_size, rd_infoblock) == false)
            {
                form.Update_Info("Dump Infoblock Fail");
                return;
            }
            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            form.Update_Info("Dump Identify Controller");
            if (Command.Identify_Controller(device, 0, rd_id_control) != 0)
            {
                form.Update_Info("Dump Identify Controller Fail");
                return;
            }
            id_controller = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(rd_id_control);
            form.Update_Info("Dump Identify Namespace");
            if (Command.Identify_Namespace(device, 0, rd_id_name_space) != 0)
            {
                form.Update_Info("Dump Identify Namespace Fail");
                return;
            }
            // ELPE is zero-based and error log entries are 64 bytes each. ELPE 63 gives 64
            // entries, 4096 bytes.
            error_info_size = (id_controller.ELPE + 1u) * 64;
            rd_error_info = new byte[error_info_size];
            form.Update_Info("Dump Error Information");
            if (Command.Get_Error_Information(device, 0, rd_error_info, error_info_size) != 0)
            {
                form.Update_Info("Dump Error Information Fail");
                return;
            }
            drive_log_size = system_info.out_size.dump_system_table_drive_log * 512;
            rd_drive_log = new byte[drive_log_size];
            form.Update_Info("Dump Drive Log");
            if (Command.Nvme_Dump_Drive_Log_5008(device, drive_log_size, rd_drive_log) == false)
            {
                form.Update_Info("Dump Drive Log Fail");
                return;
            }
            form.Update_Info("Dump Uart Log");
            if (Command.Nvme_Dump_Uart_Log_5008(device, rd_uart) == false)
            {
                form.Update_Info("Dump Uart Log Fail");
                return;
            }
            // Layout: the header, the infoblock, then five 4096-byte sections (standard SMART,
            // vendor SMART, system info, Identify Controller, Identify Namespace), the error log,
            // the drive log and the UART log. With a 4096-byte infoblock and ELPE 63 these start
            // at 4608, 8704, 12800, 16896, 20992, 25088 (error log) and 29184 (drive log), and
            // UART follows the drive log.
            dump_header.infoblock_size = table_info_block_size;
            dump_header.infoblock_offset = 512;
            dump_header.standard_smart_size = 4096;
            dump_header.standard_smart_offset = 512 + table_info_block_size;
            dump_header.vendor_smart_size = 4096;
            dump_header.vendor_smart_offset = 512 + table_info_block_size + 4096;
            dump_header.system_info_size = 4096;
            dump_header.system_info_offset = 512 + table_info_block_size + 4096 * 2;
            dump_header.identify_controller_size = 4096;
            dump_header.identify_controller_offset = 512 + table_info_block_size + 4096 * 3;
            dump_header.identify_namespace_size = 4096;
            dump_header.identify_namespace_offset = 512 + table_info_block_size + 4096 * 4;
            dump_header.dbt_size = 0;
            dump_header.dbt_offset = 0;
            dump_header.error_information_size = error_info_size;
            dump_header.error_information_offset = 512 + table_info_block_size + 4096 * 5;
            dump_header.variable_table_size = 0;
            dump_header.variable_table_offset = 0;
            dump_header.drive_size = drive_log_size;
            dump_header.drive_offset = 512 + table_info_block_size + 4096 * 5 + error_info_size;
            dump_header.uart_log_size = 4096;
            dump_header.uart_log_offset = 512 + table_info_block_size + 4096 * 5 + error_info_size + drive_log_size;
            dump_header.controller_id = 5008;
            // The total length is the UART offset plus 4096, so the last section ends exactly at
            // the buffer's end.
            all_data = new byte[512 + table_info_block_size + 4096 * 5 + error_info_size + drive_log_size + 4096];
            data = new byte[512 + table_info_block_size + 4096 * 5 + error_info_size + drive_log_size + 4096];
            Array.Copy(Common.Struct_To_Byte<DUMP_HEADER>(dump_header), 0, all_data, 0, 512);
            Array.Copy(rd_infoblock, 0, all_data, dump_header.infoblock_offset, dump_header.infoblock_size);
            Array.Copy(rd_standard_smart, 0, all_data, dump_header.standard_smart_offset, dump_header.standard_smart_size);
            Array.Copy(rd_vendor_smart, 0, all_data, dump_header.vendor_smart_offset, dump_header.vendor_smart_size);
            Array.Copy(rd_system_info, 0, all_data, dump_header.system_info_offset, dump_header.system_info_size);
            Array.Copy(rd_id_control, 0, all_data, dump_header.identify_controller_offset, dump_header.identify_controller_size);
            Array.Copy(rd_id_name_space, 0, all_data, dump_header.identify_namespace_offset, dump_header.identify_namespace_size);
            Array.Copy(rd_error_info, 0, all_data, dump_header.error_information_offset, dump_header.error_information_size);
            Array.Copy(rd_drive_log, 0, all_data, dump_header.drive_offset, dump_header.drive_size);
            Array.Copy(rd_uart, 0, all_data, dump_header.uart_log_offset, dump_header.uart_log_size);
            form.Update_Info("Encrypt Data");
            // The length passed must match both buffers, so it repeats the same sum.
            if (Command.Encrypt_Data(all_data, data, 512 + table_info_block_size + 4096 * 5 + error_info_size + drive_log_size + 4096) == false)
            {
                form.Update_Info("Encrypt Data Fail");
                return;
            }
            form.Update_Info("Save Bin 'rd_dump.bin'");
            if (Common.Byte_To_File("rd_dump.bin", data) == false)
                form.Update_Info("Save Bin Fail");
        }
        /// <summary>
        /// Sends the 5008 clear-SMART command once and reports the result.
        /// </summary>
        public static void Nvme_Clear_Smart(byte device, main_form form)
        {
            form.Update_Info("Clear SMART");
            if (Command.Nvme_Clear_Smart_5008(device) == false)
            {
                form.Update_Info("Clear SMART Fail");
                return;
            }
            form.Update_Info("Clear SMART Success");
        }
        /// <summary>
        /// Runs an RMA check. It loads an RMA burner from resources, takes a full NVMe dump, reads
        /// sorting status bits from system info, appends one summary row to rma_data_5008.csv and
        /// shows every check as PASS or FAIL. Unlike Nvme_Rd_Dump, a failed read only clears the RD
        /// Dump flag while the remaining reads still run. Each stage needs the earlier flag, so a
        /// failed burner load leaves every check at FAIL.
        /// </summary>
        public static void Nvme_RMA_Info(byte device, main_form form)
        {
            string field="";
            byte[] rd_system_info = new byte[4096];
            byte[] rd_standard_smart = new byte[4096];
            byte[] rd_vendor_smart = new byte[4096];
            byte[] rd_id_control = new byte[4096];
            byte[] rd_id_name_space = new byte[4096];
            byte[] rd_uart = new byte[4096];
            byte[] rd_infoblock;
            byte[] rd_error_info;
            byte[] rd_drive_log;
            byte[] rd_flash_id = new byte[1024];
            UInt32 infoblock_size = 0;
            UInt32 error_info_size = 0;
            UInt32 drive_log_size = 0;
            string rma_file_path = "rma_data_5008.csv";
            string rma_file_title = "";
            int rma_line_count=0;
            string rma_file_data = "";
            SYSTEM_INFO_5008 system_info = new SYSTEM_INFO_5008();
            ADMIN_IDENTIFY_CONTROLLER id_controller = new ADMIN_IDENTIFY_CONTROLLER();
            DUMP_HEADER dump_header = new DUMP_HEADER();
            ADMIN_IDENTIFY_NAMESPACE id_name_space = new ADMIN_IDENTIFY_NAMESPACE();
            VENDOR_SMART_5008 vendor_smart = new VENDOR_SMART_5008();
            INFOBLOCK_5008 infoblock = new INFOBLOCK_5008();
            // Holds one pass flag per check. All start false and stay false unless their stage
            // runs and passes. The keys also become the names listed in the CSV's Error Item
            // column.
            Dictionary<string, bool> testResult = new Dictionary<string, bool>
            {
                {"Load Burner",false },
                {"RD Dump",false },
                {"SP896",false },
                {"SP311",false },
                {"SP630",false },
                {"SP630 RMW",false },
                {"SP LPM",false },
                {"Save Log",false }
            };
            byte[] burner = fae_tool.Properties.Resources.rma_5008;

            // The RMA burner gets 300000 ms, or five minutes, of self-test wait inside
            // Nvme_Isp_Burner.
            if (Nvme_Isp_Burner(device, burner, 300000, form) == false)
            {
                testResult["Load Burner"] = false;
            }
            else
                testResult["Load Burner"] = true;
            if (testResult["Load Burner"] == true)
            {
                // RD Dump starts true and any failed step clears it. Later steps keep running and
                // still decode whatever their buffers hold.
                testResult["RD Dump"] = true;
                form.Update_Info("Dump System Info");
                if (Command.Nvme_Dump_System_Info_5008(device, rd_system_info) == false)
                {
                    form.Update_Info("Dump System Info Fail");
                    testResult["RD Dump"] = false;
                }
                system_info = Common.Byte_To_Struct<SYSTEM_INFO_5008>(rd_system_info);

                infoblock_size = system_info.out_size.dump_system_table_info_block * 512;
                rd_infoblock = new byte[infoblock_size];
                form.Update_Info("Dump Infoblock");
                if (Command.Nvme_Dump_Infoblock_5008(device, infoblock_size, rd_infoblock) == false)
                {
                    form.Update_Info("Dump Infoblock Fail");
                    testResult["RD Dump"] = false;
                }
                infoblock = Common.Byte_To_Struct<INFOBLOCK_5008>(rd_infoblock);

                form.Update_Info("Dump Standard SMART");
                if (Command.Get_Standard_Smart(device, 0, rd_standard_smart) != 0)
                {
                    form.Update_Info("Dump Standard SMART Fail");
                    testResult["RD Dump"] = false;
                }
                form.Update_Info("Dump Vendor SMART");
                if (Command.Nvme_Dump_Vendor_Smart_5008(device, rd_vendor_smart) == false)
                {
                    form.Update_Info("Dump Vendor SMART Fail");
                    testResult["RD Dump"] = false;
                }
                vendor_smart = Common.Byte_To_Struct<VENDOR_SMART_5008>(rd_vendor_smart);

                form.Update_Info("Dump Identify Controller");
                if (Command.Identify_Controller(device, 0, rd_id_control) != 0)
                {
                    form.Update_Info("Dump Identify Controller Fail");
                    testResult["RD Dump"] = false;
                }
                id_controller = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(rd_id_control);
                form.Update_Info("Dump Identify Namespace");
                if (Command.Identify_Namespace(device, 0, rd_id_name_space) != 0)
                {
                    form.Update_Info("Dump Identify Namespace Fail");
                    testResult["RD Dump"] = false;
                }
                id_name_space = Common.Byte_To_Struct<ADMIN_IDENTIFY_NAMESPACE>(rd_id_name_space);
                // The error log size follows from Identify Controller's ELPE, as in Nvme_Rd_Dump.
                error_info_size = (id_controller.ELPE + 1u) * 64;
                rd_error_info = new byte[error_info_size];
                form.Update_Info("Dump Error Information");
                if (Command.Get_Error_Information(device, 0, rd_error_info, error_info_size) != 0)
                {
                    form.Update_Info("Dump Error Information Fail");
                    testResult["RD Dump"] = false;
                }
                drive_log_size = system_info.out_size.dump_system_table_drive_log * 512;
                rd_drive_log = new byte[drive_log_size];
                form.Update_Info("Dump Drive Log");
                if (Command.Nvme_Dump_Drive_Log_5008(device, drive_log_size, rd_drive_log) == false)
                {
                    form.Update_Info("Dump Drive Log Fail");
                    testResult["RD Dump"] = false;
                }
                form.Update_Info("Dump Uart Log");
                if (Command.Nvme_Dump_Uart_Log_5008(device, rd_uart) == false)
                {
                    form.Update_Info("Dump Uart Log Fail");
                    testResult["RD Dump"] = false;
                }
                // Uses the same layout and offsets as Nvme_Rd_Dump, so RD_Parse_5008 can read the
                // file.
                dump_header.infoblock_size = infoblock_size;
                dump_header.infoblock_offset = 512;
                dump_header.standard_smart_size = 4096;
                dump_header.standard_smart_offset = 512 + infoblock_size;
                dump_header.vendor_smart_size = 4096;
                dump_header.vendor_smart_offset = 512 + infoblock_size + 4096;
                dump_header.system_info_size = 4096;
                dump_header.system_info_offset = 512 + infoblock_size + 4096 * 2;
                dump_header.identify_controller_size = 4096;
                dump_header.identify_controller_offset = 512 + infoblock_size + 4096 * 3;
                dump_header.identify_namespace_size = 4096;
                dump_header.identify_namespace_offset = 512 + infoblock_size + 4096 * 4;
                dump_header.dbt_size = 0;
                dump_header.dbt_offset = 0;
                dump_header.error_information_size = error_info_size;
                dump_header.error_information_offset = 512 + infoblock_size + 4096 * 5;
                dump_header.variable_table_size = 0;
                dump_header.variable_table_offset = 0;
                dump_header.drive_size = drive_log_size;
                dump_header.drive_offset = 512 + infoblock_size + 4096 * 5 + error_info_size;
                dump_header.uart_log_size = 4096;
                dump_header.uart_log_offset = 512 + infoblock_size + 4096 * 5 + error_info_size + drive_log_size;
                dump_header.controller_id = 5008;
                
                byte[] all_data = new byte[512 + infoblock_size + 4096 * 5 + error_info_size + drive_log_size + 4096];
                byte[] data = new byte[512 + infoblock_size + 4096 * 5 + error_info_size + drive_log_size + 4096];
                Array.Copy(Common.Struct_To_Byte<DUMP_HEADER>(dump_header), 0, all_data, 0, 512);
                Array.Copy(rd_infoblock, 0, all_data, dump_header.infoblock_offset, dump_header.infoblock_size);
                Array.Copy(rd_standard_smart, 0, all_data, dump_header.standard_smart_offset, dump_header.standard_smart_size);
                Array.Copy(rd_vendor_smart, 0, all_data, dump_header.vendor_smart_offset, dump_header.vendor_smart_size);
                Array.Copy(rd_system_info, 0, all_data, dump_header.system_info_offset, dump_header.system_info_size);
                Array.Copy(rd_id_control, 0, all_data, dump_header.identify_controller_offset, dump_header.identify_controller_size);
                Array.Copy(rd_id_name_space, 0, all_data, dump_header.identify_namespace_offset, dump_header.identify_namespace_size);
                Array.Copy(rd_error_info, 0, all_data, dump_header.error_information_offset, dump_header.error_information_size);
                Array.Copy(rd_drive_log, 0, all_data, dump_header.drive_offset, dump_header.drive_size);
                Array.Copy(rd_uart, 0, all_data, dump_header.uart_log_offset, dump_header.uart_log_size);
                // The file is encrypted and saved only if every read passed. An encryption failure
                // clears the flag, and nothing is saved.
                if (testResult["RD Dump"] == true)
                {
                    form.Update_Info("Encrypt Data");
                    if (Command.Encrypt_Data(all_data, data, 512 + infoblock_size + 4096 * 5 + error_info_size + drive_log_size + 4096) == false)
                    {
                        form.Update_Info("Encrypt Data Fail");
                        testResult["RD Dump"] = false;
                    }
                    else
                    {
                        form.Update_Info("Save Bin 'rd_dump.bin'");
                        if (Common.Byte_To_File("rd_dump.bin", data) == false)
                        {
                            form.Update_Info("Save Bin Fail");
                            testResult["RD Dump"] = false;
                        }
                    }
                }
            }
            // Sorting results and the CSV row depend on a good dump, so they are skipped when RD
            // Dump failed.
            if(testResult["RD Dump"] == true)
            {
                testResult["Save Log"] = true;
                // A new CSV gets the title line and RMA No. 1. For an existing file, its line
                // count, title included, becomes the next RMA No.: a title plus three rows gives
                // 4. A failed count clears Save Log, so no row is written.
                if(!File.Exists(rma_file_path)) {
                    rma_file_title = "RMA No., Model Name, Serial Number, FW Version, IC Type, LBA, SSD Capacity, Physical Size, Flash Type, Channel Number, CE Number, Flash ID, Flash Maker, DDR Size, Write Protect, Good Card Mark, Early Bad Block Count, Later Bad Block Count, ECC Count, AVG Erase Count, Max Erase Count, Result, Error Item";
                    rma_line_count = 1;
                   }
                else
                {
                    try
                    {
                        rma_line_count = System.Linq.Enumerable.Count(File.ReadLines(rma_file_path));
                    }
                    catch (Exception)
                    {
                        form.Update_Info("Read Info File Fail");
                        testResult["Save Log"] = false;
                    }
                }
                // sorting_status bits 0x80, 0x40, 0x20, 0x10 and 0x08 each mark one failed check:
                // SP896, SP311, SP630, SP630 RMW and SP LPM. A clear bit means pass, and other
                // bits are ignored.
                if ((system_info.system_sta_log.sorting_status & 0x80) == 0x80)
                    testResult["SP896"] = false;
                else
                    testResult["SP896"] = true;
                if ((system_info.system_sta_log.sorting_status & 0x40) == 0x40)
                    testResult["SP311"] = false;
                else
                    testResult["SP311"] = true;
                if ((system_info.system_sta_log.sorting_status & 0x20) == 0x20)
                    testResult["SP630"] = false;
                else
                    testResult["SP630"] = true;
                if ((system_info.system_sta_log.sorting_status & 0x10) == 0x10)
                    testResult["SP630 RMW"] = false;
                else
                    testResult["SP630 RMW"] = true;
                if ((system_info.system_sta_log.sorting_status & 0x08) == 0x08)
                    testResult["SP LPM"] = false;
                else
                    testResult["SP LPM"] = true;
            }
            if (testResult["Save Log"] == true)
            {
                form.Update_Info("Decode Data");
                // Fields follow the title's column order and are joined with ", ". Char-array
                // fields such as model, serial, firmware and IC version are taken whole, including
                // any padding characters.
                rma_file_data = rma_line_count.ToString()+", ";
                field = new string(id_controller.MN);
                rma_file_data = rma_file_data + field + ", ";
                field = new string(id_controller.SN);
                rma_file_data = rma_file_data + field + ", ";
                field = new string(id_controller.FR);
                rma_file_data = rma_file_data + field + ", ";
                field = new string(system_info.controller_ic_version);
                rma_file_data = rma_file_data + field + ", ";
                // Capacity is computed as in the device info views: 2^LBADS bytes per sector times
                // NSZE, over 2^20.
                UInt64 format = ((UInt64)0x02) << (id_name_space.LBAFx[id_name_space.FLBAS & 0x0f].LBADS - 1);
                UInt64 ssd = id_name_space.NSZE * format / 1024 / 1024;
                rma_file_data = rma_file_data + id_name_space.NSZE.ToString()+", ";
                rma_file_data = rma_file_data + ssd.ToString()+" MB, ";
                // The physical size is snapped to a nearby power of two as in the device info
                // views, so 1000 raw becomes 1024 MB.
                int phy_size = (int)(system_info.flash_conf.ce_number * system_info.flash_conf.block_per_ce * system_info.flash_conf.block_size);
                int i;
                for (i = 0; i < 21; i++)
                {
                    if (phy_size > (2 << i) * 0.8 && phy_size < (2 << i) * 1.2)
                    {
                        phy_size = (2 << i);
                        break;
                    }
                }
                rma_file_data = rma_file_data + phy_size.ToString() + " MB, ";
                if (system_info.flash_conf.bit_per_die == 1)
                    field= "SLC";
                else if (system_info.flash_conf.bit_per_die == 2)
                    field = "MLC";
                else if (system_info.flash_conf.bit_per_die == 3)
                    field = "TLC";
                else if (system_info.flash_conf.bit_per_die == 19)
                    field = "HP_TLC";
                rma_file_data = rma_file_data + field + "_" + system_info.flash_conf.page_size.ToString()+", ";
                rma_file_data = rma_file_data + system_info.flash_conf.channel_number.ToString()+", ";
                rma_file_data = rma_file_data + system_info.flash_conf.ce_number.ToString()+", ";
                form.Update_Info("Scan Flash ID");
                // A failed flash ID read returns here, skipping both the CSV row and the result
                // grid.
                if (Command.Nvme_Get_All_Flash_Id_5008(device, rd_flash_id) == false)
                {
                    form.Update_Info("Get All Flash Id Fail");
                    return;
                }
                // Only the first CE's 8 ID bytes go into the row.
                rma_file_data = rma_file_data + rd_flash_id[0].ToString("X2") + " " + rd_flash_id[1].ToString("X2") + " " + rd_flash_id[2].ToString("X2") + " " + rd_flash_id[3].ToString("X2") + " " + rd_flash_id[4].ToString("X2") + " " + rd_flash_id[5].ToString("X2") + " " + rd_flash_id[6].ToString("X2") + " " + rd_flash_id[7].ToString("X2") + ", ";
                if (system_info.flash_conf.flash_maker == 152)
                    field= "TOSHIBA";
                else if (system_info.flash_conf.flash_maker == 44)
                    field = "MICRON";
                else if (system_info.flash_conf.flash_maker == 137)
                    field = "INTEL";
                else if (system_info.flash_conf.flash_maker == 173)
                    field = "HYNIX";
                else if (system_info.flash_conf.flash_maker == 236)
                    field = "SAMSUNG";
                rma_file_data = rma_file_data + field+", ";
                // The DDR size is taken from system_set.ddr_total_size and labelled MB.
                rma_file_data = rma_file_data + system_info.system_set.ddr_total_size.ToString() + " MB, ";
                if (system_info.system_sta_log.write_protect == 0)
                    field = "Normal";
                else if (system_info.system_sta_log.write_protect == 1)
                    field = "WP";
                else if (system_info.system_sta_log.write_protect == 2)
                    field = "Table Error";
                rma_file_data = rma_file_data + field+", ";
                // Same bit tests as the device info view, but taken from the decoded infoblock's
                // good_card_mark field rather than a raw byte offset.
                if ((infoblock.good_card_mark & 0x01) == 0x01)
                    field = "F1 : OK";
                else
                    field = "F1 : None";
                if ((infoblock.good_card_mark & 0x02) == 0x02)
                    field += "  QC : OK";
                else
                    field += "  QC : None";
                if ((infoblock.good_card_mark & 0x05) == 0x05)
                    field += "  Self Burn : OK";
                else
                    field += "  Self Burn : None";
                if ((infoblock.good_card_mark & 0x10) == 0x10)
                    field += "  F1 + Build Bad Table : OK";
                rma_file_data = rma_file_data + field+", ";
                rma_file_data = rma_file_data+vendor_smart.c1.tot_eraly_bb_cnt.ToString()+", ";
                rma_file_data = rma_file_data+(vendor_smart.c1.tot_later_bb_cnt).ToString()+", ";
                rma_file_data = rma_file_data+(vendor_smart.c1.copy_ecc_err_cnt).ToString() + ", ";
                rma_file_data = rma_file_data + (vendor_smart.c1.d2_d3_avg_erase_cnt).ToString() + ", ";
                rma_file_data = rma_file_data + (vendor_smart.c1.d2_d3_max_erase_cnt).ToString() + ", ";
                // Pass requires every flag to be true. Save Log is true at this point, so the
                // reason lists only failed earlier checks, each preceded by a space; SP311 and SP
                // LPM failing give " SP311 SP LPM".
                bool isPass = true;
                string reason = "";
                for (int i1=0;i1 < testResult.Count;i1++){
                    if (testResult.Values.ElementAt(i1) == false)
                    {
                        isPass = false;
                        reason = reason+" "+testResult.Keys.ElementAt(i1) ;
                    }
                }
                if (isPass)
                {
                    rma_file_data += "Pass, ";
                }
                else
                {
                    rma_file_data += "Fail, ";
                }
                rma_file_data = rma_file_data + reason + ", ";

                form.Update_Info("Save Data 'rma_data_5008.csv'");
                try
                {
                    // The file is opened in append mode. The title is written only when the file
                    // did not exist at the earlier check.
                    using (StreamWriter writer = new StreamWriter(rma_file_path, true))
                    {
                        if (string.Compare(rma_file_title,"")!=0)
                            writer.WriteLine(rma_file_title);
                        writer.WriteLine(rma_file_data);
                    }
                }
                catch (Exception)
                {
                    form.Update_Info("Save RMA Info Fail");
                    
                }
            }
            // The grid is filled on every path except the flash ID failure, so a failed burner
            // load still shows all eight checks as FAIL.
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Item", "Item");
            grid.Columns.Add("Result", "Result");
            for (int i = 0; i < testResult.Count; i++)
            {
                if (testResult.Values.ElementAt(i) == true)
                {
                    grid.Rows.Add(testResult.Keys.ElementAt(i), "PASS");
                }
                else
                {
                    grid.Rows.Add(testResult.Keys.ElementAt(i), "FAIL");
                }
            }
            grid.Columns[0].Width = 200;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }
    }
}
