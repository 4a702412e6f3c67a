/*
 * Runs vendor maintenance and diagnostic jobs on one storage device through static entry points,
 * each taking a device number and the main form, which shows status text and result grids. Each
 * entry point runs a fixed sequence of Command and Function_Common calls and stops at the first
 * failure after posting a message. Returned byte buffers are decoded into structs with
 * Common.Byte_To_Struct. Most paths first require running mode 3, or first load a burner image
 * from a file or from the bundled fw_5007 resource. Long device operations are polled with
 * Nvme_Get_Status_5007 until progress reaches 100. Results go to a grid on the form, a log named
 * after the serial number, an Excel workbook or an encrypted dump file.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using PARENT = main_form;
using System.Threading;

namespace fae_tool
{
    /// <summary>
    /// Holds only static routines; no state is kept between calls beyond the device number and form
    /// each one receives.
    /// </summary>
    class Function_5007
    {
        /// <summary>
        /// Sends the FW section of a firmware bundle file with the SCSI download and commit
        /// commands. The section is cut from the file before the mode check, so a malformed file
        /// throws even when the device is in the wrong mode. Nothing is sent unless the running
        /// mode is 3.
        /// </summary>
        public static void Scsi_Dlmc(byte device, String file_path, PARENT form)
        {
            byte[] org_byte = File.ReadAllBytes(file_path);
            BIN_HEADER_5007 header = new BIN_HEADER_5007();
            uint dst_offset, boot2_burner_size, boot2_fw_size, burner_size, fw_size;

            // The header struct is laid over the start of the file. The payload begins at byte 512
            // with four sections in the order boot2 burner, boot2 FW, burner, FW.
            header = Common.Byte_To_Struct<BIN_HEADER_5007>(org_byte);
            dst_offset = 512;
            // Every section size in the header is stored in the opposite byte order, so each one
            // is passed through Endian_Swap before use.
            boot2_burner_size = Common.Endian_Swap(header.boot2_burner_bin_size);
            boot2_fw_size = Common.Endian_Swap(header.boot2_fw_bin_size);
            burner_size = Common.Endian_Swap(header.burner_bin_size);
            fw_size = Common.Endian_Swap(header.fw_bin_size);
            byte[] dlmc_byte = new byte[fw_size];
            // FW starts after the 512-byte header and the three earlier sections. For example,
            // with each earlier section 0x10000 bytes long, FW starts at 512 + 3 × 65536 = 197120.
            // If the sizes reach past the end of the file, Array.Copy throws.
            Array.Copy(org_byte, (dst_offset + boot2_burner_size + boot2_fw_size + burner_size), dlmc_byte, 0, fw_size);

            form.Update_Info("Check FW Mode");
            // Any running mode other than 3 ends the routine with no command sent to the device.
            if (Function_Common.Scsi_Get_Running_Mode(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Firmware Download");
            // Commit runs only after a zero return from download. A nonzero return from either
            // step stops the sequence, and its failure text is the last message shown.
            if (Command.Scsi_Firmware_Download(device, dlmc_byte, fw_size) != 0)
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
        /// Maps a logical block address to a physical cluster address. It checks the LBA against
        /// the size of namespace 0, reads that block, then asks the vendor block-info command about
        /// the same LBA.
        /// </summary>
        public static void Nvme_Lba_to_Pca(byte device, UInt64 lba, PARENT form)
        {
            byte[] page_buffer = new byte[512];
            byte[] id_buffer = new byte[7096];
            FORCE_BAD_BLOCK_IIFO sForceBBInfo = new FORCE_BAD_BLOCK_IIFO();
            ADMIN_IDENTIFY_NAMESPACE sNameSpace = new ADMIN_IDENTIFY_NAMESPACE();

            form.Update_Info("Logical Block Address : 0x" + lba.ToString("X8"));
            form.Update_Info("Identify Namespace");
            if (Command.Identify_Namespace(device, 0, id_buffer) != 0)
            {
                form.Update_Info("Identify Namespace Fail");
                return;
            }
            sNameSpace = Common.Byte_To_Struct<ADMIN_IDENTIFY_NAMESPACE>(id_buffer);
            // Valid LBAs run from 0 to NSZE − 1. For example, NSZE 0x1000 accepts 0x0 to 0xFFF and
            // rejects 0x1000, and the message prints that range.
            if (lba >= sNameSpace.NSZE)
            {
                form.Update_Info("LBA Out Of Range(0x0 ~ 0x" + (sNameSpace.NSZE - 1).ToString("X8") + ")");
                return;
            }
            form.Update_Info("Read");
            // Reads one block at the LBA into the 512-byte page_buffer. The same buffer is then
            // handed to the block-info command, and its reply is what gets decoded below.
            if (Command.Read(device, 0, 1, lba, page_buffer, 512) != 0)
            {
                form.Update_Info("Read Fail");
                return;
            }
            form.Update_Info("Get Block Info");
            // The LBA is cast to uint for this command, so only its low 32 bits are passed.
            if (Command.Nvme_Get_Force_Bad_Block_Info_5007(device, (uint)lba, page_buffer) == false)
            {
                form.Update_Info("Get Block Info Fail");
                return;
            }
            sForceBBInfo = Common.Byte_To_Struct<FORCE_BAD_BLOCK_IIFO>(page_buffer);
            // A pca field of 0xFFFFFFFF is reported as not found, and no address is printed.
            if (sForceBBInfo.pca == 0xFFFFFFFF)
            {
                form.Update_Info("Physical Cluster Address Not Found");
                return;
            }
            form.Update_Info("Physical Cluster Address : 0x" + sForceBBInfo.pca.ToString("X8"));
        }

        /// <summary>
        /// Lists flash geometry and identity from the system info dump as Item/Value rows. It
        /// requires running mode 3 and stops before touching the grid if the dump fails.
        /// </summary>
        public static void Nvme_Get_Device_Info(byte device, PARENT form)
        {
            byte[] system_buffer = new byte[8192];
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();

            form.Update_Info("Check FW Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5007(device, system_buffer) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_buffer);
            form.Update_Info("Decode Device Info");
            // The grid comes from the form and is given columns and rows here. It appears only
            // when Display_Grid is called at the end.
            DataGridView data_grid = form.Get_Grid();
            data_grid.Columns.Add("Item", "Item");
            data_grid.Columns.Add("Value", "Value");
            // Get_Physical_Size, Get_Flash_Maker and Get_Flash_Type each decode system_buffer
            // again on their own instead of reusing sSystemInfo.
            data_grid.Rows.Add("Physical Size", Get_Physical_Size(system_buffer).ToString() + " MB");
            data_grid.Rows.Add("Channel Number", sSystemInfo.sFlhInfo.sFlashVar.ubChannelPerDev);
            data_grid.Rows.Add("CE Number", sSystemInfo.sFlhInfo.sFlashVar.ubCEPerDev);
            data_grid.Rows.Add("Flash Maker", Get_Flash_Maker(system_buffer));
            // Prints the eight ID bytes as two-digit uppercase hex separated by spaces, so a byte
            // of 0x9 shows as 09.
            data_grid.Rows.Add("Flash ID",
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[0].ToString("X2") + " " +
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[1].ToString("X2") + " " +
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[2].ToString("X2") + " " +
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[3].ToString("X2") + " " +
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[4].ToString("X2") + " " +
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[5].ToString("X2") + " " +
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[6].ToString("X2") + " " +
                sSystemInfo.sFlhInfo.sFlashVar.ubFlashID[7].ToString("X2"));
            data_grid.Rows.Add("Flash Type", Get_Flash_Type(system_buffer));
            data_grid.Rows.Add("Total Block Per CE", sSystemInfo.sFlhInfo.sFlashVar.uwBlocksPerCE);

            // Column 0 is set to 200 pixels and column 1 fills the remaining width. Every
            // two-column grid in this class uses the same layout.
            data_grid.Columns[0].Width = 200;
            data_grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            
            form.Display_Grid();
        }
        /// <summary>
        /// Computes capacity in MB as CEs per device × blocks per CE × block size in MB, then snaps
        /// it to a power of two when it lies within 20 percent of one. Example: a block size of
        /// 4194304 bytes gives 4 MB. Then 8 CEs × 1000 blocks × 4 = 32000, which lies between 0.8 ×
        /// 32768 and 1.2 × 32768, so 32768 is returned.
        /// </summary>
        private static uint Get_Physical_Size(byte[] system_info)
        {
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            uint block_size_mb, ret;

            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_info);
            // Integer division drops any part below 1 MB. A block size under 1048576 bytes
            // therefore gives 0, and the whole result becomes 0.
            block_size_mb = sSystemInfo.sFlhInfo.sFlashVar.ulBlockSize / 1024 / 1024;
            ret = (uint)sSystemInfo.sFlhInfo.sFlashVar.ubCEPerDev * sSystemInfo.sFlhInfo.sFlashVar.uwBlocksPerCE * block_size_mb;

            // The candidates are 2 << i for i from 0 to 20, that is 2 up to 2097152. The open
            // windows 0.8x to 1.2x of neighbouring powers don't overlap (1.2x ends before the next
            // power's 1.6x), so at most one matches. A value outside every window, including 0, is
            // returned unchanged.
            for (int i = 0; i < 21; i++)
            {
                if (ret > (((UInt32)2 << i) * 0.8) && ret < (((UInt32)2 << i) * 1.2))
                {
                    ret = (UInt32)2 << i;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Names the flash maker from bits 1 to 6 of flh_fun_support, checked in ascending order so
        /// the lowest set bit wins. For example, bits 2 and 4 both set yield "IntelMicron". When
        /// none of those bits is set, the result is an empty string.
        /// </summary>
        private static string Get_Flash_Maker(byte[] system_info)
        {
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            string ret = "";

            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_info);
            if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 1) & 0x1) == 1)
            {
                ret = "Toshiba";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 2) & 0x1) == 1)
            {
                ret = "IntelMicron";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 3) & 0x1) == 1)
            {
                ret = "Samsung";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 4) & 0x1) == 1)
            {
                ret = "Hynix";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 5) & 0x1) == 1)
            {
                ret = "Sandisk";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 6) & 0x1) == 1)
            {
                ret = "NoSupport";
            }
            return ret;
        }
        /// <summary>
        /// Builds a type label from bits 45 to 47, where the lowest set bit wins, then appends a
        /// size suffix from bits 48 and 49, where bit 48 wins. Examples: bits 46 and 49 give
        /// "MLC_16K"; only bit 48 gives "_8K"; none of these bits gives an empty string.
        /// </summary>
        private static string Get_Flash_Type(byte[] system_info)
        {
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            string ret = "";

            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_info);
            if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 45) & 0x1) == 1)
            {
                ret = "SLC";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 46) & 0x1) == 1)
            {
                ret = "MLC";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 47) & 0x1) == 1)
            {
                ret = "TLC";
            }

            if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 48) & 0x1) == 1)
            {
                ret += "_8K";
            }
            else if (((sSystemInfo.sFlhInfo.sFlashSup.sSupport.flh_fun_support >> 49) & 0x1) == 1)
            {
                ret += "_16K";
            }
            return ret;
        }

        /// <summary>
        /// Asks the device for every flash ID and lists each populated channel/CE slot with its
        /// eight ID bytes. Requires running mode 3.
        /// </summary>
        public static void Nvme_Scan_Falsh_Id(byte device, PARENT form)
        {
            byte[] flash_id_buffer = new byte[1024];
           
            form.Update_Info("Check FW Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }

            form.Update_Info("Scan Flash ID");
            if (Command.Nvme_Scan_All_Flash_Id_5007(device, flash_id_buffer) == false)
            {
                form.Update_Info("Scan Flash ID Fail");
                return;
            }
            form.Update_Info("Decode Flash ID");
            DataGridView data_grid = form.Get_Grid();
            data_grid.Columns.Add("Address", "Address");
            data_grid.Columns.Add("Flash ID", "Flash ID");

            int CH = 0;
            int CE = 0;
            string flash_id;

            // The 1024-byte reply is read as 64 records of 16 bytes. Byte 0 is the channel, byte 1
            // the CE and bytes 8 to 15 the ID; bytes 2 to 7 are not read. Record 3, for example,
            // starts at offset 48 and its ID at offset 56.
            for (int i = 0; i < 64; i++)
            {
                CH = flash_id_buffer[i * 16 + 0];
                CE = flash_id_buffer[i * 16 + 1];
                flash_id = flash_id_buffer[i * 16 + 8].ToString("X2") + " " +
                           flash_id_buffer[i * 16 + 9].ToString("X2") + " " +
                           flash_id_buffer[i * 16 + 10].ToString("X2") + " " +
                           flash_id_buffer[i * 16 + 11].ToString("X2") + " " +
                           flash_id_buffer[i * 16 + 12].ToString("X2") + " " +
                           flash_id_buffer[i * 16 + 13].ToString("X2") + " " +
                           flash_id_buffer[i * 16 + 14].ToString("X2") + " " +
                           flash_id_buffer[i * 16 + 15].ToString("X2");
                // A record with 0xFF in either its channel or its CE byte gets no row, so only
                // populated slots appear.
                if (CH != 0xff && CE != 0xff)
                {
                    data_grid.Rows.Add("CH" + CH.ToString() + " CE" + CE.ToString(), flash_id);
                }
            }

            data_grid.Columns[0].Width = 200;
            data_grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }

        /// <summary>
        /// Runs the flash self test, judges per-CE error counters, then restores the drive from the
        /// bundled image. Order: read the serial number, keep the device's info block, load the
        /// burner from fw_path, run and poll the self test, check counters, load the bundled
        /// burner, write back the kept info block with two settings changed, preformat, and
        /// download and commit the bundled FW. Bad counters don't stop the run; they only change
        /// the final row to "Test Result Fail". Any command failure ends the routine with one row
        /// naming that step.
        /// </summary>
        public static void Nvme_Flash_Test(byte device, String fw_path, PARENT form)
        {
            byte[] page_buffer = new byte[1024];
            byte[] system_buffer = new byte[8192];
            byte[] id_buffer = new byte[4096];
            byte[] bin_buffer;
            byte[] write_buffer;
            byte[] id_resources_buffer;
            BIN_HEADER_5007 header = new BIN_HEADER_5007();
            uint dst_offset, boot2_burner_size, boot2_fw_size, burner_size, fw_size;
            byte[] status_buffer = new byte[512];
            DEVICE_STATUS_5007 sDevStatus = new DEVICE_STATUS_5007();
            ADMIN_IDENTIFY_CONTROLLER sIDCtrl = new ADMIN_IDENTIFY_CONTROLLER();
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            INFOBLOCK_5007 sInfoblock = new INFOBLOCK_5007();
            int progress = -1;
            bool result_success = true;
            int hang_count = 0;
            int i, j;
            string sn;
            string logFile;
            uint info_block_crc;

            form.Update_Info("Dump Identify Controller");
            if (Command.Identify_Controller(device, 0, id_buffer) != 0)
            {
                form.Update_Info("Dump Identify Controller Fail");
                return;
            }
            sIDCtrl = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(id_buffer);
            // The SN characters become both the grid key and, with ".log" appended, the log file
            // name used by every later Update_Info call.
            sn = new String(sIDCtrl.SN);
            logFile = sn + ".log";
            DataGridView data_grid = form.Get_Grid();
            data_grid.Columns.Add("Serial Number", "Serial Number");
            data_grid.Columns.Add("Result", "Result");
            // The grid is shown before any test step, so a failure row added later appears in a
            // grid that is already visible.
            form.Display_Grid();

            form.Update_Info("Dump Infoblock", logFile);
            if (Command.Nvme_Dump_Infoblock_5007(device, page_buffer) == false)
            {
                form.Update_Info("Dump Infoblock Fail", logFile);
                data_grid.Rows.Add(sn, "Dump Infoblock Fail");
                return;
            }
            // This decoded copy is the one edited and written back near the end. It is read before
            // the burner load or self test send anything else to the device.
            sInfoblock = Common.Byte_To_Struct<INFOBLOCK_5007>(page_buffer);
            bin_buffer = File.ReadAllBytes(fw_path);
            form.Update_Info("Load Burner", logFile);
            if (Function_Common.Load_Burner_5007(device, bin_buffer, form) == false)
            {
                form.Update_Info("Load Burner Fail", logFile);
                data_grid.Rows.Add(sn, "Load Burner Fail");
                return;
            }
            form.Update_Info("Flash Test", logFile);
            // Both 0xffff arguments are passed to the self-test command as given.
            if (Command.Nvme_Flash_Self_Test_5007(device, 0xffff, 0xffff) == false)
            {
                form.Update_Info("Flash Test Fail", logFile);
                data_grid.Rows.Add(sn, "Flash Test Fail");
                return;
            }
            // Polls every 3 seconds until progress reads 100. Because progress starts at -1, the
            // first reply is always logged. Each change in progress resets hang_count, and 51
            // polls in a row with the same value, about 150 seconds, end the test as "FW Hang".
            // Status and error code at 100 are logged but don't decide the result.
            while (true)
            {
                if (Command.Nvme_Get_Status_5007(device, status_buffer) == false)
                {
                    form.Update_Info("Get Status Fail", logFile);
                    data_grid.Rows.Add(sn, "Get Status Fail");
                    return;
                }
                sDevStatus = Common.Byte_To_Struct<DEVICE_STATUS_5007>(status_buffer);
                if (progress != sDevStatus.progress)
                {
                    form.Update_Info("Progress " + sDevStatus.progress.ToString() + "%", logFile);
                    progress = sDevStatus.progress;
                    hang_count = 0;
                }
                else
                {
                    hang_count++;
                }
                if (hang_count > 50)
                {
                    form.Update_Info("FW Hang", logFile);
                    data_grid.Rows.Add(sn, "FW Hang");
                    return;
                }
                if (sDevStatus.progress == 100)
                {
                    form.Update_Info("Progress " + sDevStatus.progress.ToString() +
                                    "%, status " + sDevStatus.status.ToString() +
                                     ", error code 0x" + sDevStatus.error_code.ToString("X"), logFile);
                    break;
                }
                Thread.Sleep(3000);
            }
            form.Update_Info("Dump System Info", logFile);
            // The error records checked below come from this dump, taken after the self-test
            // polling ended.
            if (Command.Nvme_Dump_System_Info_5007(device, system_buffer) == false)
            {
                form.Update_Info("Dump System Fail", logFile);
                data_grid.Rows.Add(sn, "Dump System Fail");
                return;
            }
            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_buffer);
            form.Update_Info("Get Test Detail", logFile);
            // Walks the error records for IP 0, the psC6 set. The channel count comes from
            // ubChannelPerIp[0] and the CE count from ubCEPerChannel. Only channel indexes 0 to 3
            // map to a record array, so higher indexes produce neither a log line nor a check.
            for (i = 0; i < sSystemInfo.sFlhInfo.sFlashVar.ubChannelPerIp[0]; i++)
            {
                for (j = 0; j < sSystemInfo.sFlhInfo.sFlashVar.ubCEPerChannel; j++)
                {
                    if (i == 0)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ubPhyCE + ") " + "IP : 0, " + ", CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ubEarsWriteReadFlashHang, logFile);
                        // A CE fails when it has any timeout, a nonzero hang flag, or more than
                        // 500 read retries. A retry count of exactly 0xFFFFFFFF is not counted.
                        // Examples: 501 retries fail, 500 pass.
                        if (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo0[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                    else if (i == 1)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ubPhyCE + ") " + "IP : 0, " + ", CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ubEarsWriteReadFlashHang, logFile);
                        if (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo1[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                    else if (i == 2)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ubPhyCE + ") " + "IP : 0, " + ", CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ubEarsWriteReadFlashHang, logFile);
                        if (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo2[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                    else if (i == 3)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ubPhyCE + ") " + "IP : 0, " + ", CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ubEarsWriteReadFlashHang, logFile);
                        if (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC6FlhErrorInfo.sFlhCEErrInfo3[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                }
            }
            // Same walk and same pass rule for IP 1, using ubChannelPerIp[1] and the psC7 record
            // set.
            for (i = 0; i < sSystemInfo.sFlhInfo.sFlashVar.ubChannelPerIp[1]; i++)
            {
                for (j = 0; j < sSystemInfo.sFlhInfo.sFlashVar.ubCEPerChannel; j++)
                {
                    if (i == 0)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ubPhyCE + ") " + "IP : 1, ," + " CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ubEarsWriteReadFlashHang, logFile);
                        if (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo0[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                    else if (i == 1)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ubPhyCE + ") " + "IP : 1, ," + " CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ubEarsWriteReadFlashHang, logFile);
                        if (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo1[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                    else if (i == 2)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ubPhyCE + ") " + "IP : 1, ," + " CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ubEarsWriteReadFlashHang, logFile);
                        if (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo2[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                    else if (i == 3)
                    {
                        form.Update_Info("(Phy CH : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ubPhyCH + ", Phy CE : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ubPhyCE + ") " + "IP : 1, ," + " CH : " + i + ", CE : " + j + ", TimeOut : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ulTimeoutCount + ", Retry : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ulReadRetryCount + ", Hang : " + sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ubEarsWriteReadFlashHang, logFile);
                        if (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ulTimeoutCount != 0 ||
                            sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ubEarsWriteReadFlashHang != 0 ||
                            (sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ulReadRetryCount > 500 && sSystemInfo.sFlhErrInfo.psC7FlhErrorInfo.sFlhCEErrInfo3[j].ulReadRetryCount != 0xffffffff))
                        {
                            result_success = false;
                        }
                    }
                }
            }
            form.Update_Info("Load Burner", logFile);
            // The bundled burner replaces the one loaded from fw_path. The same bundle later
            // supplies the FW section downloaded below, so burner and FW come from one image.
            id_resources_buffer = Properties.Resources.fw_5007;
            if (Function_Common.Load_Burner_5007(device, id_resources_buffer, form) == false)
            {
                form.Update_Info("Load Burner Fail", logFile);
                data_grid.Rows.Add(sn, "Load Burner Fail");
                return;
            }
            header = Common.Byte_To_Struct<BIN_HEADER_5007>(id_resources_buffer);
            dst_offset = 512;
            boot2_burner_size = Common.Endian_Swap(header.boot2_burner_bin_size);
            boot2_fw_size = Common.Endian_Swap(header.boot2_fw_bin_size);
            burner_size = Common.Endian_Swap(header.burner_bin_size);
            fw_size = Common.Endian_Swap(header.fw_bin_size);
            // Only the in-memory copy of the info block changes here. The device receives it when
            // the block is written below.
            sInfoblock.sHwSetting.sChgSet.chg_set |= 0x1;
            sInfoblock.sHwSetting.ubSet_Clk_FlashCore=2;
            // The serialized struct is copied over the first 1024 bytes of page_buffer, which is
            // the whole buffer, so no bytes from the earlier dump remain outside it.
            Array.Copy(Common.Struct_To_Byte<INFOBLOCK_5007>(sInfoblock), 0, page_buffer, 0, 1024);
            info_block_crc = Get_Infoblock_Crc(page_buffer);

            // The info block sent to the device is the one dumped from it, with the two settings
            // above changed.
            form.Update_Info("Write Info Block", logFile);
            if (Command.Nvme_Write_Info_Block_5007(device, page_buffer) == false)
            {
                form.Update_Info("Write Info Block Fail", logFile);
                data_grid.Rows.Add(sn, "Write Info Block Fail");
                return;
           }
            form.Update_Info("Preforamt", logFile);
            if (Command.Nvme_Preformat_5007(device) == false)
            {
                form.Update_Info("Preforamt Fail", logFile);
                data_grid.Rows.Add(sn, "Preforamt Fail");
                return;
            }
            // Polls preformat status once a second. Progress 100 with status 0 moves on; progress
            // 100 with any other status ends the routine and logs the error code in hex. The loop
            // has no attempt limit and ends only on a status read failure or progress 100.
            while (true)
            {
                if (Command.Nvme_Get_Status_5007(device, status_buffer) == false)
                {
                    form.Update_Info("Get Status Fail", logFile);
                    data_grid.Rows.Add(sn, "Get Status Fail");
                    return;
                }
                sDevStatus = Common.Byte_To_Struct<DEVICE_STATUS_5007>(status_buffer);
                form.Update_Info("Progress " + sDevStatus.progress.ToString() + "%", logFile);
                if (sDevStatus.progress == 100 && sDevStatus.status==0)
                {
                    break;
                }
                else if (sDevStatus.progress == 100 && sDevStatus.status != 0)
                {
                    form.Update_Info("Preforamt Get Status Fail, Error code 0x" + sDevStatus.error_code.ToString("X"), logFile);
                    data_grid.Rows.Add(sn, "Preforamt Get Status Fail");
                    return;
                }
                Thread.Sleep(1000);
            }
            // Uses the same offset rule as Scsi_Dlmc: FW follows the 512-byte header and the three
            // earlier sections of the bundle.
            write_buffer = new byte[fw_size];
            // The FW section is cut from the same bundled image whose burner was just loaded.
            Array.Copy(Properties.Resources.fw_5007, dst_offset + boot2_burner_size + boot2_fw_size + burner_size, write_buffer, 0, fw_size);
            form.Update_Info("Firmware Download", logFile);
            // Unlike Scsi_Dlmc, this uses the generic download and commit commands; the commit
            // arguments 0, 0, 1 are passed as given.
            if (Command.Firmware_Download(device, 0, write_buffer, fw_size) != 0)
            {
                form.Update_Info("Firmware Download Fail", logFile);
                data_grid.Rows.Add(sn, "Firmware Download Fail");
                return;
            }
            form.Update_Info("Firmware Commit", logFile);
            if (Command.Firmware_Commit(device, 0, 0, 1) != 0)
            {
                form.Update_Info("Firmware Commit Fail", logFile);
                data_grid.Rows.Add(sn, "Firmware Commit Fail");
                return;
            }
            // Reaching this point means every command step succeeded. result_success reflects only
            // the per-CE counters checked after the self test.
            if (result_success == true)
            {
                form.Update_Info("Test Result Success", logFile);
                data_grid.Rows.Add(sn, "Test Result Success");
            }
            else
            {
                form.Update_Info("Test Result Fail", logFile);
                data_grid.Rows.Add(sn, "Test Result Fail");
            }
        }

        /// <summary>
        /// Packs a 1024-byte info block into 256 words, low byte first, and passes them to
        /// Command.Calculate_Crc with a count of 256 and a final 0 argument. The input must hold at
        /// least 1024 bytes or indexing throws. Example: bytes 01 02 03 04 at offset 0 become word
        /// 0x04030201.
        /// </summary>
        public static uint Get_Infoblock_Crc(byte[] infoblock)
        {
            uint[] infoblock_uint = new uint[256];
            uint data;
            uint crc_result = 0;

            for (int i = 0; i < 1024; i = i + 4)
            {
                data = (uint)(infoblock[i + 3] << 24) | (uint)(infoblock[i + 2] << 16) | (uint)(infoblock[i + 1] << 8) | (uint)infoblock[i];
                infoblock_uint[i / 4] = data;
            }
            crc_result = Command.Calculate_Crc(infoblock_uint, 256, 0);

            return crc_result;
        }

        /// <summary>
        /// Loads the bundled burner, starts an erase of all blocks and waits for it to finish. A
        /// failed burner load returns here without posting a message of its own.
        /// </summary>
        public static void Nvme_Erase_All_Block(byte device, PARENT form)
        {
            byte[] id_resources_buffer;
            byte[] status_buffer = new byte[512];
            DEVICE_STATUS_5007 sDevStatus = new DEVICE_STATUS_5007();

            form.Update_Info("Load Burner");
            id_resources_buffer = Properties.Resources.fw_5007;
            if (Function_Common.Load_Burner_5007(device, id_resources_buffer, form) == false)
            {
                return;
            }
            form.Update_Info("Erase All Block");
            if (Command.Nvme_Erase_All_Block_5007(device) == false)
            {
                form.Update_Info("Erase All Block Fail");
                return;
            }
            form.Update_Info("Check Erase All Block Status");
            // Polls once a second. If the 60th poll (i = 59) still shows progress below 100, the
            // routine reports "Erase All Block Fail", so at most 60 polls and about 59 seconds of
            // waiting happen.
            for (int i = 0; i < 100; i++)
            {
                if (Command.Nvme_Get_Status_5007(device, status_buffer) == false)
                {
                    form.Update_Info("Get Status Fail");
                    return;
                }
                sDevStatus = Common.Byte_To_Struct<DEVICE_STATUS_5007>(status_buffer);
                if (sDevStatus.progress == 100)
                {
                    break;
                }
                if (i == 59)
                {
                    form.Update_Info("Erase All Block Fail");
                    return;
                }
                Thread.Sleep(1000);
            }
            form.Update_Info("Erase All Block Success");
        }

        /// <summary>
        /// Loads the bundled burner, then for each channel and CE starts a bad-block scan, waits
        /// for it, reads the count and adds a row. A failure on any CE ends the routine before
        /// Display_Grid, so rows already added are not shown.
        /// </summary>
        public static void Nvme_Scan_Bad_Block(byte device, PARENT form)
        {
            byte[] system_buffer = new byte[8192];
            byte[] status_buffer = new byte[512];
            byte[] bad_buffer = new byte[512];
            byte[] id_resources_buffer;
            DEVICE_STATUS_5007 sDevStatus = new DEVICE_STATUS_5007();
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            uint ch_num;
            uint ce_num;
            uint bad_block_count = 0;

            form.Update_Info("Load Burner");
            id_resources_buffer = Properties.Resources.fw_5007;
            if (Function_Common.Load_Burner_5007(device, id_resources_buffer, form) == false)
            {
                return;
            }
            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5007(device, system_buffer) == false)
            {
                form.Update_Info("Dump System Fail");
                return;
            }
            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_buffer);
            // Loops run ubChannelPerDev channels with ubCEPerChannel CEs each. For example, 4 and
            // 2 give 8 scans and rows CH0 CE0 through CH3 CE1.
            ch_num = sSystemInfo.sFlhInfo.sFlashVar.ubChannelPerDev;
            ce_num = sSystemInfo.sFlhInfo.sFlashVar.ubCEPerChannel;
            form.Update_Info("Get Bad Block Count");
            DataGridView data_grid = form.Get_Grid();
            data_grid.Columns.Add("Logical Address", "Logical Address");
            data_grid.Columns.Add("All Bad Block Count", "All Bad Block Count");

            for (byte ch = 0; ch < ch_num; ch++)
            {
                for (byte ce = 0; ce < ce_num; ce++)
                {
                    form.Update_Info("Scan Bad Block CH" + ch + " CE" + ce);
                    if (Command.Nvme_Scan_Bad_Block_5007(device, ch, ce) == false)
                    {
                        form.Update_Info("Scan Bad Block Fail");
                        return;
                    }
                    form.Update_Info("Check Scan Bad Block Status");
                    // Each scan gets up to 30 polls one second apart. The 30th poll (i = 29)
                    // without progress 100 fails the whole routine.
                    for (int i = 0; i < 30; i++)
                    {
                        if (Command.Nvme_Get_Status_5007(device, status_buffer) == false)
                        {
                            form.Update_Info("Get Status Fail");
                            return;
                        }
                        sDevStatus = Common.Byte_To_Struct<DEVICE_STATUS_5007>(status_buffer);
                        if (sDevStatus.progress == 100)
                        {
                            break;
                        }
                        if (i == 29)
                        {
                            form.Update_Info("Scan Bad Block Fail");
                            return;
                        }
                        Thread.Sleep(1000);
                    }
                    if (Command.Nvme_Get_Scan_Bad_Count_5007(device, 0, ch, ce, bad_buffer) == false)
                    {
                        form.Update_Info("Get Scan Bad Count Fail");
                        return;
                    }
                    // The count is the first four bytes of the reply, read in the machine's byte
                    // order; the rest of the 512-byte buffer is ignored.
                    bad_block_count = BitConverter.ToUInt32(bad_buffer, 0);
                    data_grid.Rows.Add("CH" + ch.ToString() + " CE" + ce.ToString(), bad_block_count);
                }
            }
            data_grid.Columns[0].Width = 200;
            data_grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }

        /// <summary>
        /// Dumps the whole bad-block table in one call and writes it to an Excel workbook named
        /// "bad_block" in the current directory, one sheet per category. Requires running mode 3
        /// and an Excel install reachable through COM interop.
        /// </summary>
        public static void Nvme_Decode_Bad_Block(byte device, PARENT form)
        {
            uint dbt_size;
            byte[] dbt_buffer;
            byte[] system_buffer = new byte[8192];
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            uint ch_num,ce_num,block_num; 

            form.Update_Info("Check FW Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5007(device, system_buffer) == false)
            {
                form.Update_Info("Dump System Info Fail");
                return;
            }
            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_buffer);
            ch_num = sSystemInfo.sFlhInfo.sFlashVar.ubChannelPerDev;
            ce_num = sSystemInfo.sFlhInfo.sFlashVar.ubCEPerChannel;
            block_num = sSystemInfo.sFlhInfo.sFlashVar.uwBlocksPerCE;
            // The buffer is sized at one byte per block. The block count is rounded up to a
            // multiple of 32 and the total up to a multiple of 512. Example: 2 channels × 1 CE ×
            // 1000 blocks rounds to 1024 per CE, giving 2048 bytes, already a multiple of 512.
            if ((block_num % 32) != 0)
            {
                block_num = (block_num / 32 + 1) * 32;
            }
            dbt_size = ch_num * ce_num * block_num;
            if ((dbt_size % 512) != 0)
            {
                dbt_size = ((dbt_size / 512) + 1) * 512;
            }
            dbt_buffer = new byte[dbt_size];
            form.Update_Info("Dump DBT");
            if (Command.Nvme_Dump_Dbt_5007(device, dbt_buffer, dbt_size, 0, 0, 0) == false)
            {
                form.Update_Info("Dump DBT Fail");
                return;
            }
            form.Update_Info("Decode Bad Block");
            string filepath = Environment.CurrentDirectory + "\\" + "bad_block";

            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
            // With alerts off, SaveAs overwrites an existing file of the same name without a
            // prompt.
            excel.DisplayAlerts = false;
            excel.Workbooks.Add(Type.Missing);
            Microsoft.Office.Interop.Excel._Workbook workbook = excel.Workbooks[1];
            workbook.Activate();
            try
            {
                // Two sheets are added to the new workbook, and sheets 1 to 5 are then renamed. If
                // fewer than five exist, the indexer throws and the catch below reports it.
                workbook.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                workbook.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                Microsoft.Office.Interop.Excel._Worksheet worksheet = (Microsoft.Office.Interop.Excel._Worksheet)workbook.Worksheets[1];
                worksheet.Name = "All Bad Block";
                worksheet.Activate();
                // The parser receives the Excel application rather than a sheet, and each sheet is
                // activated just before its call. Only the last argument (0, 128, 160, 192, 224)
                // differs between the five calls.
                Parse.Dbt_Info_5007(excel, dbt_buffer, system_buffer, 0);
                worksheet = (Microsoft.Office.Interop.Excel._Worksheet)workbook.Worksheets[2];
                worksheet.Name = "Early Bad Block";
                worksheet.Activate();
                Parse.Dbt_Info_5007(excel, dbt_buffer, system_buffer, 128);
                worksheet = (Microsoft.Office.Interop.Excel._Worksheet)workbook.Worksheets[3];
                worksheet.Name = "Later RDT Bad Block";
                worksheet.Activate();
                Parse.Dbt_Info_5007(excel, dbt_buffer, system_buffer, 160);
                worksheet = (Microsoft.Office.Interop.Excel._Worksheet)workbook.Worksheets[4];
                worksheet.Name = "Later Preformat Bad Block";
                worksheet.Activate();
                Parse.Dbt_Info_5007(excel, dbt_buffer, system_buffer, 192);
                worksheet = (Microsoft.Office.Interop.Excel._Worksheet)workbook.Worksheets[5];
                worksheet.Name = "Later Runtime Bad Block";
                worksheet.Activate();
                Parse.Dbt_Info_5007(excel, dbt_buffer, system_buffer, 224);

                workbook.SaveAs(filepath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                form.Update_Info("Create Excel Success");
            }
            catch (Exception ex)
            {
                // Reports errors from sheet setup, parsing or saving. Errors before the try, such
                // as starting Excel, are not caught here.
                form.Update_Info("Create Excel Fail, " + ex.Message);
            }
            // Whether or not the save worked, the workbook is closed without saving again, Excel
            // is quit and the COM reference released.
            workbook.Close(false, Type.Missing, Type.Missing);
            excel.Quit();
            Marshal.ReleaseComObject(excel);
        }

        /// <summary>
        /// Shows the standard SMART log for namespace 0 as Id/Description/Value/Unit rows through
        /// Function_Common.Display_Standard_Smart. Requires running mode 3.
        /// </summary>
        public static void Nvme_Get_Smart_Standard(byte device, PARENT form)
        {
            byte[] standard_smart_buffer = new byte[4096];
            STANDARD_SMART sStandardSmart = new STANDARD_SMART();

            form.Update_Info("Check FW Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, standard_smart_buffer) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            sStandardSmart = Common.Byte_To_Struct<STANDARD_SMART>(standard_smart_buffer);
            form.Update_Info("Decode SMART");
            DataGridView data_grid = form.Get_Grid();
            data_grid.Columns.Add("Id", "Id");
            data_grid.Columns.Add("Description", "Description");
            data_grid.Columns.Add("Value", "Value");
            data_grid.Columns.Add("Unit", "Unit");
            Function_Common.Display_Standard_Smart(sStandardSmart, data_grid);
            data_grid.Columns[0].Width = 30;
            data_grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            data_grid.Columns[2].Width = 70;
            data_grid.Columns[3].Width = 100;
            form.Display_Grid();
        } 

        /// <summary>
        /// Combines the standard SMART rows with vendor counters and accumulated counters from the
        /// variable table. All four dumps must succeed before any row is added.
        /// </summary>
        public static void Nvme_Get_Smart(byte device, PARENT form)
        {
            byte[] standard_smart_buffer = new byte[4096];
            byte[] vendor_smart_buffer = new byte[4096];
            byte[] variable_table_buffer = new byte[6144];
            byte[] system_buffer = new byte[8192];
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            STANDARD_SMART sStandardSmart = new STANDARD_SMART();
            VENDOR_SMART_5007 sVendorSmart = new VENDOR_SMART_5007();
            VARIABLE_TABLE sVariableTable = new VARIABLE_TABLE();

            form.Update_Info("Check FW Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5007(device, system_buffer) == false)
            {
                form.Update_Info("Dump System Info Fail");
                return;
            }
            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_buffer);
            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, standard_smart_buffer) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            sStandardSmart = Common.Byte_To_Struct<STANDARD_SMART>(standard_smart_buffer);
            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5007(device, vendor_smart_buffer) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            sVendorSmart = Common.Byte_To_Struct<VENDOR_SMART_5007>(vendor_smart_buffer);
            form.Update_Info("Dump Variable Table");
            if (Command.Nvme_Dump_Variable_Table_5007(device, variable_table_buffer) == false)
            {
                form.Update_Info("Dump Variable Table Fail");
                return;
            }
            sVariableTable = Common.Byte_To_Struct<VARIABLE_TABLE>(variable_table_buffer);
            form.Update_Info("Decode SMART");
            DataGridView data_grid = form.Get_Grid();
            data_grid.Columns.Add("Id", "Id");
            data_grid.Columns.Add("Description", "Description");
            data_grid.Columns.Add("Value", "Value");
            data_grid.Columns.Add("Unit", "Unit");
            Function_Common.Display_Standard_Smart(sStandardSmart, data_grid);
            // Vendor rows continue the Id column with hex strings 1C to 2E after the standard
            // rows.
            data_grid.Rows.Add("1C", "Flash Write Sector", sVendorSmart.FlashWriteSector, "Sector");
            data_grid.Rows.Add("1D", "UNC Error", sVendorSmart.UNCError, "Count");
            data_grid.Rows.Add("1E", "Physical Error", sVendorSmart.PhyError, "Count");
            data_grid.Rows.Add("1F", "Early Bad Block Cnt", sVendorSmart.EarlyBadBlockCnt, "Block");
            data_grid.Rows.Add("20", "Later Bad Block Cnt", sVendorSmart.LaterBadBlockCnt, "Block");
            data_grid.Rows.Add("21", "Prog Later BB Cnt", sVendorSmart.ProgLaterBBCnt, "Block");
            data_grid.Rows.Add("22", "Erase Later BB Cnt", sVendorSmart.EraseLaterBBCnt, "Block");
            data_grid.Rows.Add("23", "Total Device Erase Cnt", sVendorSmart.TotDevEraseCnt, "Count");
            data_grid.Rows.Add("24", "Total User Erase Cnt", sVendorSmart.TotUserEraseCnt, "Count");
            data_grid.Rows.Add("25", "Total Table Erase Cnt", sVendorSmart.TotTableEraseCnt, "Count");
            data_grid.Rows.Add("26", "Max User Erase Cnt", sVendorSmart.UserMaxEraseCnt, "Count");
            data_grid.Rows.Add("27", "Max Table Erase Cnt", sVendorSmart.TableMaxEraseCnt, "Count");
            data_grid.Rows.Add("28", "Avg User Erase Cnt", sVendorSmart.UserAvgEraseCnt, "Count");
            data_grid.Rows.Add("29", "Avg Table Erase Cnt", sVendorSmart.TableAvgEraseCnt, "Count");
            data_grid.Rows.Add("2A", "Flash Trim Sector", sVendorSmart.FlashTrimSector, "Block");
            data_grid.Rows.Add("2B", "Allocated LBA", sVendorSmart.AllocatedLBA, "Sector");
            data_grid.Rows.Add("2C", "Accumulated Total Device Erase Cnt",sVariableTable.sSmartInfo.ullAccDevTotEraseCnt, "Unit");
            // Id 2C appears twice: once in units, and once converted to blocks by multiplying by
            // uwBlocksPerUnit from system info. For example, 10 units × 4 blocks per unit gives
            // 40. This row is why system info is dumped first.
            data_grid.Rows.Add("2C", "Accumulated Total Device Erase Cnt", sVariableTable.sSmartInfo.ullAccDevTotEraseCnt * sSystemInfo.sFlhInfo.sFlashVar.uwBlocksPerUnit, "Block");
            data_grid.Rows.Add("2D", "Accumulated Avg User Erase Cnt", sVariableTable.sSmartInfo.ulAccUsrAvgEraseCnt, "Count");
            data_grid.Rows.Add("2E", "Accumulated Avg Table Erase Cnt", sVariableTable.sSmartInfo.ulAccTblAvgEraseCnt, "Count");
            data_grid.Columns[0].Width = 30;
            data_grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            data_grid.Columns[2].Width = 70;
            data_grid.Columns[3].Width = 100;
            form.Display_Grid();
        }

        /// <summary>
        /// Gathers the infoblock, SMART logs, system info, identify data, full bad-block table,
        /// error log, variable table and drive log into one buffer behind a 512-byte DUMP_HEADER.
        /// The buffer is then encrypted and written to rd_dump.bin. Running mode 1 triggers a
        /// bundled burner load first; any other mode proceeds directly.
        /// </summary>
        public static void Nvme_Rd_Dump(byte device, PARENT form)
        {
            uint total_dbt_size, dbt_size;
            uint error_info_size;
            uint ch_num, ce_num, block_num;
            byte[] infoblock_buffer=new byte[1024];
            byte[] smart_buffer=new byte[4096];
            byte[] vendor_smart_buffer = new byte[4096];
            byte[] id_resources_buffer;
            byte[] system_buffer = new byte[8192];
            byte[] id_buffer = new byte[4096];
            byte[] id_ns_buffer = new byte[4096];
            byte[] total_dbt_buffer;
            byte[] dbt_buffer;
            byte[] ei_buffer;
            byte[] variable_table_buffer = new byte[6144];
            byte[] dump_buffer;
            byte[] dump_buffer_enc;
            byte[] drive_log_buffer=new byte[65536];
            SYSTEM_INFO_5007 sSystemInfo = new SYSTEM_INFO_5007();
            ADMIN_IDENTIFY_CONTROLLER sIDCtrl = new ADMIN_IDENTIFY_CONTROLLER();
            DUMP_HEADER sDumpHeader = new DUMP_HEADER();

            form.Update_Info("Check Running Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5007(device) == 1)
            {
                form.Update_Info("Load Burner");
                id_resources_buffer = Properties.Resources.fw_5007;
                if (Function_Common.Load_Burner_5007(device, id_resources_buffer, form) == false)
                {
                    return;
                }
            }
            form.Update_Info("Dump Infoblock");
            if (Command.Nvme_Dump_Infoblock_5007(device, infoblock_buffer) == false)
            {
                form.Update_Info("Dump Infoblock Fail");
                return;
            }
            form.Update_Info("Dump Standard SMART");
            if (Command.Get_Standard_Smart(device, 0, smart_buffer) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            form.Update_Info("Dump Vendor SMART");
            if (Command.Nvme_Dump_Vendor_Smart_5007(device, vendor_smart_buffer) == false)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }
            form.Update_Info("Dump System Info");
            if (Command.Nvme_Dump_System_Info_5007(device, system_buffer) == false)
            { 
                form.Update_Info("Dump System Info Fail");
                return;
            }
            sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_buffer);
            form.Update_Info("Dump Identify Controller");
            if (Command.Identify_Controller(device, 0, id_buffer) != 0)
            {
                form.Update_Info("Dump Identify Controller Fail");
                return;
            }
            sIDCtrl = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(id_buffer);
            form.Update_Info("Dump Identify Namespace");
            if (Command.Identify_Namespace(device, 0, id_ns_buffer) != 0)
            {
                form.Update_Info("Dump Identify Namespace Fail");
                return;
            }

            ch_num = sSystemInfo.sFlhInfo.sFlashVar.ubChannelPerDev;
            ce_num = sSystemInfo.sFlhInfo.sFlashVar.ubCEPerChannel;                                         
            block_num = sSystemInfo.sFlhInfo.sFlashVar.uwBlocksPerCE;
            if ((block_num % 32) != 0)
            {
                block_num = (block_num / 32 + 1) * 32;
            }
            total_dbt_size = ch_num * ce_num * block_num;
            if ((total_dbt_size % 512) != 0)
            {
                total_dbt_size = ((total_dbt_size / 512) + 1) * 512;
            }
            total_dbt_buffer = new byte[total_dbt_size];
            // Each per-CE reply buffer is block_num bytes rounded up to a multiple of 512. For
            // example, 1024 stays 1024 and 1056 becomes 1536.
            dbt_size = block_num;
            if ((dbt_size % 512) != 0)
            {
                dbt_size = ((block_num / 512) + 1) * 512;
            }
            dbt_buffer = new byte[dbt_size];
            form.Update_Info("Dump DBT");
            // The table is dumped per channel and CE. Only the first block_num bytes of each reply
            // are kept, placed at (i × ce_num + j) × block_num. Example: ce_num 2 and block_num
            // 1024 put channel 1 CE 0 at 2048. Padding from rounding total_dbt_size stays zero.
            for (int i = 0; i < ch_num; i++)
            {
                for (int j = 0; j < ce_num; j++)
                {
                    if (Command.Nvme_Dump_Dbt_5007(device, dbt_buffer, dbt_size, (byte)i, (byte)j, 0) == false)
                    {
                        form.Update_Info("Dump DBT Fail");
                        return;
                    }
                    Array.Copy(dbt_buffer, 0, total_dbt_buffer, (i * ce_num + j) * block_num, block_num);
                }
            }
            // ELPE is zero-based, so the log has ELPE + 1 entries of 64 bytes each; ELPE 63 gives
            // 4096 bytes.
            error_info_size = (sIDCtrl.ELPE + 1) * 64;
            ei_buffer = new byte[error_info_size];
            form.Update_Info("Dump Error Information");
            if (Command.Get_Error_Information(device, 0, ei_buffer, error_info_size) != 0)
            {
                form.Update_Info("Dump Error Information Fail");
                return;
            }
            form.Update_Info("Dump Variable Table");
            if (Command.Nvme_Dump_Variable_Table_5007(device, variable_table_buffer) == false)
            {
                form.Update_Info("Dump Variable Table Fail");
                return;
            }
            form.Update_Info("Dump Drive Log");
            // A drive-log failure is not fatal. Setting drive_size to 0 leaves the log out of the
            // file while every other section is still saved.
            if (Command.Nvme_Get_Drive_Log_5007(device, drive_log_buffer) == false)
            {
                form.Update_Info("Dump Drive Log Fail");
                sDumpHeader.drive_size = 0;
            }
            else
            {
                sDumpHeader.drive_size = 65536;
            }
            // Sections are laid out back to back after the header. With the fixed sizes: infoblock
            // at 512, standard SMART at 1536, vendor SMART at 5632, system info at 9728, identify
            // controller at 17920, identify namespace at 22016 and DBT at 26112. The error log,
            // variable table and drive log follow at offsets that depend on the DBT and error log
            // sizes.
            sDumpHeader.infoblock_size = 1024;
            sDumpHeader.infoblock_offset = 512;
            sDumpHeader.standard_smart_size = 4096;
            sDumpHeader.standard_smart_offset = sDumpHeader.infoblock_offset + sDumpHeader.infoblock_size;
            sDumpHeader.vendor_smart_size = 4096;
            sDumpHeader.vendor_smart_offset = sDumpHeader.standard_smart_offset + sDumpHeader.standard_smart_size;
            sDumpHeader.system_info_size = 8192;
            sDumpHeader.system_info_offset = sDumpHeader.vendor_smart_offset + sDumpHeader.vendor_smart_size;
            sDumpHeader.identify_controller_size = 4096;
            sDumpHeader.identify_controller_offset = sDumpHeader.system_info_offset + sDumpHeader.system_info_size;
            sDumpHeader.identify_namespace_size = 4096;
            sDumpHeader.identify_namespace_offset = sDumpHeader.identify_controller_offset + sDumpHeader.identify_controller_size;
            sDumpHeader.dbt_size = total_dbt_size;
            sDumpHeader.dbt_offset = sDumpHeader.identify_namespace_offset + sDumpHeader.identify_namespace_size;
            sDumpHeader.error_information_size = error_info_size;
            sDumpHeader.error_information_offset = sDumpHeader.dbt_offset + total_dbt_size;
            sDumpHeader.variable_table_size = 6144;
            sDumpHeader.variable_table_offset = sDumpHeader.error_information_offset + error_info_size;
            sDumpHeader.drive_offset = sDumpHeader.variable_table_offset + sDumpHeader.variable_table_size;
            sDumpHeader.controller_id = 5007;
            // Both buffers end where the drive section ends, so with drive_size 0 the file stops
            // right after the variable table.
            dump_buffer = new byte[sDumpHeader.drive_offset + sDumpHeader.drive_size];
            dump_buffer_enc = new byte[sDumpHeader.drive_offset + sDumpHeader.drive_size];

            // The serialized header supplies the first 512 bytes. Each section is then copied to
            // the offset and length the header records.
            Array.Copy(Common.Struct_To_Byte<DUMP_HEADER>(sDumpHeader), 0, dump_buffer, 0, 512);
            Array.Copy(infoblock_buffer, 0, dump_buffer, sDumpHeader.infoblock_offset, sDumpHeader.infoblock_size);
            Array.Copy(smart_buffer, 0, dump_buffer, sDumpHeader.standard_smart_offset, sDumpHeader.standard_smart_size);
            Array.Copy(vendor_smart_buffer, 0, dump_buffer, sDumpHeader.vendor_smart_offset, sDumpHeader.vendor_smart_size);
            Array.Copy(system_buffer, 0, dump_buffer, sDumpHeader.system_info_offset, sDumpHeader.system_info_size);
            Array.Copy(id_buffer, 0, dump_buffer, sDumpHeader.identify_controller_offset, sDumpHeader.identify_controller_size);
            Array.Copy(id_ns_buffer, 0, dump_buffer, sDumpHeader.identify_namespace_offset, sDumpHeader.identify_namespace_size);
            Array.Copy(total_dbt_buffer, 0, dump_buffer, sDumpHeader.dbt_offset, sDumpHeader.dbt_size);
            Array.Copy(ei_buffer, 0, dump_buffer, sDumpHeader.error_information_offset, sDumpHeader.error_information_size);
            Array.Copy(variable_table_buffer, 0, dump_buffer, sDumpHeader.variable_table_offset, sDumpHeader.variable_table_size);
            Array.Copy(drive_log_buffer, 0, dump_buffer, sDumpHeader.drive_offset, sDumpHeader.drive_size);
            // The encrypted buffer has the same length as the plain one, and only the encrypted
            // buffer is written to disk.
            if (Command.Encrypt_Data(dump_buffer, dump_buffer_enc, sDumpHeader.drive_offset + sDumpHeader.drive_size) == false)
            {
                form.Update_Info("Encrypt Data Fail");
                return;
            }
            form.Update_Info("Save Bin");
            // The file name is relative, so the file goes to the current working directory.
            if (Common.Byte_To_File("rd_dump.bin", dump_buffer_enc) == false)
            {
                form.Update_Info("Save Bin Fail");
            }            
       }
      
        /// <summary>
        /// Clears SMART with the vendor command, but only after confirming running mode 3.
        /// </summary>
        public static void Nvme_Clear_Smart(byte device, PARENT form)
        {
            form.Update_Info("Check FW Mode");
            if (Function_Common.Nvme_Get_Running_Mode_5007(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }
            form.Update_Info("Clear SMART");
            if (Command.Nvme_Clear_Smart_5007(device) == false)
            {
                form.Update_Info("Clear SMART Fail");
                return;
            }
            form.Update_Info("Clear SMART Success");
        }
    }
}
