/*
 * Builds a snapshot of attached drives at construction by probing drive indices 0 to 23 over NVMe,
 * then AHCI, and over SCSI only if neither found anything. For each hit it appends firmware, model
 * name, serial number, interface code, drive index and controller value to parallel lists. One
 * index therefore addresses the same drive in every list. The getters only read those lists and
 * never rescan.
 */
using System.Collections.Generic;

namespace fae_tool
{
    class List_Device
    {
        int count;

        List<byte> physical_address;

        List<string> fw;
        List<string> mn;
        List<string> sn;

        /// <summary>
        /// Interface codes stored here are 0 for NVMe, 2 for AHCI and 3 for SCSI.
        /// </summary>
        List<int> connect_interface;

        List<int> controller;

        public List_Device()
        {
            string s;

            count = 0;

            fw = new List<string>();
            mn = new List<string>();
            sn = new List<string>();

            physical_address = new List<byte>();
            connect_interface = new List<int>();
            controller = new List<int>();

            int ret;

            ADMIN_IDENTIFY_CONTROLLER info_controller = new ADMIN_IDENTIFY_CONTROLLER();
            // One 4096-byte buffer is reused for every probe and never cleared, so each successful
            // call has to overwrite the fields read from it.
            byte[] buffer = new byte[4096];

            //NVMe
            for(byte i=0; i<24; i++)
            {
                if(Command.Identify_Controller(i, 0, buffer)==0)
                {
                    info_controller = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(buffer);

                    // new string copies the whole fixed-size char array, so any padding in the
                    // field stays in the result.
                    s = new string(info_controller.FR);
                    fw.Add(s);

                    s = new string(info_controller.MN);
                    mn.Add(s);

                    s = new string(info_controller.SN);
                    sn.Add(s);

                    connect_interface.Add(0);

                    physical_address.Add(i);

                    // NVMe drives are kept whatever this returns, whereas AHCI and SCSI drives are
                    // dropped when their controller lookup returns 0.
                    controller.Add(Function_Common.Nvme_Get_Running_Controller(i));

                    count++;
                }
            }

            //AHCI
            for(byte i=0; i<24; i++)
            {
                if(Command.Ahci_Identify_5008(i, buffer)==true)
                {
                    ret = Function_Common.Ahci_Get_Running_Controller(i);

                    if (ret != 0)
                    {
                        // The offset and length pairs match the ATA IDENTIFY DEVICE layout: serial
                        // number at bytes 20–39, firmware revision at 46–53 and model number at
                        // 54–93.
                        s = Common.Ata_String(buffer, 46, 8);
                        fw.Add(s);

                        s = Common.Ata_String(buffer, 54, 40);
                        mn.Add(s);

                        s = Common.Ata_String(buffer, 20, 20);
                        sn.Add(s);

                        connect_interface.Add(2);

                        physical_address.Add(i);

                        controller.Add(ret);

                        count++;
                    }
                }
            }

            // SCSI probing is skipped whenever an NVMe or AHCI drive was found. For example, two
            // NVMe drives give count 2 and the constructor returns here.
            if (count != 0)
            {
                return;
            }

            //SCSI
            for (byte i = 0; i < 24; i++)
            {
                if (Command.Scsi_Identify_Controller(i, buffer) == 0)
                {
                    ret = Function_Common.Scsi_Get_Running_Controller(i);

                    if (ret != 0)
                    {
                        // SCSI identify data is read with the same ADMIN_IDENTIFY_CONTROLLER
                        // layout as the NVMe probe.
                        info_controller = Common.Byte_To_Struct<ADMIN_IDENTIFY_CONTROLLER>(buffer);

                        s = new string(info_controller.FR);
                        fw.Add(s);

                        s = new string(info_controller.MN);
                        mn.Add(s);

                        s = new string(info_controller.SN);
                        sn.Add(s);

                        connect_interface.Add(3);

                        physical_address.Add(i);

                        controller.Add(ret);

                        count++;
                    }
                }
            }
        }

        ~List_Device()
        {
        }

        public int Get_Count()
        {
            return count;
        }

        /// <summary>
        /// Every getter indexes the parallel lists directly, so an index outside 0 to Get_Count()-1
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public byte Get_Address(int index)
        {
            return physical_address[index];
        }

        public string Get_Firmware(int index)
        {
            return fw[index];
        }

        public string Get_Model_Name(int index)
        {
            return mn[index];
        }

        public int Get_Interface(int index)
        {
            return connect_interface[index];
        }

        public string Get_Serial_Number(int index)
        {
            return sn[index];
        }

        public int Get_Controller(int index)
        {
            return controller[index];
        }
    }
}
