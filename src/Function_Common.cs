/*
 * Turns a controller's firmware revision string into a running mode and a controller family, and
 * builds device operations on top of that: loading a burner image, identifying the device, reading
 * SMART, running a self-test, downloading firmware and erasing. The mode values are 1 for boot, 2
 * for burner and 3 for firmware, going by the status messages the loaders print. Each running-mode
 * or running-controller helper asks the device for its revision through one or more commands. It
 * hands each string to Check_Running_Mode and stops at the first nonzero answer, and the burner
 * loaders use those answers to decide when to jump and to confirm each jump. Raw buffers are
 * decoded with Common.Byte_To_Struct and shown in a grid the form supplies, with progress going to
 * form.Update_Info. The methods that take device_interface use 0 for the plain Command calls and 3
 * for the Scsi_ ones.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace fae_tool
{
    /// <summary>
    /// Static helpers with no fields. Every method takes the target device as a byte handle, and
    /// the UI methods also take the main_form to report to, so the only state shared between calls
    /// is whatever the device itself holds.
    /// </summary>
    class Function_Common
    {

        /// <summary>
        /// Check firmware running mode
        /// </summary>
        public static void Check_Running_Mode(string fw, out int mode, out int controller)
        {
            // Tests run top to bottom and the first match wins, so a revision containing both
            // "E7R" and "ST" is classified by the E7 rule. String.Contains is ordinal and
            // case-sensitive, which is why "E8b" is listed apart from "E8B". Controller 1 covers
            // the E7 and ST patterns and controller 2 the E8 and H8 patterns. An unmatched string
            // sets both outputs to 0, which every caller reads as "no answer, try the next
            // source".
            if (fw.Contains("E7R"))
            {
                mode = 1;
                controller = 1;
                return;
            }
            else if (fw.Contains("E7B"))
            {
                mode = 2;
                controller = 1;
                return;
            }
            else if (fw.Contains("E7F") || fw.Contains("E7S"))
            {
                mode = 3;
                controller = 1;
                return;
            }
            else if (fw.Contains("ST"))
            {
                // The ST rule reads the fourth character of the whole string (index 3), not the
                // character that follows "ST". For example, "xSTB" has 'B' at index 3, so it
                // yields mode 2 and controller 1.
                if (fw.Substring(3, 1) == "R")
                {
                    mode = 1;
                    controller = 1;
                    return;
                }
                else if (fw.Substring(3, 1) == "B" || fw.Substring(3, 1) == "H")
                {
                    mode = 2;
                    controller = 1;
                    return;
                }
                else if (fw.Substring(3, 1) == "S" || fw.Substring(3, 1) == "T" || fw.Substring(3, 1) == "D")
                {
                    mode = 3;
                    controller = 1;
                    return;
                }
                else
                {
                    // An ST revision with any other fourth character is treated as unrecognised,
                    // exactly like the final else branch.
                    mode = 0;
                    controller = 0;
                    return;
                }
            }
            else if (fw.Contains("E8R") || fw.Contains("H8R"))
            {
                mode = 1;
                controller = 2;
                return;
            }
            else if (fw.Contains("E8B") || fw.Contains("H8B") || fw.Contains("E8b"))
            {
                mode = 2;
                controller = 2;
                return;
            }
            else if (fw.Contains("E8F") || fw.Contains("H8F") || fw.Contains("E8T"))
            {
                mode = 3;
                controller = 2;
                return;
            }
            else
            {
                mode = 0;
                controller = 0;
                return;
            }
        }


        /// <summary>
        /// Get running controller
        /// </summary>
        public static int Nvme_Get_Running_Controller(byte device)
        {
            string fw;
            int mode;
            int controller;

            // Tries three sources in order: the FR field of identify controller, then the 5007
            // system-info dump, then bytes 410–417 of the 5008 dump. The first source whose
            // revision yields a nonzero controller wins. A failed command or an unrecognised
            // string simply moves on to the next source, and the mode output is computed but
            // ignored here.
            SYSTEM_INFO_5007 system_info_5007 = new SYSTEM_INFO_5007();
            // One 8192-byte buffer serves both dump commands. Each dump's revision is read only
            // after that dump reports success.
            byte[] system_info = new byte[8192];
            byte[] identify = new byte[4096];
            ADMIN_IDENTIFY_CONTROLLER controller_info = new ADMIN_IDENTIFY_CONTROLLER();

            //Send identify FW version
            if (Command.Identify_Controller(device, 0, identify) == 0)
            {
                controller_info = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);
                // FR is a char array from the marshalled structure, and new String keeps every
                // element including any trailing padding. Check_Running_Mode only tests for
                // substrings and index 3, so padding does not change the match.
                fw = new String(controller_info.FR);
                Check_Running_Mode(fw, out mode,out controller);
                if (controller != 0)
                {
                    return controller;
                }
            }

            //Send 5007 FW version
            if (Command.Nvme_Dump_System_Info_5007(device, system_info) == true)
            {
                system_info_5007 = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_info);
                fw = new String(system_info_5007.sDevInfo.ubFwRevisionAll);
                Check_Running_Mode(fw, out mode, out controller);
                if (controller != 0)
                {
                    return controller;
                }
            }

            //Send 5008 FW version
            if (Command.Nvme_Dump_System_Info_5008(device, system_info) == true)
            {
                // The 5008 dump is not marshalled into a structure. Its revision is taken as 8 raw
                // bytes at offset 410 and decoded as UTF-8.
                fw = Encoding.UTF8.GetString(system_info, 410, 8);
                Check_Running_Mode(fw, out mode, out controller);
                if (controller != 0)
                {
                    return controller;
                }
            }

            // 0 means none of the three sources produced a recognised revision, and this includes
            // the case where every command failed.
            return 0;
        }

        /// <summary>
        /// Get running controller
        /// </summary>
        public static int Ahci_Get_Running_Controller(byte device)
        {
            // Uses the same first-hit-wins scheme as the NVMe version, but with two sources: the
            // 512-byte ATA identify data and the 4096-byte 5008 dump.
            string fw = "";
            int mode;
            int controller;

            byte[] system_info = new byte[4096];
            byte[] identify_5008 = new byte[512];

            //Send identify FW version
            if (Command.Ahci_Identify_5008(device, identify_5008) == true)
            {
                // Offset 46, length 8, is where ATA IDENTIFY DEVICE data holds the firmware
                // revision (words 23–26). Common.Ata_String turns those bytes into the string that
                // is matched.
                fw = Common.Ata_String(identify_5008, 46,8);
                Check_Running_Mode(fw, out mode, out controller);
                if (controller != 0)
                {
                    return controller;
                }
            }

            //Send 5008 FW version
            if (Command.Ahci_Dump_System_Info_5008(device, system_info) == true)
            {
                fw = Encoding.UTF8.GetString(system_info, 410, 8);
                Check_Running_Mode(fw, out mode, out controller);
                if (controller != 0)
                {
                    return controller;
                }
            }

            return 0;
        }


        /// <summary>
        /// Get running controller
        /// </summary>
        public static int Scsi_Get_Running_Controller(byte device)
        {
            string fw;
            int mode;
            int controller;

            // There is only one source. The SCSI identify response is laid out as the NVMe
            // identify-controller structure, so FR is read the same way as on the NVMe path, and a
            // failed command or unknown revision returns 0.
            byte[] identify = new byte[4096];
            ADMIN_IDENTIFY_CONTROLLER controller_info = new ADMIN_IDENTIFY_CONTROLLER();

            //Send identify FW version
            if (Command.Scsi_Identify_Controller(device, identify) == 0)
            {
                controller_info = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);
                fw = new String(controller_info.FR);
                Check_Running_Mode(fw, out mode, out controller);
                if (controller != 0)
                {
                    return controller;
                }
            }

            return 0;
        }

        /// <summary>
        /// Get running mode
        /// </summary>
        public static int Nvme_Get_Running_Mode_5007(byte device)
        {
            string fw;
            int mode;
            int controller;

            // Mirrors Nvme_Get_Running_Controller but returns mode instead of controller, and
            // stops after the 5007 dump without consulting the 5008 dump. Load_Burner_5007 uses
            // this to decide whether a jump to boot is needed first.
            SYSTEM_INFO_5007 system_info_5007 = new SYSTEM_INFO_5007();
            byte[] system_info = new byte[8192];
            byte[] identify = new byte[4096];
            ADMIN_IDENTIFY_CONTROLLER controller_info = new ADMIN_IDENTIFY_CONTROLLER();

            //Send identify FW version
            if (Command.Identify_Controller(device, 0, identify) == 0)
            {
                controller_info = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);
                fw = new String(controller_info.FR);
                Check_Running_Mode(fw, out mode, out controller);
                // Testing mode rather than controller matters for an ST revision with an unknown
                // fourth character. Its mode is 0, so it falls through to the next source.
                if (mode != 0)
                {
                    return mode;
                }
            }

            //Send 5007 FW version
            if (Command.Nvme_Dump_System_Info_5007(device, system_info) == true)
            {
                system_info_5007 = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_info);
                fw = new String(system_info_5007.sDevInfo.ubFwRevisionAll);
                Check_Running_Mode(fw, out mode, out controller);
                if (mode != 0)
                {
                    return mode;
                }
            }

            return 0;
        }

        /// <summary>
        /// Get running mode
        /// </summary>
        public static int Nvme_Get_Running_Mode_5008(byte device)
        {
            string fw;
            int mode;
            int controller;

            // Uses identify first and then the 5008 dump at offset 410. The 5007 dump is never
            // consulted, so this variant suits devices that answer the 5008 dump.
            byte[] system_info = new byte[8192];
            byte[] identify = new byte[4096];
            ADMIN_IDENTIFY_CONTROLLER controller_info = new ADMIN_IDENTIFY_CONTROLLER();

            //Send identify FW version
            if (Command.Identify_Controller(device, 0, identify) == 0)
            {
                controller_info = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);
                fw = new String(controller_info.FR);
                Check_Running_Mode(fw, out mode, out controller);
                if (mode != 0)
                {
                    return mode;
                }
            }

            //Send 5008 FW version
            if (Command.Nvme_Dump_System_Info_5008(device, system_info) == true)
            {
                fw = Encoding.UTF8.GetString(system_info, 410, 8);
                Check_Running_Mode(fw, out mode, out controller);
                if (mode != 0)
                {
                    return mode;
                }
            }
            return 0;
        }

        /// <summary>
        /// Get running mode
        /// </summary>
        public static int Ahci_Get_Running_Mode_5008(byte device)
        {
            // Returns the mode from the ATA identify revision or, failing that, from the 5008
            // dump. Ahci_Load_Burner_5008 calls it before and after each jump, and every call
            // re-issues the device commands instead of reusing an earlier answer.
            string fw ="";
            int mode;
            int controller;


            byte[] system_info = new byte[4096];
            byte[] identify_5008 = new byte[512];

            //Send identify FW version
            if (Command.Ahci_Identify_5008(device, identify_5008) == true)
            {
                fw = Common.Ata_String(identify_5008, 46,8);
                Check_Running_Mode(fw, out mode, out controller);
                if (mode != 0)
                {
                    return mode;
                }
            }

            //Send 5008 FW version
            if (Command.Ahci_Dump_System_Info_5008(device, system_info) == true)
            {
                fw = Encoding.UTF8.GetString(system_info, 410, 8);
                Check_Running_Mode(fw, out mode, out controller);
                if (mode != 0)
                {
                    return mode;
                }
            }

            return 0;
        }

        /// <summary>
        /// Get running mode
        /// </summary>
        public static int Scsi_Get_Running_Mode(byte device)
        {
            string fw;
            int mode;
            int controller;

            // Scsi_Get_Smart_Standard calls this and refuses to read SMART unless it returns 3.
            byte[] identify = new byte[4096];
            ADMIN_IDENTIFY_CONTROLLER controller_info = new ADMIN_IDENTIFY_CONTROLLER();

            //Send identify FW version
            if (Command.Scsi_Identify_Controller(device, identify) == 0)
            {
                controller_info = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);
                fw = new String(controller_info.FR);
                Check_Running_Mode(fw, out mode, out controller);
                if (mode != 0)
                {
                    return mode;
                }
            }

            return 0;
        }

        /// <summary>
        /// Load burner SATA
        /// </summary>
        public static bool Ahci_Load_Burner_5008(byte device, main_form form)
        {
            // Sequence: if the device is already in burner mode (2), stop with success. From
            // firmware mode (3), jump to boot and require mode 1. Then scan flash IDs to pick a
            // burner image, program it, jump to it, wait, and require mode 2. Modes 0 and 1 go
            // straight to the flash scan without a jump. Any failed step posts a message and
            // returns false, leaving the device wherever that step left it.
            UInt32 boot_offset;
            UInt32 burner_bin_size;

            byte[] fw_bin;
            byte[] buffer_512 = new byte[512];
            byte[] buffer_1024 = new byte[1024];
            BIN_HEADER_5008 bin_header_5008 = new BIN_HEADER_5008();

            //Check running mode
            if (Ahci_Get_Running_Mode_5008(device) == 2)
            {
                return true;
            }

            //Check running mode
            if (Ahci_Get_Running_Mode_5008(device) == 3)
            {
                // Reached only when a second, fresh mode query reports firmware mode. That query
                // is separate from the burner-mode check above, so the device is asked twice
                // before any jump.
                form.Update_Info("Jump To Boot");
                if (Command.Ahci_Isp_Jump_Boot_5008(device) == false)
                {
                    form.Update_Info("Jump To Boot Fail");
                    return false;
                }
                //Check jump status
                form.Update_Info("Check Boot Mode");
                // After the jump the device must report boot mode (1). Anything else aborts,
                // including 0 when no revision can be read.
                if (Ahci_Get_Running_Mode_5008(device) != 1)
                {
                    form.Update_Info("Need Run On Boot Mode");
                    return false;
                }
            }


            //Send scan flash id
            form.Update_Info("Scan Flash ID");
            // The 1024-byte scan result is consumed only by Get_Flash_Type, which looks at bytes 0
            // and 5.
            if (Command.Nvme_Scan_All_Flash_Id_5007(device, buffer_1024) == false)
            {
                form.Update_Info("Scan Flash ID Fail");
                return false;
            }


            //Prepare burner binary
            if (Get_Flash_Type(buffer_1024) == 1)
            {
                // Only types 1 and 2 have an embedded burner resource. Types 3 and 0 fall to the
                // else branch and abort with "Flash ID Not Match".
                fw_bin = Properties.Resources.fw_5008_bisc2_ahci;
            }
            else if (Get_Flash_Type(buffer_1024) == 2)
            {
                fw_bin = Properties.Resources.fw_5008_sandisk_ahci;
            }
            else
            {
                form.Update_Info("Flash ID Not Match");
                return false;
            }
            // The image starts with a 512-byte header, and only that slice is marshalled into
            // BIN_HEADER_5008.
            Array.Copy(fw_bin, 0, buffer_512, 0, 512);
            bin_header_5008 = Common.Byte_To_Struct<BIN_HEADER_5008>(buffer_512);
            boot_offset = 512;
            // The header's size passes through Common.Endian_Swap before use. The burner body then
            // occupies fw_bin[512 .. 512 + size): for example, a swapped size of 0x10000 copies
            // 65536 bytes starting at offset 512.
            burner_bin_size = Common.Endian_Swap(bin_header_5008.burner_bin_size);
            byte[] burner_bin = new byte[burner_bin_size];
            byte[] burner_bin_header = new byte[512];
            Array.Copy(fw_bin, boot_offset, burner_bin, 0, burner_bin_size);
            // The first 512 bytes of the burner body are copied separately because the jump
            // command takes that block, while the program command takes the whole body.
            Array.Copy(fw_bin, boot_offset, burner_bin_header, 0, 512);

            //Program burner
            form.Update_Info("Program Burner");
            if (Command.Ahci_Isp_Program_Burner_5008(device, 1, burner_bin_size, burner_bin) == false)
            {
                form.Update_Info("Isp Program Burner Fail");
                return false;
            }
            //Jump to burner
            form.Update_Info("Jump to Burner");
            if (Command.Ahci_Isp_Jump_A_Pram_5008(device, burner_bin_header) == false)
            {
                form.Update_Info("Jump to Burner Fail");
                return false;
            }
            // A fixed 3-second pause comes before the mode is queried again. There is no retry
            // loop here, unlike the status polling in Load_Burner_5007.
            Thread.Sleep(3000);

            //Check running mode
            form.Update_Info("Check Burner Mode");
            // Success requires the device to report burner mode (2) after the jump and the pause.
            if (Ahci_Get_Running_Mode_5008(device) != 2)
            {
                form.Update_Info("Need Run On Burner Mode");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load burner PCIE
        /// </summary>
        public static bool Load_Burner_5007(byte device,byte[] fw_bin,main_form form)
        {
            // Unlike the AHCI loader, the caller supplies the image, and each jump is confirmed
            // through the 5007 status block instead of by re-reading the firmware revision. From
            // mode 2 or 3 it jumps to boot and waits for status 0 with identify 1, while mode 0 or
            // 1 goes straight to programming. It then programs the burner, jumps, and waits for
            // status 0 with identify 2. Each failure posts a message and returns false.
            UInt32 boot_offset;
            UInt32 boot2_burner_bin_size;
            UInt32 boot2_fw_bin_size;
            UInt32 burner_bin_size;

            byte[] buffer_512 = new byte[512];
            byte[] status_buffer = new byte[512];
            DEVICE_STATUS_5007 device_status = new DEVICE_STATUS_5007();
            BIN_HEADER_5007 bin_header = new BIN_HEADER_5007();

            //Check running mode and jump to boot
            int identify;
            // The local named identify holds the running mode returned by
            // Nvme_Get_Running_Mode_5007, not identify data.
            identify = Nvme_Get_Running_Mode_5007(device);
            // Both firmware (3) and burner (2) are sent back to boot first. So an already running
            // burner is reloaded here, whereas Ahci_Load_Burner_5008 returns early in that case.
            if (identify == 3 || identify == 2)
            {
                form.Update_Info("Jump To Boot");
                if (Command.Nvme_Isp_Jump_Boot_5007(device) == false)
                {
                    form.Update_Info("Jump To Boot Fail");
                    return false;
                }
                //Check jump status
                form.Update_Info("Check Jump To Boot Status");
                // Makes up to 10 status reads with a 1-second sleep after each miss, so the wait
                // is at most about nine seconds of sleeping. A failed status read aborts at once
                // instead of being retried.
                for (int i = 0; i < 10; i++)
                {
                    if (Command.Nvme_Get_Status_5007(device, status_buffer) == false)
                    {
                        form.Update_Info("Get Status Fail");
                        return false;
                    }
                    // Status 0 together with identify 1 is the only combination accepted as being
                    // in boot.
                    device_status = Common.Byte_To_Struct<DEVICE_STATUS_5007>(status_buffer);
                    if (device_status.status == 0 && device_status.identify == 1)
                    {
                        break;
                    }
                    else
                    {
                        // On the tenth unsuccessful read the method gives up without sleeping
                        // again.
                        if (i == 9)
                        {
                            form.Update_Info("Jump To Boot Fail");
                            return false;
                        }
                        Thread.Sleep(1000);
                    }
                }
            }

            //Get burner information
            Array.Copy(fw_bin, 0, buffer_512, 0, 512);
            // Image layout: a 512-byte header, then the boot2 burner, the boot2 firmware and the
            // burner itself. Each size is taken from the header after Common.Endian_Swap.
            bin_header = Common.Byte_To_Struct<BIN_HEADER_5007>(buffer_512);
            boot_offset = 512;
            boot2_burner_bin_size = Common.Endian_Swap(bin_header.boot2_burner_bin_size);
            boot2_fw_bin_size = Common.Endian_Swap(bin_header.boot2_fw_bin_size);
            burner_bin_size = Common.Endian_Swap(bin_header.burner_bin_size);
            byte[] burner_bin = new byte[burner_bin_size];
            // Burner offset example: boot2 sizes of 0x1000 and 0x2000 give 512 + 4096 + 8192 =
            // 12800, and burner_bin_size bytes are copied from that offset.
            Array.Copy(fw_bin, (boot_offset + boot2_burner_bin_size + boot2_fw_bin_size), burner_bin, 0, burner_bin_size);


            //Program burner
            form.Update_Info("Program Burner");
            if (Command.Nvme_Isp_Program_Burner_5007(device, 0, burner_bin_size, burner_bin) == false)
            {
                form.Update_Info("Isp Program Burner Fail");
                return false;
            }
            //Jump to burner
            form.Update_Info("Jump to Burner");
            // Control passes through the jump-to-firmware command. The loop below then waits for
            // the status block to report identify 2, the burner.
            if (Command.Nvme_Isp_Jump_Fw_5007(device) == false)
            {
                form.Update_Info("Jump to FW Fail");
                return false;
            }
            //Check jump status
            form.Update_Info("Check Jump To Burner Status");
            for (int i = 0; i < 10; i++)
            {
                if (Command.Nvme_Get_Status_5007(device, status_buffer) == false)
                {
                    form.Update_Info("Get Status Fail");
                    return false;
                }
                device_status = Common.Byte_To_Struct<DEVICE_STATUS_5007>(status_buffer);
                // The same status-0 rule as the boot wait applies, but identify must now be 2.
                if (device_status.status == 0 && device_status.identify == 2)
                {
                    break;
                }
                else
                {
                    if (i == 9)
                    {
                        form.Update_Info("Jump to Burner Fail");
                        return false;
                    }
                    Thread.Sleep(1000);
                }
            }
            return true;
        }

        /// <summary>
        /// NVMe identify device
        /// </summary>
        public static void Nvme_Identify(byte device,main_form form)
        {
            // Reads identify controller with the same arguments the running-mode helpers use, then
            // shows five fields in a two-column Item/Value grid obtained from the form. On command
            // failure the method returns before touching the grid.
            ADMIN_IDENTIFY_CONTROLLER controller = new ADMIN_IDENTIFY_CONTROLLER();
            byte[] identify = new byte[4096];
            form.Update_Info("Identify");
            if (Command.Identify_Controller(device, 0, identify) != 0)
            {
                form.Update_Info("Identify Fail");
                return;
            }
            controller = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);
            form.Update_Info("Decode Identify");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Item", "Item");
            grid.Columns.Add("Value", "Value");
            String formated_string;
            // X4 zero-pads to four hex digits, so a vendor ID of 0xAB shows as 0x00AB.
            grid.Rows.Add("PCI Vendor ID", "0x" + controller.VID.ToString("X4"));
            grid.Rows.Add("PCI Subsystem Vendor ID", "0x" + controller.SSVID.ToString("X4"));
            // The char arrays become strings with every element kept, so any padding stored in SN,
            // MN or FR appears in the cell as well.
            formated_string = new string(controller.SN);
            grid.Rows.Add("Serial Number", formated_string);
            formated_string = new string(controller.MN);
            grid.Rows.Add("Model Number", formated_string);
            formated_string = new string(controller.FR);
            grid.Rows.Add("Firmware Revision", formated_string);
            // Column sizing comes after the rows are added. The first column is fixed at 200
            // pixels and the value column fills the remaining width.
            grid.Columns[0].Width = 200;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }

        /// <summary>
        /// SCSI identify device
        /// </summary>
        public static void Scsi_Identify(byte device, main_form form)
        {
            // Builds the same grid and fields as Nvme_Identify; only the command differs. The SCSI
            // response is decoded with the NVMe identify-controller structure.
            ADMIN_IDENTIFY_CONTROLLER controller = new ADMIN_IDENTIFY_CONTROLLER();
            byte[] identify = new byte[4096];
            form.Update_Info("Identify");
            if (Command.Scsi_Identify_Controller(device, identify) != 0)
            {
                form.Update_Info("Identify Fail");
                return;
            }
            controller = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);
            form.Update_Info("Decode Identify");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Item", "Item");
            grid.Columns.Add("Value", "Value");
            String formated_string;
            grid.Rows.Add("PCI Vendor ID", "0x" + controller.VID.ToString("X4"));
            grid.Rows.Add("PCI Subsystem Vendor ID", "0x" + controller.SSVID.ToString("X4"));
            formated_string = new string(controller.SN);
            grid.Rows.Add("Serial Number", formated_string);
            formated_string = new string(controller.MN);
            grid.Rows.Add("Model Number", formated_string);
            formated_string = new string(controller.FR);
            grid.Rows.Add("Firmware Revision", formated_string);
            grid.Columns[0].Width = 200;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            form.Display_Grid();
        }

        /// <summary>
        /// NVMe secure erase 
        /// </summary>
        public static void Nvme_Secure_Erase(byte device, main_form form)
        {
            // Issues Format_Nvm with the same arguments Secure_Erase uses for interface 0. Any
            // nonzero return is failure, and the outcome is reported only through
            // form.Update_Info, not a message box.
            form.Update_Info("Secure Erase");
            if (Command.Format_Nvm(device, 0, 1) != 0)
            {
                form.Update_Info("Secure_Erase Fail");
                return;
            }
            form.Update_Info("Secure Erase Success");
        }

        /// <summary>
        /// SCSI secure erase command
        /// </summary>
        public static void Scsi_Secure_Erase(byte device, main_form form)
        {
            // The SCSI counterpart of Nvme_Secure_Erase: any nonzero return from Scsi_Format_Nvm
            // counts as failure, and results go to the info line.
            form.Update_Info("Secure Erase");
            if (Command.Scsi_Format_Nvm(device) != 0)
            {
                form.Update_Info("Secure Erase Fail");
                return;
            }
            form.Update_Info("Secure Erase Success");
        }

        /// <summary>
        /// SCSI get SMART Standard data
        /// </summary>
        public static void Scsi_Get_Smart_Standard(byte device, main_form form)
        {
            byte[] smart = new byte[4096];
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            // SMART is read only in firmware mode (3). A failed mode query or an unrecognised
            // revision also yields 0 and stops here.
            form.Update_Info("Check FW Mode");
            if (Scsi_Get_Running_Mode(device) != 3)
            {
                form.Update_Info("Need Run On FW mode");
                return;
            }

            form.Update_Info("Dump Standard SMART");
            if (Command.Scsi_Get_Standard_Smart(device, smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            // The response is decoded with the same STANDARD_SMART structure used for NVMe, so
            // Display_Standard_Smart renders either source.
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(smart);
            form.Update_Info("Decode SMART");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            Display_Standard_Smart(standard_smart, grid);
            // Column widths are set after Display_Standard_Smart has added the rows. The
            // Description column fills whatever width remains.
            grid.Columns[0].Width = 30;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 70;
            grid.Columns[3].Width = 100;
            form.Display_Grid();
        }

        /// <summary>
        /// Appends rows to a grid that must already have four columns (Id, Description, Value,
        /// Unit). It adds no columns and sets no widths, which its callers do around it. The Id
        /// strings are fixed display labels, and 06 is not among them.
        /// </summary>
        public static void Display_Standard_Smart(STANDARD_SMART standard_smart, DataGridView grid)
        {
            UInt64 value;
            grid.Rows.Add("01", "Critical Warning", standard_smart.CriticalWarning, "-");
            // Temperatures are put in the grid exactly as the structure holds them, labelled K,
            // with no conversion.
            grid.Rows.Add("02", "Composite Temperature", (standard_smart).CompositeTemperature, "K");
            grid.Rows.Add("03", "Available Spare", standard_smart.AvailSpare, "%");
            grid.Rows.Add("04", "Available Spare Threshold", standard_smart.AvailSpareThreshold, "%");
            grid.Rows.Add("05", "Percentage Used", standard_smart.PercentageUsed, "%");
            // Each 16-byte counter is reduced to one UInt64 by adding the value read from bytes
            // 8–15 to the value read from bytes 0–7. BitConverter uses the machine's byte order,
            // so a low part of 1500 with a high part of 0 shows as 1500.
            value = BitConverter.ToUInt64(standard_smart.DataUnitRead, 8) + BitConverter.ToUInt64(standard_smart.DataUnitRead, 0);
            grid.Rows.Add("07", "Data Units Read", value, "1000 Sectors");
            value = BitConverter.ToUInt64(standard_smart.DataUnitWrite, 8) + BitConverter.ToUInt64(standard_smart.DataUnitWrite, 0);
            grid.Rows.Add("08", "Data Units Written", value, "1000 Sectors");
            value = BitConverter.ToUInt64(standard_smart.HostRdCmds, 8) + BitConverter.ToUInt64(standard_smart.HostRdCmds, 0);
            grid.Rows.Add("09", "Host Read Commands", value, "Count");
            value = BitConverter.ToUInt64(standard_smart.HostWTCmds, 8) + BitConverter.ToUInt64(standard_smart.HostWTCmds, 0);
            grid.Rows.Add("0A", "Host Write Commands", value, "Count");
            value = BitConverter.ToUInt64(standard_smart.CntlrBusyTime, 8) + BitConverter.ToUInt64(standard_smart.CntlrBusyTime, 0);
            grid.Rows.Add("0B", "Controller Busy Time", value, "Mins");
            value = BitConverter.ToUInt64(standard_smart.PowerCycle, 8) + BitConverter.ToUInt64(standard_smart.PowerCycle, 0);
            grid.Rows.Add("0C", "Power Cycles", value, "Count");
            value = BitConverter.ToUInt64(standard_smart.PowerOnHours, 8) + BitConverter.ToUInt64(standard_smart.PowerOnHours, 0);
            grid.Rows.Add("0D", "Power On Hours", value, "Count");
            value = BitConverter.ToUInt64(standard_smart.UnsafeShutdowns, 8) + BitConverter.ToUInt64(standard_smart.UnsafeShutdowns, 0);
            grid.Rows.Add("0E", "Unsafe Shutdowns", value, "Count");
            value = BitConverter.ToUInt64(standard_smart.MediaErr, 8) + BitConverter.ToUInt64(standard_smart.MediaErr, 0);
            grid.Rows.Add("0F", "Media Errors", value, "Count");
            value = BitConverter.ToUInt64(standard_smart.NumOfErrInfoLogEntries, 8) + BitConverter.ToUInt64(standard_smart.NumOfErrInfoLogEntries, 0);
            grid.Rows.Add("10", "Error Log Number", value, "Count");
            // These two time fields, and the sensor fields below, go in directly without the
            // 16-byte folding.
            grid.Rows.Add("11", "Warning Composite Temperature Time", standard_smart.WarningCompositeTemperatureTimeMins, "Mins");
            grid.Rows.Add("12", "Critical Composite Temperature Time", standard_smart.CriticalCompositeTemperatureTimeMins, "Mins");
            grid.Rows.Add("13", "Temperature Sensor 1", standard_smart.TemperatureSensor1, "K");
            grid.Rows.Add("14", "Temperature Sensor 2", standard_smart.TemperatureSensor2, "K");
            grid.Rows.Add("15", "Temperature Sensor 3", standard_smart.TemperatureSensor3, "K");
            grid.Rows.Add("16", "Temperature Sensor 4", standard_smart.TemperatureSensor4, "K");
            grid.Rows.Add("17", "Temperature Sensor 5", standard_smart.TemperatureSensor5, "K");
            grid.Rows.Add("18", "Temperature Sensor 6", standard_smart.TemperatureSensor6, "K");
            grid.Rows.Add("19", "Temperature Sensor 7", standard_smart.TemperatureSensor7, "K");
            grid.Rows.Add("1A", "Temperature Sensor 8", standard_smart.TemperatureSensor8, "K");
        }

        /// <summary>
        /// Classifies a flash-ID scan from byte 0 and bit 0x20 of byte 5. For example, byte 0 =
        /// 0x98 with byte 5 = 0x3C gives 0x3C &amp; 0x20 = 0x20, so the result is 1. Any other byte
        /// 0 gives 0. The buffer must hold at least six bytes; Ahci_Load_Burner_5008 passes 1024.
        /// </summary>
        public static int Get_Flash_Type(byte[] flash_id_buffer)
        {
            if (flash_id_buffer[0] == 0x98 && (flash_id_buffer[5] & 0x20) == 0x00)
            {
                //Toshiba NAND
                return 3;
            }
            else if (flash_id_buffer[0] == 0x98 && (flash_id_buffer[5] & 0x20) == 0x20)
            {
                //BiCs2 NAND
                return 1;
            }
            else if (flash_id_buffer[0] == 0x45)
            {
                //SanDisk NAND
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// SCSI get standard and vendor SMART data
        /// </summary>
        public static void Scsi_Get_Smart_K(byte device, main_form form)
        {
            // Unlike Scsi_Get_Smart_Standard, there is no firmware-mode check here. Both the
            // standard and the vendor SMART reads must succeed before the grid is touched. The
            // vendor buffer is decoded as VENDOR_SMART_5007, and its rows, ids 1C to 26, are
            // appended after the standard ones.
            byte[] smart = new byte[4096];
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            byte[] vendor_smart = new byte[4096];
            VENDOR_SMART_5007 vendor_smart_5007 = new VENDOR_SMART_5007();

            form.Update_Info("Dump Standard SMART");
            if (Command.Scsi_Get_Standard_Smart(device, smart) != 0)
            {
                form.Update_Info("Dump Standard SMART Fail");
                return;
            }
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(smart);

            form.Update_Info("Dump Vendor SMART");
            if (Command.Scsi_Get_Vendor_Smart(device, vendor_smart) != 0)
            {
                form.Update_Info("Dump Vendor SMART Fail");
                return;
            }


            vendor_smart_5007 = Common.Byte_To_Struct<VENDOR_SMART_5007>(vendor_smart);

            form.Update_Info("Decode SMART");
            DataGridView grid = form.Get_Grid();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            Display_Standard_Smart(standard_smart, grid);
            // Vendor fields are shown as stored, with no folding or unit conversion.
            grid.Rows.Add("1C", "Flash Write Sector", vendor_smart_5007.FlashWriteSector, "Sector");
            grid.Rows.Add("1D", "UNC Error", vendor_smart_5007.UNCError, "Count");
            grid.Rows.Add("1E", "Early Bad Block Cnt", vendor_smart_5007.EarlyBadBlockCnt, "Block");
            grid.Rows.Add("1F", "Later Bad Block Cnt", vendor_smart_5007.LaterBadBlockCnt, "Block");
            grid.Rows.Add("20", "Prog Later BB Cnt", vendor_smart_5007.ProgLaterBBCnt, "Block");
            grid.Rows.Add("21", "Erase Later BB Cnt", vendor_smart_5007.EraseLaterBBCnt, "Block");
            grid.Rows.Add("22", "User Total Erase Cnt", vendor_smart_5007.TotUserEraseCnt, "Count");
            grid.Rows.Add("23", "User Max Erase Cnt", vendor_smart_5007.UserMaxEraseCnt, "Count");
            grid.Rows.Add("24", "User Avg Erase Cnt", vendor_smart_5007.UserAvgEraseCnt, "Count");
            grid.Rows.Add("25", "Allocated LBA", vendor_smart_5007.AllocatedLBA, "Sector");
            grid.Rows.Add("26", "Read Retry Count", vendor_smart_5007.FgReadRetryCnt, "Count");
            // Same column layout as the other four-column SMART grids, applied after all rows
            // exist.
            grid.Columns[0].Width = 30;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 70;
            grid.Columns[3].Width = 100;
            form.Display_Grid();
        }

        /// <summary>
        /// Starts a self-test with the caller's code, then polls the self-test log every 3 seconds
        /// and posts the completion percentage. When the log shows no operation in progress, it
        /// decodes only the newest result entry, result[0], into a two-column grid.
        /// </summary>
        public static void Scsi_Device_Self_Test(byte device, byte self_test_code, main_form form)
        {
            // 564 bytes matches the NVMe Device Self-test log: a 4-byte header plus 20 result
            // entries of 28 bytes each.
            byte[] dst_log = new byte[564];
            DEVICE_SELF_TEST_LOG device_self_test_log = new DEVICE_SELF_TEST_LOG();
            form.Update_Info("Device Self Test");
            // The 3 passed here and to Get_Dst is the same value the interface-switched methods
            // use for their Scsi_ branch.
            if (Command.Device_Self_Test(device, 3, self_test_code) != 0)
            {
                form.Update_Info("Device Self Test Fail");
                return;
            }
            // There is no attempt limit. The loop ends only when the log reads as idle or a log
            // read fails.
            while (true)
            {
                if (Command.Get_Dst(device, 3, dst_log) != 0)
                {
                    form.Update_Info("Get DST Log Fail");
                    return;
                }
                device_self_test_log = Common.Byte_To_Struct<DEVICE_SELF_TEST_LOG>(dst_log);
                // Both the current operation and its completion must be 0 before the result entry
                // is read. Otherwise the completion value is shown as progress.
                if (device_self_test_log.current_completion == 0 && device_self_test_log.current_operation == 0)
                {
                    form.Update_Info("Progress : 100 %");
                    DataGridView grid = form.Get_Grid();
                    grid.Columns.Add("Item", "Item");
                    grid.Columns.Add("Value", "Value");

                    // The status byte packs the test type in its high nibble and the result code
                    // in its low nibble. For example, 0x17 gives operation 1 (short test) and
                    // result 7 (failed segment recorded).
                    int operation = (device_self_test_log.result[0].status >> 4) & 0x0F;
                    int result = (device_self_test_log.result[0].status) & 0x0F;
                    int segment = device_self_test_log.result[0].segment_number;
                    int valid_information = device_self_test_log.result[0].valid_info;

                    if (operation == 1)
                    {
                        grid.Rows.Add("Operation", "Short device self-test");
                    }
                    else if (operation == 2)
                    {
                        grid.Rows.Add("Operation", "Extended device self-test");
                    }
                    else if (operation == 14)
                    {
                        grid.Rows.Add("Operation", "Vendor specific");
                    }
                    else
                    {
                        grid.Rows.Add("Operation", "Unknown");
                    }

                    if (result == 0)
                    {
                        grid.Rows.Add("Result", "Operation completed without error");
                    }
                    else if (result == 1)
                    {
                        grid.Rows.Add("Result", "Operation was aborted by a Device Self-test command");
                    }
                    else if (result == 2)
                    {
                        grid.Rows.Add("Result", "Operation was aborted by a Controller Level Reset");
                    }
                    else if (result == 3)
                    {
                        grid.Rows.Add("Result", "Operation was aborted due to a removal of a namespace from the namespace inventory");
                    }
                    else if (result == 4)
                    {
                        grid.Rows.Add("Result", "Operation was aborted due to the processing of a Format NVM command");
                    }
                    else if (result == 5)
                    {
                        grid.Rows.Add("Result", "A fatal error or unknown test error occurred while the controller was executing the device self-test operation and the operation did not complete");
                    }
                    else if (result == 6)
                    {
                        grid.Rows.Add("Result", "Operation completed with a segment that failed and the segment that failed is not known");
                    }
                    else if (result == 7)
                    {
                        grid.Rows.Add("Result", "Operation completed with one or more failed segments and the first segment that failed is indicated in the Segment Number field");
                    }
                    else if (result == 8)
                    {
                        grid.Rows.Add("Result", "Operation was aborted for unknown reason");
                    }
                    else if(result == 15)
                    {
                        grid.Rows.Add("Result", "Entry not used (does not contain a test result)");
                    }
                    else
                    {
                        grid.Rows.Add("Result", "Unknown");
                    }

                    // Segment numbers map to names defined here: 2 and 9 both read as SMART Check,
                    // 10 as Finish, and any other value as Unknown.
                    if (segment == 1)
                    {
                        grid.Rows.Add("Segment", "RAM Check");
                    }
                    else if (segment == 2 || segment == 9)
                    {
                        grid.Rows.Add("Segment", "SMART Check");
                    }
                    else if (segment == 3)
                    {
                        grid.Rows.Add("Segment", "Volatile memory backup");
                    }
                    else if (segment == 4)
                    {
                        grid.Rows.Add("Segment", "Metadata validation");
                    }
                    else if (segment == 5)
                    {
                        grid.Rows.Add("Segment", "NVM integrity");
                    }
                    else if (segment == 6)
                    {
                        grid.Rows.Add("Segment", "Data Integrity");
                    }
                    else if (segment == 7)
                    {
                        grid.Rows.Add("Segment", "Media Check");
                    }
                    else if (segment == 8)
                    {
                        grid.Rows.Add("Segment", "Drive Life");
                    }
                    else if (segment == 10 )
                    {
                        grid.Rows.Add("Segment", "Finish");
                    }
                    else
                    {
                        grid.Rows.Add("Segment", "Unknown");
                    }

                    // Each optional field is shown only when its valid-information bit is set:
                    // 0x01 for NSID, 0x02 for failing LBA, 0x04 for status code type and 0x08 for
                    // status code.
                    if ((valid_information & 0x01) == 0x01)
                    {
                        grid.Rows.Add("NSID", device_self_test_log.result[0].nsid);
                    }

                    if ((valid_information & 0x02) == 0x02)
                    {
                        // The failing LBA is shown in unpadded hex, so 4096 becomes 0x1000.
                        grid.Rows.Add("Failing LBA", "0x" + device_self_test_log.result[0].failing_lba.ToString("X"));
                    }

                    if ((valid_information & 0x04) == 0x04)
                    {
                        grid.Rows.Add("Status Code Type", device_self_test_log.result[0].status_code_type);
                    }

                    if ((valid_information & 0x08) == 0x08)
                    {
                        grid.Rows.Add("Status Code", device_self_test_log.result[0].status_code);
                    }


                    grid.Columns[0].Width = 120;
                    grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    form.Display_Grid();
                    return;
                }
                else
                {
                    // Shows current_completion as reported, then pauses 3 seconds before the next
                    // log read.
                    form.Update_Info("Progress : " + device_self_test_log.current_completion.ToString() + " %");
                    Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// Reads 512 bytes with Get_Status_5012 and writes them to sr.bin, a relative path resolved
        /// against the process's current directory. Success posts no final message, so the
        /// save-step text remains on the info line.
        /// </summary>
        public static void Security_Protocol_In(byte device, main_form form)
        {
            byte[] security_data = new byte[512];
            form.Update_Info("get status");
            if (Command.Get_Status_5012(device, 3, security_data) != 0)
            {
                form.Update_Info("Security Protocol In Fail");
                return;
            }
            form.Update_Info("Save Security Protocol In Data to 'sr.bin'");
            if (Common.Byte_To_File("sr.bin", security_data) == false)
            {
                form.Update_Info("Save Security Protocol In Data Fail");
                return;
            }
        }

        /// <summary>
        /// Get device summary
        /// </summary>
        public static void Get_Summary(byte device, int controller, int device_interface, main_form form)
        {
            // For interface 0 it reads SMART, identify controller and identify namespace; for
            // interface 3 it reads SMART, identify and capacity through Scsi_ commands. Any failed
            // read shows a message box and returns before the form is updated. On success the form
            // receives power-on hours, available spare as endurance, TRIM support and size in GiB.
            byte[] smart = new byte[4096];
            byte[] identify = new byte[4096];
            byte[] namespace_data = new byte[4096];
            byte[] capacity = new byte[256];
            STANDARD_SMART standard_smart = new STANDARD_SMART();
            ADMIN_IDENTIFY_CONTROLLER controller_identify = new ADMIN_IDENTIFY_CONTROLLER();
            ADMIN_IDENTIFY_NAMESPACE name_space = new ADMIN_IDENTIFY_NAMESPACE();
            UInt64 device_size = 0;

            if (device_interface == 0)
            {
                //Get SMART
                if (Command.Get_Standard_Smart(device, device_interface, smart) != 0)
                {
                    MessageBox.Show("Get SMART Fail");
                    return;
                }
                //Identify controller
                if (Command.Identify_Controller(device, device_interface, identify) != 0)
                {
                    MessageBox.Show("Identify Controller Fail");
                    return;
                }
                //Identify namespace
                if (Command.Identify_Namespace(device, device_interface, namespace_data) != 0)
                {
                    MessageBox.Show("Identify Namespace Fail");
                    return;
                }
                name_space = Common.Byte_To_Struct<ADMIN_IDENTIFY_NAMESPACE>(namespace_data);
                // Shift binds more loosely than subtraction, so this is 2 << (LBADS - 1), which is
                // 2^LBADS bytes per block; LBADS 9 gives 512. The low four bits of FLBAS pick the
                // active LBA format.
                UInt64 SZE = (UInt64)2 << ((name_space.LBAFx[(name_space.FLBAS & 0xF)].LBADS)) - 1;
                // Size in GiB, truncated: NSZE 1,000,215,216 × 512 = 512,110,190,592 bytes, and
                // dividing by 1024³ gives about 476.9, stored as 476.
                device_size = (name_space.NSZE * SZE) / 1024 / 1024 / 1024;
            }
            else if (device_interface == 3)
            {
                //Get SMART
                if (Command.Scsi_Get_Standard_Smart(device, smart) != 0)
                {
                    MessageBox.Show("Get SMART Fail");
                    return;
                }
                //Identify controller
                if (Command.Scsi_Identify_Controller(device, identify) != 0)
                {
                    MessageBox.Show("Identify Fail");
                    return;
                }
                //Get capacity
                if (Command.SCSI_READ_CAPACITY(device, capacity) != 0)
                {
                    MessageBox.Show("Identify Fail");
                    return;
                }
                // Bytes 0–3 and 4–7 of the capacity data are each read as a UInt32 and passed
                // through Common.Endian_Swap, giving the block value and the block length.
                UInt32 get_capacity = Common.Endian_Swap(BitConverter.ToUInt32(capacity, 0));
                UInt32 block_size = Common.Endian_Swap(BitConverter.ToUInt32(capacity, 4));
                // The divisions run before the multiply, and each one truncates. For example,
                // 1,000,215,215 / 1024 = 976,772, / 1024 = 953, × 512 = 487,936, / 1024 = 476.
                device_size = (get_capacity / (1024) / (1024) * (block_size)) / (1024);
            }
            else
            {
                MessageBox.Show("Unknown Device");
                return;
            }

            // Both branches fill smart and identify in layouts these structures decode, so
            // everything after this point is shared.
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(smart);
            controller_identify = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(identify);

            //Update power on hour
            UInt64 power_on_hours;
            // Uses the same 16-byte folding as Display_Standard_Smart: the high eight bytes' value
            // is added to the low eight bytes' value.
            power_on_hours = BitConverter.ToUInt64(standard_smart.PowerOnHours, 8) + BitConverter.ToUInt64(standard_smart.PowerOnHours, 0);
            form.Update_Poweron(power_on_hours);

            //Update endurance
            form.Update_Endurance(standard_smart.AvailSpare);

            //Update TRIM
            if ((controller_identify.oncs.oncs & 0x4) == 0x4)
            {
                // Bit 2 of ONCS (0x4) is the NVMe Dataset Management capability, which is reported
                // to the form as TRIM support.
                form.Update_Trim(true);
            }
            else
            {
                form.Update_Trim(false);
            }

            //Update size
            form.Update_Size(device_size);
        }

        /// <summary>
        /// Get SMART data
        /// </summary>
        public static void Get_Smart(byte device, int controller, int device_interface, main_form form)
        {
            // Uses the same interface switch as Get_Summary but performs only the SMART read, with
            // no running-mode check. The rows go into the grid from form.Get_Smart_Grid, laid out
            // like the other four-column SMART grids.
            byte[] smart = new byte[4096];
            STANDARD_SMART standard_smart = new STANDARD_SMART();

            if (device_interface == 0)
            {
                if (Command.Get_Standard_Smart(device, device_interface, smart) != 0)
                {
                    MessageBox.Show("Get SMART Fail");
                    return;
                }
            }
            else if (device_interface == 3)
            {
                if (Command.Scsi_Get_Standard_Smart(device, smart) != 0)
                {
                    MessageBox.Show("Get SMART Fail");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Unknown Device");
                return;
            }

            // Decoding happens only after one of the two branches has filled smart successfully;
            // unknown interfaces and failures have already returned.
            standard_smart = Common.Byte_To_Struct<STANDARD_SMART>(smart);
            DataGridView grid = form.Get_Smart_Grid();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            Display_Standard_Smart(standard_smart, grid);
            
            grid.Columns[0].Width = 30;
            grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.Columns[2].Width = 70;
            grid.Columns[3].Width = 100;
            // Display_Grid is called after the SMART grid is filled, as every other grid-building
            // method here does.
            form.Display_Grid();
        }
      
        /// <summary>
        /// Download and commit firmware 
        /// </summary>
        public static void Dlmc(byte device, int controller, int device_interface, main_form form)
        {
            // Chooses the image by controller family, then downloads and commits it with the
            // command pair for the interface; commit runs only after a successful download.
            // Download and commit failures go to form.Update_Info. An unknown controller or
            // interface, and the final success, are reported by message box.
            byte[] fw_bin;
            UInt32 transfer_size;
            if (controller == 1)
            {
                byte[] update_firmware = Properties.Resources.fw_5007;
                UInt32 boot_offset;
                UInt32 boot2_burner_bin_size;
                UInt32 boot2_fw_bin_size;
                UInt32 burner_bin_size;
                UInt32 fw_bin_size;

                BIN_HEADER_5007 bin_header = new BIN_HEADER_5007();
                // The whole resource is handed to Byte_To_Struct here, rather than a 512-byte
                // slice as in the loaders, and the header is read from its start.
                bin_header = Common.Byte_To_Struct<BIN_HEADER_5007>(update_firmware);
                boot_offset = 512;
                boot2_burner_bin_size = Common.Endian_Swap(bin_header.boot2_burner_bin_size);
                boot2_fw_bin_size = Common.Endian_Swap(bin_header.boot2_fw_bin_size);
                burner_bin_size = Common.Endian_Swap(bin_header.burner_bin_size);
                fw_bin_size = Common.Endian_Swap(bin_header.fw_bin_size);
                fw_bin = new byte[fw_bin_size];
                transfer_size = fw_bin_size;

                // Firmware body offset = 512 + boot2 burner + boot2 firmware + burner sizes. For
                // example, 0x1000, 0x2000 and 0x8000 give 512 + 4096 + 8192 + 32768 = 45568, and
                // fw_bin_size bytes are copied from that offset.
                Array.Copy(update_firmware, (boot_offset + boot2_burner_bin_size + boot2_fw_bin_size + burner_bin_size), fw_bin, 0, fw_bin_size);

            }
            else if (controller == 2)
            {
                // Controller 2 sends the embedded resource whole, with its full length as the
                // transfer size.
                fw_bin = Properties.Resources.fw_5008_15nm_nvme;
                transfer_size = (UInt32)fw_bin.Length;
            }
            else
            {
                MessageBox.Show("Unknown Device");
                return;
            }

            // The interface is checked only after the image is prepared, so an unknown interface
            // still builds fw_bin before being rejected.
            if (device_interface == 0)
            {
                //Download
                if (Command.Firmware_Download(device, 0, fw_bin, transfer_size) != 0)
                {
                    form.Update_Info("Firmware_Download Fail");
                    return;
                }
                //Commit
                if (Command.Firmware_Commit(device, 0, 0, 1) != 0)
                {
                    form.Update_Info("Firmware Commit Fail");
                    return;
                }
            }
            else if (device_interface == 3)
            {
                //Download
                if (Command.Scsi_Firmware_Download(device, fw_bin, transfer_size) != 0)
                {
                    form.Update_Info("Firmware_Download Fail");
                    return;
                }
                //Commit
                if (Command.Scsi_Firmware_Commit(device) != 0)
                {
                    form.Update_Info("Firmware Commit Fail");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Unknown Device");
                return;
            }

            MessageBox.Show("Update Firmware Success");
        }

        /// <summary>
        /// Secure erase
        /// </summary>
        public static void Secure_Erase(byte device, int controller, int device_interface, main_form form)
        {
            // Passes device_interface, which is 0 in this branch, to Format_Nvm. Outcomes are
            // reported by message box, whereas Nvme_Secure_Erase and Scsi_Secure_Erase write to
            // the form's info line.
            if (device_interface == 0)
            {
                if (Command.Format_Nvm(device, device_interface, 1) != 0)
                {
                    MessageBox.Show("Secure Erase Fail");
                    return;
                }
            }
            else if (device_interface == 3)
            {
                if (Command.Scsi_Format_Nvm(device) != 0)
                {
                    MessageBox.Show("Secure Erase Fail");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Unknown Device");
                return;
            }
            MessageBox.Show("Secure Erase Success");
        }
    }
}
