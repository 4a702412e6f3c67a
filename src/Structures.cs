/*
 * Packed binary layouts for NVMe identify, health and self-test pages, the 5007 and 5008
 * controllers' system info, vendor SMART and info blocks, firmware image headers and the
 * rd_dump.bin header. Every structure uses Pack = 1, so fields sit back to back with no alignment
 * gaps and each offset is the sum of the sizes before it. Char arrays under CharSet.Ansi marshal
 * one byte per element. Where Size is given, the marshalled length is padded up to it. Inner
 * structures are embedded by value, so growing one shifts every later field of its container.
 */
using System;
using System.Runtime.InteropServices;

namespace fae_tool
{
    //NVMe identify controller, 4096 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4096, CharSet = CharSet.Ansi)]
    struct ADMIN_IDENTIFY_CONTROLLER
    {
        public UInt16 VID;
        public UInt16 SSVID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public char[] SN;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)] public char[] MN;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public char[] FR;
        /// <summary>
        /// Fills bytes 72 to 261 so ELPE lands at offset 262, after SN at 4 to 23, MN at 24 to 63
        /// and FR at 64 to 71.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 262 - 72)] public byte[] rsvd0;
        // ELPE is one byte at 262; read as a UInt32 the three bytes after it are reserved here.
        public UInt32 ELPE;
        /// <summary>
        /// 254 bytes from 266 up to 519, so oncs starts at byte 520; Size supplies the rest up to
        /// 4096.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 520 - 266)] public byte[] rsvd1;
        public ONCS oncs;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ONCS
    {
        /// <summary>
        /// Optional NVM command support bits, kept as the raw 16-bit word.
        /// </summary>
        public UInt16 oncs;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct LBA_FORMAT
    {
        /// <summary>
        /// Metadata bytes per logical block.
        /// </summary>
        public UInt16 MS;
        /// <summary>
        /// Logical block size as a power of two: 9 means 512 bytes, 12 means 4096.
        /// </summary>
        public byte LBADS;
        public byte RP;
    }

    //NVMe identify namespace, 4096 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4096, CharSet = CharSet.Ansi)]
    struct ADMIN_IDENTIFY_NAMESPACE
    {
        public UInt64 NSZE;
        /// <summary>
        /// Bytes 8 to 25, placing FLBAS at offset 26.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)] public byte[] rsvd0;
        /// <summary>
        /// Its low four bits pick the LBAFx entry in use.
        /// </summary>
        public byte FLBAS;
        /// <summary>
        /// Bytes 27 to 127, so LBAFx begins at 128 and its 16 four-byte entries end at 191.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101)] public byte[] rsvd1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public LBA_FORMAT[] LBAFx;
    }

    //NVMe SMART / health log page, 512 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512, CharSet = CharSet.Ansi)]
    struct STANDARD_SMART
    {
        public byte CriticalWarning;
        /// <summary>
        /// Kelvin, as in the NVMe health log: 300 is about 27 degrees Celsius.
        /// </summary>
        public UInt16 CompositeTemperature;
        public byte AvailSpare;
        public byte AvailSpareThreshold;
        public byte PercentageUsed;
        /// <summary>
        /// Bytes 6 to 31, so the first 16-byte counter starts at 32.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)] public byte[] Reserved0;
        /// <summary>
        /// Each counter is a 128-bit little-endian integer held as 16 raw bytes, since no built-in
        /// type is that wide. Data units count thousands of 512-byte blocks, so a value of 1 means
        /// 512000 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] DataUnitRead;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] DataUnitWrite;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] HostRdCmds;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] HostWTCmds;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] CntlrBusyTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] PowerCycle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] PowerOnHours;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] UnsafeShutdowns;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] MediaErr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] NumOfErrInfoLogEntries;
        /// <summary>
        /// Starts at byte 192, after ten 16-byte counters from 32 to 191; the eight sensors fill
        /// 200 to 215 and Size pads the page to 512.
        /// </summary>
        public UInt32 WarningCompositeTemperatureTimeMins;
        public UInt32 CriticalCompositeTemperatureTimeMins;
        public UInt16 TemperatureSensor1;
        public UInt16 TemperatureSensor2;
        public UInt16 TemperatureSensor3;
        public UInt16 TemperatureSensor4;
        public UInt16 TemperatureSensor5;
        public UInt16 TemperatureSensor6;
        public UInt16 TemperatureSensor7;
        public UInt16 TemperatureSensor8;
    }

    /// <summary>
    /// Each result entry is 28 bytes: four single bytes, an 8-byte hour count, a 4-byte namespace,
    /// an 8-byte LBA, two status bytes and two vendor bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct SELF_TEST_RESULT
    {
        public byte status;
        public byte segment_number;
        /// <summary>
        /// Its bits, as in the NVMe self-test log, mark whether nsid, failing_lba and the two
        /// status code fields hold valid data.
        /// </summary>
        public byte valid_info;
        public byte rsvd;
        public UInt64 power_on_hours;
        public UInt32 nsid;
        public UInt64 failing_lba;
        public byte status_code_type;
        public byte status_code;
        public UInt16 vendor_specific;
    }

    //NVMe device self-test log, 564 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct DEVICE_SELF_TEST_LOG
    {
        public byte current_operation;
        public byte current_completion;
        public UInt16 rsvd;
        /// <summary>
        /// 4 + 20 × 28 gives the 564-byte total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public SELF_TEST_RESULT[] result;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct DEV_INFO_5007
    {
        /// <summary>
        /// Eight one-byte characters at offset 0 of the system info.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public char[] ubFwRevisionAll;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_VAR_5007
    {
        /// <summary>
        /// At offset 8 of SYSTEM_INFO_5007; Parse.Dbt_Info_5007 loops over channels by this count,
        /// CEs by ubCEPerChannel and blocks by uwBlocksPerCE.
        /// </summary>
        public byte ubChannelPerDev;
        public byte ubCEPerDev;
        public byte ubCEPerChannel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] ubChannelPerIp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] ubFlashID;
        public UInt32 ulBlockSize;
        /// <summary>
        /// At offset 25; the DBT stride rounds it up to a multiple of 32, so 1001 blocks take 1024
        /// DBT bytes per CE.
        /// </summary>
        public UInt16 uwBlocksPerCE;
        public UInt16 uwBlocksPerUnit;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_SUPPORT_5007
    {
        public UInt64 flh_fun_support;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_SUP_5007
    {
        public FLASH_SUPPORT_5007 sSupport;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_INFO_5007
    {
        public FLASH_VAR_5007 sFlashVar;
        public FLASH_SUP_5007 sFlashSup;
    }

    /// <summary>
    /// Each CE entry is 11 bytes, so one FLASH_ERROR_INFO_5007 holds 4 × 8 × 11 = 352 bytes and the
    /// two inside FLASH_ERR_INFO_5007 hold 704.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_CE_ERROR_INFO_5007
    {
        public byte ubPhyCH;
        public byte ubPhyCE;
        public UInt32 ulTimeoutCount;
        public UInt32 ulReadRetryCount;
        public byte ubEarsWriteReadFlashHang;
    }

    //Per-CE error counters of one IP, channels 0 to 3, 8 CEs each
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_ERROR_INFO_5007
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public FLASH_CE_ERROR_INFO_5007[] sFlhCEErrInfo0;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public FLASH_CE_ERROR_INFO_5007[] sFlhCEErrInfo1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public FLASH_CE_ERROR_INFO_5007[] sFlhCEErrInfo2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public FLASH_CE_ERROR_INFO_5007[] sFlhCEErrInfo3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_ERR_INFO_5007
    {
        public FLASH_ERROR_INFO_5007 psC6FlhErrorInfo;
        public FLASH_ERROR_INFO_5007 psC7FlhErrorInfo;
    }

    //5007 system info, read from an 8192-byte dump
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct SYSTEM_INFO_5007
    {
        /// <summary>
        /// sDevInfo takes bytes 0 to 7, sFlhInfo 8 to 36 (21 bytes of sFlashVar, 8 of sFlhSup) and
        /// sFlhErrInfo 37 to 740; these 741 bytes are read from the front of the larger dump.
        /// </summary>
        public DEV_INFO_5007 sDevInfo;
        public FLASH_INFO_5007 sFlhInfo;
        public FLASH_ERR_INFO_5007 sFlhErrInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct OUT_SIZE_5008
    {
        /// <summary>
        /// Four 32-bit sizes, 16 bytes at the start of the 5008 system info.
        /// </summary>
        public UInt32 dump_system_table_info_block;
        public UInt32 dump_system_table_drive_log;
        public UInt32 dump_system_table_erase_count_table;
        public UInt32 list_erase_count;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct SYSTEM_STA_LOG_5008
    {
        /// <summary>
        /// Six bytes at offset 16, so flash_conf starts at 22.
        /// </summary>
        public UInt16 total_early_bad_block_count;
        public UInt16 total_later_bad_block_count;
        public byte write_protect;
        public byte sorting_status;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_CONF_5008
    {
        /// <summary>
        /// 36 bytes from offset 22: a 64-bit map, five 32-bit counts, three single bytes, a 32-bit
        /// page size and one more byte, with no padding before page_size.
        /// </summary>
        public UInt64 ce_bit_map;
        public UInt32 channel_number;
        public UInt32 bank_number;
        public UInt32 ce_number;
        public UInt32 block_per_ce;
        public UInt32 block_size;
        public byte bit_per_die;
        public byte die_number_per_ce;
        public byte flash_maker;
        public UInt32 page_size;
        public byte plane_number;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FLASH_SET_5008
    {
        public UInt32 total_vb;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct SYSTEM_SET_5008
    {
        public UInt32 ddr_total_size;
    }

    //5008 system info, read from a 4096-byte dump; the firmware revision sits at byte 410
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4096, CharSet = CharSet.Ansi)]
    struct SYSTEM_INFO_5008
    {
        public OUT_SIZE_5008 out_size;
        public SYSTEM_STA_LOG_5008 system_sta_log;
        public FLASH_CONF_5008 flash_conf;
        public FLASH_SET_5008 flash_set;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public char[] controller_ic_version;
        public SYSTEM_SET_5008 system_set;
        /// <summary>
        /// flash_set at 58, controller_ic_version at 62 to 69 and system_set at 70 to 73 bring the
        /// offset to 74, so these 410 − 74 = 336 bytes put fw_version at 410 to 425.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 410 - 74)] public byte[] rsvd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] fw_version;
    }

    //5007 vendor SMART
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct VENDOR_SMART_5007
    {
        public UInt64 FlashWriteSector;
        public UInt32 UNCError;
        public UInt32 PhyError;
        public UInt32 EarlyBadBlockCnt;
        public UInt32 LaterBadBlockCnt;
        public UInt32 ProgLaterBBCnt;
        public UInt32 EraseLaterBBCnt;
        public UInt32 TotDevEraseCnt;
        public UInt32 TotUserEraseCnt;
        public UInt32 TotTableEraseCnt;
        public UInt32 UserMaxEraseCnt;
        public UInt32 TableMaxEraseCnt;
        public UInt32 UserAvgEraseCnt;
        public UInt32 TableAvgEraseCnt;
        public UInt64 FlashTrimSector;
        public UInt64 AllocatedLBA;
        public UInt32 FgReadRetryCnt;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512, CharSet = CharSet.Ansi)]
    struct VENDOR_SMART_C0_5008
    {
        public UInt32 e2e_err_cnt;
        public UInt32 host_apu_reset_cnt;
        public UInt32 host_link_down_cnt;
        public UInt32 host_high_priority_cnt;
        public UInt32 host_low_priority_cnt;
        public UInt32 host_tot_uncor_err_cnt;
        public UInt32 host_tot_read_crc_err_cnt;
        public UInt32 host_tot_write_crc_err_cnt;
        public UInt32 host_write_uncor_sector_cnt;
        public UInt32 host_err_invalid_dbl_write;
        public UInt32 host_err_wrt_invalid_dbl;
        public UInt32 host_err_persistent_internal;
        /// <summary>
        /// Three one-byte temperatures at 48 to 50 leave host_lrw_crc_cnt unaligned at 51, where
        /// Pack = 1 keeps it.
        /// </summary>
        public byte current_temperature;
        public byte min_temperature;
        public byte max_temperature;
        public UInt32 host_lrw_crc_cnt;
        public UInt32 host_pcie_axi_err_cnt;
        public byte sec_mode;
        public UInt32 host_list_entry_ofst_inv_cnt;
        public UInt32 master_id;
        /// <summary>
        /// Two 32-byte fields at 68 to 99 and 100 to 131, kept as raw bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] master_pw;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] user_pw;
        /// <summary>
        /// Bytes 132 to 139, the last mapped field; Size pads the page to 512.
        /// </summary>
        public UInt64 nand_read_in_sectors;
    }

    /// <summary>
    /// The mapped fields end at byte 332, and Size pads the rest to 512, so c1_ext starts at 1024
    /// in VENDOR_SMART_5008.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512, CharSet = CharSet.Ansi)]
    struct VENDOR_SMART_C1_5008
    {
        public UInt32 copy_ecc_err_cnt;
        public UInt32 reallocate_err_cnt;
        public UInt32 cop1_workaround_cnt;
        public UInt32 tot_u_ecc_cnt;
        public UInt32 d1_max_erase_cnt;
        public UInt32 d1_min_erase_cnt;
        public UInt32 d1_avg_erase_cnt;
        public UInt32 d2_d3_max_erase_cnt;
        public UInt32 d2_d3_min_erase_cnt;
        public UInt32 d2_d3_avg_erase_cnt;
        public UInt64 tot_dev_erase_cnt;
        public UInt64 tot_d1_erase_cnt;
        public UInt64 tot_d2_d3_erase_cnt;
        public UInt32 avg_erase_cnt;
        public UInt32 d1_read_later_bb_cnt;
        public UInt32 d2_d3_read_later_bb_cnt;
        public UInt32 d1_prog_later_bb_cnt;
        public UInt32 d2_d3_prog_later_bb_cnt;
        public UInt32 d1_erase_later_bb_cnt;
        public UInt32 d2_d3_erase_later_bb_cnt;
        public UInt32 tot_prog_vb_list_count;
        public UInt32 tot_eraly_bb_cnt;
        public UInt32 tot_later_bb_cnt;
        public UInt64 nand_write_in_sectors;
        public UInt64 nand_read_in_sectors;
        public UInt32 erase_fail_cnt;
        public UInt32 prog_fail_cnt;
        public UInt32 data_raid_ecc_dec_pass_cnt;
        public UInt32 data_raid_ecc_dec_fail_cnt;
        public UInt32 tbl_raid_ecc_dec_pass_cnt;
        public UInt32 tbl_raid_ecc_dec_fail_cnt;
        public UInt32 read_fail_cnt;
        public UInt32 tot_allowed_fail_cnt;
        public UInt32 state_mark;
        public UInt32 index1_load_fail_cnt;
        public UInt32 index0_load_fail_cnt;
        public UInt32 vb_list_load_fail_cnt;
        public UInt32 smart_load_fail_cnt;
        public UInt32 power_on_off_count_0;
        public UInt32 power_on_off_count_1;
        public UInt32 bad_mark_count_0;
        public UInt32 bad_mark_count_1;
        public UInt32 wp_water_mark;
        public UInt32 slc_buf_utilization;
        public UInt32 protect_mode;
        public UInt32 controller_model;
        public UInt32 smart_version;
        public UInt32 flash_type;
        public UInt32 version;
        public UInt32 read_retry_cnt;
        public UInt32 wear_leveling_cnt;
        public UInt64 allocated_lba;
        public UInt32 pe_cycle;
        public UInt64 dev_capacity;
        public UInt64 user_capacity;
        public UInt32 fw_code_copy_cnt;
        public UInt32 cmd_timeout_cnt;
        public UInt32 fip_timeout_cnt;
        public UInt32 init_spare_unit;
        public UInt32 remain_spare_unit;
        public UInt32 remain_spare_block;
        public UInt32 tot_valid_cnt;
        public UInt32 tot_valid_lca_cnt;
        public UInt32 hb_retry_cnt;
        public UInt32 sb_retry_cnt;
        public UInt32 raid_ecc_retry_cnt;
        public UInt32 page_per_block;
        public UInt32 lpm3_enter;
        public UInt32 lpm3_enter_fail;
        public UInt32 lpm52_enter;
        public UInt32 lpm52_enter_fail;
        public UInt32 d2_user_nodes_per_vb;
        public UInt32 tot_z1_ecc_cnt;
        public UInt32 tot_z2_ecc_cnt;
        public UInt32 tot_z3_ecc_cnt;
    }

    /// <summary>
    /// Without a Size attribute its marshalled length is exactly 196 bytes: 24 + 24 + 128 + 12 + 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct VENDOR_SMART_C1_EXT_5008
    {
        public UInt64 previous_tot_dev_erase_cnt;
        public UInt64 previous_tot_d1_erase_cnt;
        public UInt64 previous_tot_d2_d3_erase_cnt;
        public UInt32 shutdown_issued;
        public UInt32 z1_unecc_cnt;
        public UInt32 z2_unecc_cnt;
        public UInt32 z2_crc_cnt;
        public UInt32 z3_unecc_cnt;
        public UInt32 z3_crc_cnt;
        /// <summary>
        /// 32 counters of 4 bytes, bytes 48 to 175 of this part.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public UInt32[] ce_read_err;
        public UInt32 bch_cor_suc_cnt;
        public UInt32 dst_short_cmd_cnt;
        public UInt32 dst_extended_cmd_cnt;
        public UInt64 d1_nand_write_in_sectors;
    }

    //5008 vendor SMART: the C0, C1 and C1 extension pages, 512 bytes apart
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct VENDOR_SMART_5008
    {
        /// <summary>
        /// Byte_To_Struct needs a buffer of at least 512 + 512 + 196 = 1220 bytes for this layout.
        /// </summary>
        public VENDOR_SMART_C0_5008 c0;
        public VENDOR_SMART_C1_5008 c1;
        public VENDOR_SMART_C1_EXT_5008 c1_ext;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct SMART_INFO_5007
    {
        /// <summary>
        /// 16 bytes; VARIABLE_TABLE wraps only this structure, so it has the same 16-byte layout.
        /// </summary>
        public UInt64 ullAccDevTotEraseCnt;
        public UInt32 ulAccUsrAvgEraseCnt;
        public UInt32 ulAccTblAvgEraseCnt;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct VARIABLE_TABLE
    {
        public SMART_INFO_5007 sSmartInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct CHG_SET_5007
    {
        public byte chg_set;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct HW_SETTING_5007
    {
        public CHG_SET_5007 sChgSet;
        /// <summary>
        /// Follows the one-byte sChgSet at offset 1; INFOBLOCK_5007's Size pads these 2 mapped
        /// bytes to 1024.
        /// </summary>
        public byte ubSet_Clk_FlashCore;
    }

    //5007 info block, 1024 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1024, CharSet = CharSet.Ansi)]
    struct INFOBLOCK_5007
    {
        public HW_SETTING_5007 sHwSetting;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct ENABLE_INFO_5008
    {
        public byte config;
        /// <summary>
        /// Pads config out to 16 bytes so host_info begins at 16.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)] public byte[] rsvd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct HOST_INFO_5008
    {
        /// <summary>
        /// Bytes 16 to 55 of the info block.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)] public byte[] model_num;
    }

    //5008 info block, 4096 bytes, every byte mapped so that it is written back as it was read
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct INFOBLOCK_5008
    {
        public ENABLE_INFO_5008 enable1_info;
        public HOST_INFO_5008 host_info;
        /// <summary>
        /// Fills 56 up to 0xFD7 so good_card_mark sits at 0xFD8. With no Size attribute, these
        /// counts alone set the 4096-byte length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0xFD8 - 56)] public byte[] rsvd0;
        public byte good_card_mark;
        /// <summary>
        /// 35 bytes from 0xFD9 to 0xFFB, leaving 0xFFC to 0xFFF for rsvd_crc; changing any count
        /// here moves it and breaks the 4096 total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0xFFC - 0xFD9)] public byte[] rsvd1;
        public UInt32 rsvd_crc;
    }

    /// <summary>
    /// Eight bytes: four single status bytes, then a 32-bit error code at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct DEVICE_STATUS_5007
    {
        public byte status;
        public byte identify;
        public byte progress;
        public byte rsvd;
        public UInt32 error_code;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct FORCE_BAD_BLOCK_IIFO
    {
        /// <summary>
        /// A single 32-bit value, 4 bytes when marshalled.
        /// </summary>
        public UInt32 pca;
    }

    //Firmware image header, sizes big-endian
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct BIN_HEADER_5007
    {
        /// <summary>
        /// Marshalling reads native order, which on a little-endian host reverses these fields, and
        /// Common.Endian_Swap turns each back. For example, bytes 00 01 00 00 read as 0x00000100
        /// (256) and swap to 0x00010000 (65536).
        /// </summary>
        public UInt32 boot2_burner_bin_size;
        public UInt32 boot2_fw_bin_size;
        public UInt32 burner_bin_size;
        public UInt32 fw_bin_size;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct BIN_HEADER_5008
    {
        /// <summary>
        /// Four bytes, holding a single size where the 5007 header holds four.
        /// </summary>
        public UInt32 burner_bin_size;
    }

    //Header of rd_dump.bin, 512 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512, CharSet = CharSet.Ansi)]
    struct DUMP_HEADER
    {
        /// <summary>
        /// Twenty-three 32-bit fields fill 92 bytes: a size and offset pair for each of eleven
        /// sections plus controller_id. Size pads the header to 512.
        /// </summary>
        public UInt32 infoblock_size;
        public UInt32 infoblock_offset;
        public UInt32 standard_smart_size;
        public UInt32 standard_smart_offset;
        public UInt32 vendor_smart_size;
        public UInt32 vendor_smart_offset;
        public UInt32 system_info_size;
        public UInt32 system_info_offset;
        public UInt32 identify_controller_size;
        public UInt32 identify_controller_offset;
        public UInt32 identify_namespace_size;
        public UInt32 identify_namespace_offset;
        public UInt32 dbt_size;
        public UInt32 dbt_offset;
        public UInt32 error_information_size;
        public UInt32 error_information_offset;
        public UInt32 variable_table_size;
        public UInt32 variable_table_offset;
        public UInt32 drive_size;
        public UInt32 drive_offset;
        public UInt32 uart_log_size;
        public UInt32 uart_log_offset;
        /// <summary>
        /// At byte 88, the last mapped field.
        /// </summary>
        public UInt32 controller_id;
    }
}
