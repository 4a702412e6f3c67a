/*
 * Declares static P/Invoke entry points into pcie_dll.dll, grouped under its own headings into
 * common, NVMe, AHCI, SCSI, security and other calls. It has no managed logic beyond unpacking the
 * DLLs. The static constructor writes pcie_dll.dll, msvcp100.dll and msvcr100.dll from embedded
 * resources into the current working directory. They have to be in place before any extern here is
 * first called, because each extern binds to pcie_dll.dll by name at that call. Common and SCSI
 * calls return int codes, while the calls under the NVMe and AHCI headings return bool.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace fae_tool
{
    class Command
    {
        /// <summary>
        /// Runs once per process, before the first instance is constructed. If any write throws,
        /// the type initializer fails and Command stays unusable for the rest of the process.
        /// </summary>
        static Command()
        {
            // A relative path resolves against the current working directory, not the executable's
            // folder, so changing the working directory beforehand changes where the DLL lands.
            // File.WriteAllBytes replaces any existing copy.
            File.WriteAllBytes("pcie_dll.dll", Properties.Resources.pcie_dll);
            // The two runtime DLLs go into the same directory as pcie_dll.dll. Their order
            // relative to it does not matter, as no extern is called while these writes run.
            File.WriteAllBytes("msvcp100.dll", Properties.Resources.msvcp100);
            File.WriteAllBytes("msvcr100.dll", Properties.Resources.msvcr100);
        }

        /// <summary>
        /// All members are static, so an instance holds no state. Constructing one still forces the
        /// static constructor to run first, which writes the DLLs.
        /// </summary>
        public Command()
        {
        }


        //Common
        [DllImport("pcie_dll.dll", EntryPoint = "Get_Standard_Smart")]
        public static extern int Get_Standard_Smart(byte drive, int set_interface, byte[] data);

        /// <summary>
        /// byte[] is blittable, so the array is pinned and the native side writes straight into it.
        /// Get_Error_Information passes an explicit length, but calls without one, such as
        /// Get_Standard_Smart and Get_Dst, depend on the caller having sized the array.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Get_Error_Information")]
        public static extern int Get_Error_Information(byte drive, int set_interface, byte[] buffer, uint length);

        [DllImport("pcie_dll.dll", EntryPoint = "Get_Dst")]
        public static extern int Get_Dst(byte drive, int set_interface, byte[] buffer);

        /// <summary>
        /// Returns 0 on success. List_Device probes drive indices 0 to 23 with set_interface 0 and
        /// a 4096-byte buffer, then maps the buffer onto ADMIN_IDENTIFY_CONTROLLER.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Identify_Controller")]
        public static extern int Identify_Controller(byte drive, int set_interface, byte[] buffer);

        /// <summary>
        /// Same shape as Identify_Controller: drive, interface selector and an output buffer with
        /// no length.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Identify_Namespace")]
        public static extern int Identify_Namespace(byte drive, int set_interface, byte[] buffer);



        /// <summary>
        /// In NVMe, an image is first transferred with Firmware_Download and then activated with
        /// Firmware_Commit. Here slot and action are each passed through as a single byte.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Firmware_Commit")]
        public static extern int Firmware_Commit(byte drive, int set_interface, byte slot, byte action);

        /// <summary>
        /// The marshaler does not compare length with buffer.Length, so keeping it within the array
        /// is up to the caller.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Firmware_Download")]
        public static extern int Firmware_Download(byte drive, int set_interface, byte[] buffer, uint length);

        /// <summary>
        /// self_test_code is passed through unchanged, and the call returns only the int status.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Device_Self_Test")]
        public static extern int Device_Self_Test(byte drive, int set_interface, byte self_test_code);



        /// <summary>
        /// Unlike Scsi_Format_Nvm, this variant takes a namespace id and an interface selector.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Format_Nvm")]
        public static extern int Format_Nvm(byte drive, int set_interface, uint nsid);

        /// <summary>
        /// The security protocol specific value is split into two bytes, spsp0 and spsp1, whereas
        /// the SCSI security calls take it as one ushort.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Security_Send")]
        public static extern int Security_Send(byte drive, int set_interface, byte nssf, byte spsp0, byte spsp1, byte secp, byte[] buffer, uint length);

        /// <summary>
        /// Same argument list as Security_Send, but here the buffer receives data instead of
        /// supplying it.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Security_Receive")]
        public static extern int Security_Receive(byte drive, int set_interface, byte nssf, byte spsp0, byte spsp1, byte secp, byte[] buffer, uint length);

        /// <summary>
        /// lba is a 64-bit ulong and nsid a uint. length is passed apart from the buffer, so
        /// nothing ties it to the array size.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Write")]
        public static extern int Write(byte drive, int set_interface, uint nsid, ulong lba, byte[] buffer, uint length);

        [DllImport("pcie_dll.dll", EntryPoint = "Read")]
        public static extern int Read(byte drive, int set_interface, uint nsid, ulong lba, byte[] buffer, uint length);

        /// <summary>
        /// range_count is a byte, so one call can describe at most 255 ranges.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Dataset")]
        public static extern int Dataset(byte drive, int set_interface, uint nsid, byte range_count, byte[] buffer, uint length);




        //NVMe
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Clear_Smart_5007")]
        public static extern bool Nvme_Clear_Smart_5007(byte drive);

        /// <summary>
        /// bool returns use default Win32 BOOL marshaling: the native side returns a 4-byte value,
        /// and any nonzero result becomes true.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Format_Nvm_5007")]
        public static extern bool Nvme_Format_Nvm_5007(byte drive);



        /// <summary>
        /// Buffer-only calls like this pass no length, so the caller's array must cover whatever
        /// the native side writes.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Get_Status_5007")]
        public static extern bool Nvme_Get_Status_5007(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Infoblock_5007")]
        public static extern bool Nvme_Dump_Infoblock_5007(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Vendor_Smart_5007")]
        public static extern bool Nvme_Dump_Vendor_Smart_5007(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_System_Info_5007")]
        public static extern bool Nvme_Dump_System_Info_5007(byte drive, byte[] buffer);

        /// <summary>
        /// channel, ce and block are uint here, while the 5007 bad-block scan below takes channel
        /// and ce as bytes.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Dbt_5007")]
        public static extern bool Nvme_Dump_Dbt_5007(byte drive, byte[] buffer, uint length, uint channel, uint ce, uint block);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Variable_Table_5007")]
        public static extern bool Nvme_Dump_Variable_Table_5007(byte drive, byte[] buffer);



        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Isp_Jump_Boot_5007")]
        public static extern bool Nvme_Isp_Jump_Boot_5007(byte drive);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Isp_Jump_Fw_5007")]
        public static extern bool Nvme_Isp_Jump_Fw_5007(byte drive);

        /// <summary>
        /// length comes before buffer here, the reverse of the common group. sramble is a byte
        /// passed as is.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Isp_Program_Burner_5007")]
        public static extern bool Nvme_Isp_Program_Burner_5007(byte drive, byte sramble, uint length, byte[] buffer);



        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Scan_All_Flash_Id_5007")]
        public static extern bool Nvme_Scan_All_Flash_Id_5007(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Scan_Bad_Block_5007")]
        public static extern bool Nvme_Scan_Bad_Block_5007(byte drive, byte channel, byte ce);

        /// <summary>
        /// type, channel and ce are all bytes, so each is limited to 0–255.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Get_Scan_Bad_Count_5007")]
        public static extern bool Nvme_Get_Scan_Bad_Count_5007(byte drive, byte type, byte channel, byte ce, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Erase_All_Block_5007")]
        public static extern bool Nvme_Erase_All_Block_5007(byte drive);

        /// <summary>
        /// lba is a 32-bit uint here, narrower than the ulong used by Read and Write.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Get_Force_Bad_Block_Info_5007")]
        public static extern bool Nvme_Get_Force_Bad_Block_Info_5007(byte drive, uint lba, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Get_Drive_Log_5007")]
        public static extern bool Nvme_Get_Drive_Log_5007(byte drive, byte[] buffer);

        /// <summary>
        /// start_block and end_block are ushorts, so the range they give lies within 0–65535.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Flash_Self_Test_5007")]
        public static extern bool Nvme_Flash_Self_Test_5007(byte drive, ushort start_block, ushort end_block);



        /// <summary>
        /// No length is passed with data, so how much of the array is read is decided on the native
        /// side.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Write_Info_Block_5007")]
        public static extern bool Nvme_Write_Info_Block_5007(byte drive, byte[] data);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Preformat_5007")]
        public static extern bool Nvme_Preformat_5007(byte drive);



        //AHCI
        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Identify_5008")]
        public static extern bool Ahci_Identify_5008(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Dump_System_Info_5008")]
        public static extern bool Ahci_Dump_System_Info_5008(byte drive, byte[] buffer);



        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Erase_All_Block_5008")]
        public static extern bool Ahci_Erase_All_Block_5008(byte drive, byte mode);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Isp_Jump_Boot_5008")]
        public static extern bool Ahci_Isp_Jump_Boot_5008(byte drive);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Isp_Jump_Fw_5008")]
        public static extern bool Ahci_Isp_Jump_Fw_5008(byte drive);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Isp_Jump_A_Pram_5008")]
        public static extern bool Ahci_Isp_Jump_A_Pram_5008(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Get_Status_5008")]
        public static extern bool Ahci_Get_Status_5008(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Isp_Program_Burner_5008")]
        public static extern bool Ahci_Isp_Program_Burner_5008(byte drive, byte sramble, uint length, byte[] buffer);



        /// <summary>
        /// Like the burner calls, most 5008 dumps put length before the buffer.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_List_Bad_Block_5008")]
        public static extern bool Ahci_List_Bad_Block_5008(byte drive, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Dump_Drive_Log_5008")]
        public static extern bool Ahci_Dump_Drive_Log_5008(byte drive, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Dump_Infoblock_5008")]
        public static extern bool Ahci_Dump_Infoblock_5008(byte drive, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Ahci_Dump_Vendor_Smart_5008")]
        public static extern bool Ahci_Dump_Vendor_Smart_5008(byte drive, byte[] buffer);



        /// <summary>
        /// These Nvme_*_5008 calls sit under the AHCI heading but share its bool return, and most
        /// share its length-before-buffer order.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_System_Info_5008")]
        public static extern bool Nvme_Dump_System_Info_5008(byte drive, byte[] buffer);

        /// <summary>
        /// address is a 64-bit ulong. The write variants read from the buffer and the read variants
        /// fill it.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Direct_Write_Sram_5008")]
        public static extern bool Nvme_Direct_Write_Sram_5008(byte drive, ulong address, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Direct_Read_Sram_5008")]
        public static extern bool Nvme_Direct_Read_Sram_5008(byte drive, ulong address, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Direct_Write_Register_5008")]
        public static extern bool Nvme_Direct_Write_Register_5008(byte drive, ulong address, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Direct_Read_Register_5008")]
        public static extern bool Nvme_Direct_Read_Register_5008(byte drive, ulong address, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Isp_Jump_Boot_5008")]
        public static extern bool Nvme_Isp_Jump_Boot_5008(byte drive);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Vendor_Smart_5008")]
        public static extern bool Nvme_Dump_Vendor_Smart_5008(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_List_Erase_Count_5008")]
        public static extern bool Nvme_List_Erase_Count_5008(byte drive, byte channel, byte ce, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Infoblock_5008")]
        public static extern bool Nvme_Dump_Infoblock_5008(byte drive, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Drive_Log_5008")]
        public static extern bool Nvme_Dump_Drive_Log_5008(byte drive, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Uart_Log_5008")]
        public static extern bool Nvme_Dump_Uart_Log_5008(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Get_All_Flash_Id_5008")]
        public static extern bool Nvme_Get_All_Flash_Id_5008(byte drive, byte[] data);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Clear_Smart_5008")]
        public static extern bool Nvme_Clear_Smart_5008(byte drive);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_List_Bad_Block_5008")]
        public static extern bool Nvme_List_Bad_Block_5008(byte drive, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_System_Table_Old_5008")]
        public static extern bool Nvme_Dump_System_Table_Old_5008(byte drive, byte table_type, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Dump_Erase_Count_5008")]
        public static extern bool Nvme_Dump_Erase_Count_5008(byte drive, uint length, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Nvme_Write_Info_Block_5008")]
        public static extern bool Nvme_Write_Info_Block_5008(byte drive, byte[] data);



        //SCSI
        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Get_Standard_Smart")]
        public static extern int Scsi_Get_Standard_Smart(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Get_Vendor_Smart")]
        public static extern int Scsi_Get_Vendor_Smart(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Identify_Controller")]
        public static extern int Scsi_Identify_Controller(byte drive, byte[] buffer);



        /// <summary>
        /// Unlike Firmware_Commit, no slot, action or interface selector is passed.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Firmware_Commit")]
        public static extern int Scsi_Firmware_Commit(byte drive);

        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Firmware_Download")]
        public static extern int Scsi_Firmware_Download(byte drive, byte[] buffer, uint length);



        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Format_Nvm")]
        public static extern int Scsi_Format_Nvm(byte drive);

        /// <summary>
        /// security_protocol_speciric is a single 16-bit value here, and inc_512 is a byte passed
        /// through.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Security_Protocol_In")]
        public static extern int Scsi_Security_Protocol_In(byte drive, byte security_protocol, ushort security_protocol_speciric, byte inc_512, byte[] buffer, uint length);

        [DllImport("pcie_dll.dll", EntryPoint = "Scsi_Security_Protocol_Out")]
        public static extern int Scsi_Security_Protocol_Out(byte drive, byte security_protocol, ushort security_protocol_speciric, byte inc_512, byte[] buffer, uint length);



        [DllImport("pcie_dll.dll", EntryPoint = "SCSI_OnePortTester_Power_On_Off")]
        public static extern int SCSI_OnePortTester_Power_On_Off(byte drive, byte mode);

        [DllImport("pcie_dll.dll", EntryPoint = "SCSI_INQUIRY")]
        public static extern int SCSI_INQUIRY(byte drive, byte[] buffer);

        [DllImport("pcie_dll.dll", EntryPoint = "SCSI_READ_CAPACITY")]
        public static extern int SCSI_READ_CAPACITY(byte drive, byte[] buffer);



        /// <summary>
        /// Listed under SCSI, but takes set_interface like the common calls.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Get_Status_5012")]
        public static extern int Get_Status_5012(byte drive, int set_interface, byte[] data);


        //Security
        [DllImport("pcie_dll.dll", EntryPoint = "Encrypt_Data")]
        public static extern bool Encrypt_Data(byte[] src, byte[] des, uint length);

        /// <summary>
        /// src and des share the single length argument.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Decrypt_Data")]
        public static extern bool Decrypt_Data(byte[] src, byte[] des, uint length);


        //Other
        [DllImport("pcie_dll.dll", EntryPoint = "Calculate_Crc")]
        public static extern uint Calculate_Crc(uint[] DataBuffer, uint DataSizeLong, uint CRCInitialSeed);


        /// <summary>
        /// gb_size is a byte, so values above 255 cannot be expressed in one call.
        /// </summary>
        [DllImport("pcie_dll.dll", EntryPoint = "Dynamic_Op")]
        public static extern int Dynamic_Op(byte drive, byte gb_size);
    }
}
