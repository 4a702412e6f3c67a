using System;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace fae_tool
{
    /// <summary>
    /// Writes decoded dump sections to the active sheet of the Excel application.
    /// </summary>
    class Parse
    {
        /// <summary>
        /// Lists, for every channel and CE of the system info, the blocks whose DBT byte is the
        /// given kind of bad block: 128 early, 160 later RDT, 192 later preformat, 224 later
        /// runtime; kind 0 lists every bad block. The DBT holds one byte per block, CE after CE,
        /// with blocks per CE rounded up to a multiple of 32.
        /// </summary>
        public static void Dbt_Info_5007(Excel.Application app, byte[] dbt, byte[] system_info, int kind)
        {
            Excel._Worksheet sheet = (Excel._Worksheet)app.ActiveSheet;
            SYSTEM_INFO_5007 sSystemInfo = Common.Byte_To_Struct<SYSTEM_INFO_5007>(system_info);
            uint ce_num = sSystemInfo.sFlhInfo.sFlashVar.ubCEPerChannel;
            uint block_num = sSystemInfo.sFlhInfo.sFlashVar.uwBlocksPerCE;
            uint stride = (block_num + 31) / 32 * 32;
            int row = 1;

            sheet.Cells[row, 1] = "Channel";
            sheet.Cells[row, 2] = "CE";
            sheet.Cells[row, 3] = "Block";
            sheet.Cells[row, 4] = "Mark";
            for (uint ch = 0; ch < sSystemInfo.sFlhInfo.sFlashVar.ubChannelPerDev; ch++)
            {
                for (uint ce = 0; ce < ce_num; ce++)
                {
                    for (uint block = 0; block < block_num; block++)
                    {
                        byte mark = dbt[(ch * ce_num + ce) * stride + block];
                        if ((kind == 0 && mark != 0) || (kind != 0 && mark == kind))
                        {
                            row++;
                            sheet.Cells[row, 1] = ch;
                            sheet.Cells[row, 2] = ce;
                            sheet.Cells[row, 3] = "0x" + block.ToString("X4");
                            sheet.Cells[row, 4] = "0x" + mark.ToString("X2");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Standard SMART as name/value rows in columns 1 and 2.
        /// </summary>
        public static void Standard_Smart(Excel.Application app, byte[] data)
        {
            DataGridView grid = Smart_Grid();
            Function_Common.Display_Standard_Smart(Common.Byte_To_Struct<STANDARD_SMART>(data), grid);
            Grid_To_Sheet(app, grid, 1);
        }

        /// <summary>
        /// Vendor SMART as name/value rows in columns 4 and 5, beside the standard SMART.
        /// </summary>
        public static void Vendor_Smart_5008(Excel.Application app, byte[] data)
        {
            DataGridView grid = Smart_Grid();
            Function_5008.Display_Vendor_Smart(Common.Byte_To_Struct<VENDOR_SMART_5008>(data), grid);
            Grid_To_Sheet(app, grid, 4);
        }

        /// <summary>
        /// The drive log's text, one line per row.
        /// </summary>
        public static void Drive_Log_5008(Excel.Application app, uint size, byte[] data)
        {
            Excel._Worksheet sheet = (Excel._Worksheet)app.ActiveSheet;
            string[] lines = Encoding.ASCII.GetString(data, 0, (int)size).Split('\n');
            int row = 0;
            foreach (string line in lines)
            {
                string text = line.Trim('\r', '\0');
                if (text != "")
                {
                    row++;
                    sheet.Cells[row, 1] = text;
                }
            }
        }

        static DataGridView Smart_Grid()
        {
            DataGridView grid = new DataGridView();
            grid.Columns.Add("Id", "Id");
            grid.Columns.Add("Description", "Description");
            grid.Columns.Add("Value", "Value");
            grid.Columns.Add("Unit", "Unit");
            return grid;
        }

        static void Grid_To_Sheet(Excel.Application app, DataGridView grid, int column)
        {
            Excel._Worksheet sheet = (Excel._Worksheet)app.ActiveSheet;
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                if (grid.Rows[i].IsNewRow)
                    continue;
                sheet.Cells[i + 1, column] = grid.Rows[i].Cells[1].Value;
                sheet.Cells[i + 1, column + 1] = grid.Rows[i].Cells[2].Value;
            }
        }
    }
}
