/*
 * xUnit tests covering four areas: the default three-drive bench, both in the device list and in
 * the main form's drive box; how firmware revision strings map to a running mode and a controller;
 * how a flash ID is classified from bytes 0 and 5; and how error codes are looked up for a message
 * and a colour.
 */
using System.Drawing;
using Xunit;

namespace fae_tool.Tests
{
    public class StartTests
    {
        [Fact]
        public void The_drive_list_finds_the_default_bench()
        {
            List_Device list = new List_Device();

            Assert.Equal(3, list.Get_Count());
            Assert.Equal(new byte[] { 0, 1, 2 }, new[] { list.Get_Address(0), list.Get_Address(1), list.Get_Address(2) });
            // The first drive is on controller 1 and the other two are on controller 2.
            Assert.Equal(new[] { 1, 2, 2 }, new[] { list.Get_Controller(0), list.Get_Controller(1), list.Get_Controller(2) });
            Assert.Equal(new[] { 0, 0, 2 }, new[] { list.Get_Interface(0), list.Get_Interface(1), list.Get_Interface(2) });
            Assert.Contains("E8F", list.Get_Firmware(2));
            Assert.NotEqual(list.Get_Serial_Number(0), list.Get_Serial_Number(1));

            // Disposing the form after the check keeps the test from leaking it; its drive box
            // should hold one item per listed drive.
            using (main_form form = Bench.Form())
                Assert.Equal(3, form.drive_box.Items.Count);
        }

        /// <summary>
        /// The cases include a lowercase tag letter ("E8b"), which is still read as mode 2, and
        /// unrecognised strings, which yield 0 for both mode and controller.
        /// </summary>
        [Theory]
        [InlineData("E7R10A00", 1, 1)]
        [InlineData("E7B10A00", 2, 1)]
        [InlineData("E7S10A00", 3, 1)]
        [InlineData("XSTH1234", 2, 1)]
        [InlineData("XSTD1234", 3, 1)]
        [InlineData("XSTQ1234", 0, 0)]
        [InlineData("H8R10B00", 1, 2)]
        [InlineData("E8b10B00", 2, 2)]
        [InlineData("E8T10B00", 3, 2)]
        [InlineData("12345678", 0, 0)]
        public void Check_Running_Mode_reads_the_revision_tags(string fw, int mode, int controller)
        {
            int got_mode, got_controller;
            Function_Common.Check_Running_Mode(fw, out got_mode, out got_controller);
            Assert.Equal(mode, got_mode);
            Assert.Equal(controller, got_controller);
        }

        [Theory]
        [InlineData(0x98, 0x00, 3)]
        [InlineData(0x98, 0x72, 1)]
        [InlineData(0x45, 0x00, 2)]
        [InlineData(0x2C, 0x20, 0)]
        public void Get_Flash_Type_classifies_the_flash_id(byte maker, byte byte5, int type)
        {
            // All bytes other than 0 and 5 stay zero, so with maker 0x98 only byte 5 decides
            // between type 3 and type 1.
            byte[] id = new byte[8];
            id[0] = maker;
            id[5] = byte5;
            Assert.Equal(type, Function_Common.Get_Flash_Type(id));
        }

        [Fact]
        public void Error_Code_looks_up_message_and_colour()
        {
            Error_Code codes = new Error_Code();
            Assert.Equal("Not Running At Burner Mode", codes.Get_Error_Message("I_B02"));
            Assert.Equal(Color.Red, codes.Get_Error_Color("A_x03"));
            Assert.Equal("", codes.Get_Error_Message("PASS"));
            Assert.Equal(Color.Green, codes.Get_Error_Color("PASS"));
            // The lookup is case-sensitive: "i_b02" gets an empty message, unlike "I_B02", and an
            // unknown code gets white.
            Assert.Equal("", codes.Get_Error_Message("i_b02"));
            Assert.Equal(Color.White, codes.Get_Error_Color("Z_000"));
        }
    }
}
