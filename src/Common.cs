/*
 * Static helpers used across the tool. They copy between byte buffers and packed structures
 * through a pinned handle, reverse the byte order of a 32-bit value and decode byte-swapped ATA
 * strings. They also write files and create folders, reporting failure as false instead of
 * throwing, and format bytes as hex.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace fae_tool
{
    class Common
    {
        /// <summary>
        /// Reads a structure from the start of the buffer, which must hold at least its size.
        /// </summary>
        public static T Byte_To_Struct<T>(byte[] buffer)
        {
            // Pinning stops the garbage collector from moving the array while the marshaller reads
            // through its raw address. The finally block releases the pin even when the conversion
            // throws.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public static byte[] Struct_To_Byte<T>(T data)
        {
            // The buffer is sized from the marshalled layout, so a structure's Size attribute and
            // padding set its length.
            byte[] buffer = new byte[Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(data, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return buffer;
        }

        public static UInt32 Endian_Swap(UInt32 value)
        {
            // Reverses all four bytes, for example 0x12345678 becomes 0x78563412.
            return (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24);
        }

        /// <summary>
        /// ATA identify strings hold two characters per word with the bytes swapped.
        /// </summary>
        public static string Ata_String(byte[] buf, int offset, int length)
        {
            StringBuilder s = new StringBuilder();
            // An odd length leaves its last byte unread; bytes 'B','A' come out as "AB", and
            // padding spaces and NULs are trimmed afterwards.
            for (int i = 0; i + 1 < length; i += 2)
            {
                s.Append((char)buf[offset + i + 1]);
                s.Append((char)buf[offset + i]);
            }
            return s.ToString().Trim(' ', '\0');
        }

        public static bool Byte_To_File(string file_path, byte[] data)
        {
            try
            {
                File.WriteAllBytes(file_path, data);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool Create_Directory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static string ByteArrayToString(byte[] data)
        {
            // For example {0x0A, 0xFF} gives "0AFF".
            return BitConverter.ToString(data).Replace("-", "");
        }
    }
}
