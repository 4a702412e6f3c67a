/*
 * Maps result code strings to a status colour and a message through a fixed in-memory table filled
 * by the constructor. Both lookups scan the table in order and use the first row whose code
 * matches exactly, case-sensitively. When no row matches, they fall back to an empty message or
 * white.
 */
using System.IO;
using System.Collections.Generic;

namespace fae_tool
{
    class Error_Code
    {
        /// <summary>
        /// Each row holds three strings in a fixed order: index 0 is the code, 1 the colour name
        /// and 2 the message. The lookups index them directly, so a row with fewer than three
        /// entries would throw.
        /// </summary>
        List<List<string>> error_table;

        public string Get_Error_Message(string error_code)
        {
            foreach(List<string> row in error_table)
            {
                if (string.Compare(error_code, row[0], false)==0 )
                {
                    return row[2];
                }
            }

            // An unknown or null code ends here with an empty string, the same result PASS gives.
            // Only Get_Error_Color tells the two apart.
            return "";
        }

        public System.Drawing.Color Get_Error_Color(string error_code)
        {
            foreach (List<string> row in error_table)
            {
                if (string.Compare(error_code, row[0], false) == 0)
                {
                    if (string.Compare("GREEN", row[1], false) == 0)
                    {
                        return System.Drawing.Color.Green;
                    }
                    else if (string.Compare("RED", row[1], false) == 0)
                    {
                        return System.Drawing.Color.Red;
                    }
                }
            }

            // Reached for unknown codes and for a matching row whose colour is neither GREEN nor
            // RED. The loop keeps scanning past such a row, so a later duplicate code could still
            // supply a colour.
            return System.Drawing.Color.White;
        }


        public Error_Code()
        {
            error_table = new List<List<string>>();

            // PASS is the only green row and has an empty message.
            error_table.Add(new List<string>() {"PASS", "GREEN", ""});


            error_table.Add(new List<string>() {"I_B01", "RED", "Not Running At Boot Mode"});
            error_table.Add(new List<string>() {"I_B02", "RED", "Not Running At Burner Mode"});
            error_table.Add(new List<string>() {"I_B03", "RED", "Not Running At FW Mode"});
            error_table.Add(new List<string>() {"I_B04", "RED", "Running Mode Error"});

            error_table.Add(new List<string>() {"I_x01", "RED", "Clean SMART Fail"});
            error_table.Add(new List<string>() {"I_x02", "RED", "Format NVM Fail"});
            error_table.Add(new List<string>() {"I_x03", "RED", "Dump Infoblock Fail"});
            error_table.Add(new List<string>() {"I_x04", "RED", "Dump Standard SMART Fail"});
            error_table.Add(new List<string>() {"I_x05", "RED", "Dump Vendor SMART Fail"});
            error_table.Add(new List<string>() {"I_x06", "RED", "Dump Systme Info Fail"});
            error_table.Add(new List<string>() {"I_x07", "RED", "Identify Fail"});
            error_table.Add(new List<string>() {"I_x08", "RED", "Dump DBT Fail"});
            error_table.Add(new List<string>() {"I_x09", "RED", "Isp Jump Boot Fail"});
            error_table.Add(new List<string>() {"I_x10", "RED", "Get Device Status Fail"});
            error_table.Add(new List<string>() {"I_x11", "RED", "Program Burner Fail"});
            error_table.Add(new List<string>() {"I_x12", "RED", "Isp Jump Burner Fail"});
            error_table.Add(new List<string>() {"I_x13", "RED", "Dump Variable Table Fail"});

            error_table.Add(new List<string>() {"A_x01", "RED", "Save Bin File Fail"});
            error_table.Add(new List<string>() {"A_x02", "RED", "Save CSV File Fail"});
            error_table.Add(new List<string>() {"A_x03", "RED", "Encrypt_Data Fail"});
        }
    }
}
