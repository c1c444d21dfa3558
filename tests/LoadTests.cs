using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CANEthernet_Flash_Tool.Tests
{
    public class LoadTests
    {
        private static byte[] Bytes(string hex)
        {
            // Two hex digits per byte; an odd trailing digit is dropped by the integer division.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        [Fact]
        public void LoadTurnsBothSheetsIntoThePackage()
        {
            mainForm.protocolVersion = "02";
            string hex = Table.Package(new Table().Save(".xls"));
            byte[] bytes = Bytes(hex);

            // 28 header bytes, two Rx records of 72 bytes and two Tx records of 70: 28 + 144 + 140
            // = 312, the length Load Excel shows.
            Assert.Equal(28 + 2 * 72 + 2 * 70, bytes.Length);
            // 5A, protocol version, 0000, Rx rows, Rx record length, Rx bytes, Tx rows, Tx record length.
            Assert.Equal("5A020000" + "00000002" + "0048" + "00000090" + "0002" + "0046", hex.Substring(0, 36));
            // CRC-16/Modbus of the body, low byte first.
            ushort crc = 0xFFFF;
            // CRC-16/Modbus: start at 0xFFFF and shift right with the reflected polynomial 0xA001,
            // over every byte after the 28-byte header.
            foreach (byte b in bytes.Skip(28))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            // Hex offset 36 is byte 18, just after the row counts and record lengths.
            Assert.Equal((crc & 0xFF).ToString("X2") + (crc >> 8).ToString("X2"), hex.Substring(36, 4));
            // Bytes 20 to 26 are zero.
            Assert.Equal("00000000000000", hex.Substring(40, 14));
            // The check byte is the XOR of the header before it.
            Assert.Equal(bytes.Take(27).Aggregate((byte)0, (x, b) => (byte)(x ^ b)), bytes[27]);
            // First Rx record: values scaled by 10000, negative ones in two's complement (Rx Offset -1.25).
            Assert.Equal("0010" + "0001" + "00" + "10" + "00002710" + "00000000" + "0000000000000000" + "00000000000F4240"
                + "00" + "18FF0001" + "00" + "0000" + "0000000000000000" + "00" + "10" + "00001388" + "FFFFCF2C"
                + "0000000000000000" + "000000000007A120", hex.Substring(56, 144));
        }

        /// <summary>
        /// Each case breaks one cell of the first data row, which the messages report as row 4; a
        /// null value empties the cell.
        /// </summary>
        [Theory]
        [InlineData(true, 0, "0x123", "Modbus_CAN_Rx:第4行的RegisterStartAddress数据错误")]
        [InlineData(true, 3, "17", "Modbus_CAN_Rx:第4行的Start_Bit,Length（bit）之和必须在16以内")]
        [InlineData(true, 6, "200", "Modbus_CAN_Rx:第4行的Minimum数据必须小于或等于Maximum")]
        [InlineData(true, 4, "1E3", "Modbus_CAN_Rx:第4行的Ratiofactor数据必须为整数或小数")]
        [InlineData(true, 15, null, "Modbus_CAN_Rx:第4行的Factor数据不能为空")]
        [InlineData(false, 7, "0x18FE01", "Modbus_CAN_Tx:第4行的Tx_CANID数据错误")]
        [InlineData(false, 13, "2", "Modbus_CAN_Tx:第4行的TxMethod数据必须限制为0或1")]
        public void ReadersRefuseACellOutOfItsRule(bool rx, int column, string value, string message)
        {
            Table table = new Table();
            (rx ? table.Rx : table.Tx)[0][column] = value;
            string path = table.Save(".xls");

            // Assert.Throws needs the exact type Exception, and the message must match character
            // for character.
            Assert.Equal(message, Assert.Throws<Exception>(() => Table.Package(path)).Message);
        }

        [Fact]
        public void ReadersRefuseARepeatedRow()
        {
            Table table = new Table();
            // A copy of the first row appended as a third row is reported as row 6, a repeat of
            // row 4.
            table.Rx.Add((string[])table.Rx[0].Clone());
            string path = table.Save(".xls");
            Assert.Equal("Modbus_CAN_Rx:第6行的RegisterStartAddress数据与第4行的重复", Assert.Throws<Exception>(() => Table.Package(path)).Message);

            table = new Table();
            table.Tx.Add((string[])table.Tx[0].Clone());
            path = table.Save(".xls");
            Assert.Equal("Modbus_CAN_Tx:第6行的RegisterAmount数据与第4行的重复", Assert.Throws<Exception>(() => Table.Package(path)).Message);
        }

        [Fact]
        public void RxRowsThatDifferOnlyInRxStartBitLoad()
        {
            Table table = new Table();
            string[] row = (string[])table.Rx[0].Clone();
            // Column 13 is the only difference between the two rows, and the copy is accepted: one
            // more 72-byte record gives 28 + 216 + 140 = 384 bytes.
            row[13] = "1";
            table.Rx.Add(row);

            Assert.Equal(28 + 3 * 72 + 2 * 70, Table.Package(table.Save(".xls")).Length / 2);
        }

        [Fact]
        public void XlsxLoadsOnlyWhenEncryptedWithThePassword()
        {
            mainForm.protocolVersion = "02";
            // The bundled encrypted workbook must give the same package as the default table, and
            // an unencrypted xlsx must be refused with the password message.
            Assert.Equal(Table.Package(new Table().Save(".xls")), Table.Package(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ModbusConfigV101.xlsx")));

            string plain = new Table().Save(".xlsx");
            Assert.Equal("密码错误 或 不需要输入密码", Assert.Throws<Exception>(() => Table.Package(plain)).Message);
        }

        /// <summary>
        /// Clicks "Load Excel" on the form and answers the file dialog with the path.
        /// </summary>
        private static void LoadExcel(mainForm form, string path)
        {
            // A dialog opened by the click runs its own message loop, in which this WinForms timer
            // still ticks; it is started before the click for that reason.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Any open form other than the main window is taken as the file dialog; until one
                // appears, each tick does nothing.
                Form dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f != form);
                if (dialog == null)
                    return;
                timer.Stop();
                // The exact type test skips derived combo boxes, and the empty text picks the file
                // name box.
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = path;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            };
            timer.Start();
            form.Controls.OfType<Button>().First(b => b.Name == "btn_load").PerformClick();
        }

        [Fact]
        public void LoadExcelTakesATableFromAnotherFolderOrTheWorkingOneAndKeepsIt()
        {
            string working = Environment.CurrentDirectory;
            // Working from the base directory lets the test load one file from another folder and
            // a copy from the working folder itself.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                using (mainForm form = new mainForm())
                {
                    form.Show();
                    string other = new Table().Save(".xls");
                    string here = Path.Combine(Environment.CurrentDirectory, "Here" + Path.GetFileName(other));
                    File.Copy(other, here);
                    foreach (string path in new[] { other, here })
                    {
                        byte[] before = File.ReadAllBytes(path);
                        LoadExcel(form, path);

                        Assert.Equal(path, form.Controls.OfType<TextBox>().First(t => t.Name == "tb_path").Text);
                        Assert.Equal("312", form.Controls.OfType<Label>().First(l => l.Name == "lb_length").Text);
                        // Loading must leave the file byte for byte as it was.
                        Assert.Equal(before, File.ReadAllBytes(path));
                    }
                    File.Delete(here);
                }
            }
            finally
            {
                // Restored even on failure, because the current directory is shared by the whole
                // process.
                Environment.CurrentDirectory = working;
            }
        }

        [Fact]
        public void LoggerWritesToolErrorAndSerialNumberFiles()
        {
            string dir = Path.Combine(Application.StartupPath, "ToolLog");
            string day = DateTime.Now.ToString("yyyyMMdd");
            // A fresh tag makes each assertion find this run's lines, not ones left in the same
            // day's files.
            string tag = Guid.NewGuid().ToString("N");

            // InfoLog goes to the day's .log, WriteErrorLog to Error plus the day, and a Logger
            // given a name writes name plus day with a .txt extension.
            Logger logger = new Logger();
            logger.InfoLog("tool " + tag);
            logger.WriteErrorLog(LogLevel.Error, "error " + tag);
            new Logger("SN" + tag).WriteMesLog("mes " + tag);

            Assert.Contains("tool " + tag, File.ReadAllText(Path.Combine(dir, day + ".log")));
            Assert.Contains("error " + tag, File.ReadAllText(Path.Combine(dir, "Error" + day + ".log")));
            Assert.Contains("mes " + tag, File.ReadAllText(Path.Combine(dir, "SN" + tag + day + ".txt")));
        }
    }
}
