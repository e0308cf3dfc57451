/*
 * Drives the running form end to end through the shared ProgramFixture, setting controls and
 * clicking buttons on the form's thread, then checking control states, captured message-box texts
 * and private fields. The tests depend on each other's leftovers, because they share one form and
 * run in declaration order. The first sees the form as it started, ListsEachComLinkInNameOrder
 * fills the port list that later tests open, and the write tests leave behind the owner that the
 * next test reads. Ports are listed in ordinal name order, so index 0 is COM12 and index 1 is
 * COM3.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PenMicrophone.Tests
{
    /// <summary>
    /// The form's jobs, in the order a person meets them (see DeclarationOrder), through its own
    /// handlers, the WMI stand-in and the pen microphone stand-ins of ProgramFixture.
    /// </summary>
    public class PenMicrophoneTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;
        /// <summary>
        /// Looked up once, because Get demands exactly one control of each name anywhere in the
        /// form, and these controls stay the same across tests.
        /// </summary>
        private readonly TextBox name;
        private readonly Button write;

        public PenMicrophoneTests(ProgramFixture program)
        {
            this.program = program;
            name = program.Get<TextBox>("Name_textBox");
            write = program.Get<Button>("Write_button");
        }

        // Chooses a listed port and opens it, closing the one open before.
        private void Open(int port)
        {
            // The button reads 串口关闭 while a port is open, so clicking it first closes that port
            // before the index changes.
            if (program.Get<Button>("UartOnOff_button").Text == "串口关闭")
            {
                program.Click("UartOnOff_button");
            }
            // SelectedIndex is set through Invoke, because WinForms controls may only be changed
            // on the form's own thread.
            program.OnForm(() => program.Get<ComboBox>("CommSel_comboBox").SelectedIndex = port);
            program.Click("UartOnOff_button");
        }

        [Fact]
        public void StartsWithEverythingOffWhenNoPortIsFound()
        {
            // The folder held no COM link when the program started.
            Assert.True(program.Form.Visible);
            // Single also proves that no other message box appeared before this test.
            Assert.Contains("未发现串口设备", program.Messages.Single());
            Assert.False(program.Get<GroupBox>("Device_groupBox").Enabled);
            Assert.False(program.Get<ComboBox>("CommSel_comboBox").Enabled);
            Assert.False(program.Get<Button>("UartOnOff_button").Enabled);
        }

        [Fact]
        public void ListsEachComLinkInNameOrder()
        {
            program.Call("ComInit");

            ComboBox ports = program.Get<ComboBox>("CommSel_comboBox");
            // Ordinal order puts COM12 before COM3, since '1' sorts before '3'; each entry is a
            // link target followed by the port name in parentheses.
            Assert.Collection(ports.Items.Cast<string>(),
                port => Assert.Matches(@"^/dev/pts/\d+ \(COM12\)$", port),
                port => Assert.Matches(@"^/dev/pts/\d+ \(COM3\)$", port));
            Assert.True(ports.Enabled);
        }

        [Fact]
        public void OpensAndClosesTheChosenPort()
        {
            Button onOff = program.Get<Button>("UartOnOff_button");
            GroupBox device = program.Get<GroupBox>("Device_groupBox");

            // COM3, then COM12, whose two-digit number the port name keeps.
            Open(1);
            Assert.Equal("串口关闭", onOff.Text);
            Open(0);
            Assert.Equal("串口关闭", onOff.Text);
            Assert.True(device.Enabled);
            // With a port open but nothing read yet, the name box stays read-only and Write stays
            // disabled.
            Assert.True(name.ReadOnly);
            Assert.False(write.Enabled);

            // A further click closes the open port, which disables the device controls and enables
            // port choice again.
            program.Click("UartOnOff_button");
            Assert.Equal("串口开启", onOff.Text);
            Assert.False(device.Enabled);
            Assert.True(program.Get<ComboBox>("CommSel_comboBox").Enabled);
        }

        [Fact]
        public void ReadShowsTheOwnerOfTheDevice()
        {
            Open(1);
            // A successful read makes the name editable and enables Write.
            program.Click("Read_button");

            Assert.Equal("张三", name.Text);
            Assert.False(name.ReadOnly);
            Assert.True(write.Enabled);
        }

        [Fact]
        public void WriteStoresANewOwnerThatTheNextReadShows()
        {
            Open(1);
            program.Click("Read_button");
            // A name mixing Chinese and ASCII characters checks that both survive the trip to the
            // device and back.
            program.OnForm(() => name.Text = "李四Li");
            program.Click("Write_button");
            // Clearing the box first means only the next read can put the name back.
            program.OnForm(name.Clear);
            program.Click("Read_button");

            Assert.Equal("李四Li", name.Text);
        }

        [Fact]
        public void WriteSendsNothingForARejectedName()
        {
            Open(1);
            program.Click("Read_button");
            string owner = name.Text;
            // Only the messages shown from here on are checked.
            int shown = program.Messages.Count;

            // Empty, 22 GB2312 bytes, the eighteen zeros, and 132 px wide answered No.
            foreach (string rejected in new[] { "", "一二三四五六七八九十一", "000000000000000000", "AB一二三四" })
            {
                program.OnForm(() => name.Text = rejected);
                program.Click("Write_button");
            }
            // There is one message per rejected name, in order, and the last one holds AB一二三 on a
            // line of its own.
            Assert.Collection(program.Messages.Skip(shown),
                message => Assert.Contains("名称不能为空", message),
                message => Assert.Contains("名称字符太长", message),
                message => Assert.Contains("保留一切权力", message),
                message => Assert.Contains("\r\nAB一二三\r\n", message));

            // Re-reading shows the device still holds the owner it had before the rejected writes.
            program.OnForm(name.Clear);
            program.Click("Read_button");
            Assert.Equal(owner, name.Text);
        }

        [Fact]
        public void ReadFromADeviceWithThePowerOffStoresNothing()
        {
            Open(0);
            program.Click("Read_button");

            Assert.Contains("请打开设备电源", program.Messages.Last());
            // The chip ID stays all zeros, so nothing from the reply was stored.
            Assert.All(program.Field<byte[]>("MCU_ChipID_ByteArry"), chipByte => Assert.Equal(0, chipByte));
            Assert.Equal("", name.Text);
            Assert.False(write.Enabled);
        }

        [Fact]
        public void RejectsAReplyThatIsNotOneFrameFromTheDevice()
        {
            // Builds a 64-byte reply with one chosen byte set and a valid CRC in byte 63, so each
            // case below breaks a single rule.
            Func<int, byte, byte[]> reply = (index, value) =>
            {
                byte[] frame = new byte[64];
                frame[0] = 1;       // from the device to the host, command 0
                frame[37] = 1;      // power on
                frame[index] = value;
                new CRC8.CRC8_class().crc8_gen(frame, 64);
                return frame;
            };
            // The second argument is passed as 1, and the returned bool tells whether the parser
            // accepted the frame.
            Func<byte[], bool> accepted = frame => (bool)program.Call("DeviceReceiveDataAnalysis", frame, (byte)1);
            byte[] wrongCrc = reply(15, 0x41);
            wrongCrc[63] ^= 1;

            Assert.True(accepted(reply(15, 0x41)));
            // A 65-byte array is rejected even though its first 64 bytes form a valid frame.
            Assert.False(accepted(reply(15, 0x41).Concat(new byte[1]).ToArray()));
            Assert.False(accepted(wrongCrc));
            // Byte 0 set to 0, or byte 1 or byte 2 set to 1, makes an otherwise valid frame fail.
            Assert.False(accepted(reply(0, 0)));
            Assert.False(accepted(reply(1, 1)));
            Assert.False(accepted(reply(2, 1)));
        }
    }
}
