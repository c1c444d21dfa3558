using System;
using System.Linq;
using CanTp;
using TBoxEthernetPro.USBCANLib.Common;
using Xunit;

namespace CANEthernet_Flash_Tool.Tests
{
    public class CanTpWorkTests : IDisposable
    {
        private readonly CanTpWork can = new CanTpWork();
        private string error = "";

        public CanTpWorkTests()
        {
            can.OpenDev(0);
            can.InitCan(0, UcanBaudrate.Baud500k);
        }

        public void Dispose()
        {
            can.CloseDev();
        }

        [Fact]
        public void ALongMessageWrapsTheSequenceAndArrivesWhole()
        {
            // Bytes i * 7 + 3, cut to a byte, differ from their neighbours, so a lost or misplaced
            // frame changes the checksum.
            byte[] block = Enumerable.Range(0, 200).Select(i => (byte)(i * 7 + 3)).ToArray();
            // Download request for 0xC8 = 200 bytes; the answer gives a block length of 0x0080.
            can.SendHexLinkStr(0, 0x709, "340044" + "00000000" + "000000C8", 0x789, ref error, false);
            Assert.Equal("74200080", can.ReceiveHexLinkStr(0, 0x789, 1000, 0x709, "7420", ref error, false));

            // 202 bytes: a first frame and 28 consecutive frames, numbered 1..15, 0, 1 ...
            can.SendHexLinkStr(0, 0x709, "3601" + BitConverter.ToString(block).Replace("-", "").ToLower(), 0x789, ref error, false);
            Assert.Equal("", error);
            Assert.Equal("7601", can.ReceiveHexLinkStr(0, 0x789, 1000, 0x709, "76", ref error, false));

            can.SendHexLinkStr(0, 0x709, "37", 0x789, ref error, false);
            byte checksum = block.Aggregate((byte)0, (x, b) => (byte)(x ^ b));
            Assert.Equal("77" + checksum.ToString("X2"), can.ReceiveHexLinkStr(0, 0x789, 1000, 0x709, "77", ref error, false));
        }

        [Fact]
        public void ExpectedStartPassesOverAnotherMessage()
        {
            can.ClrRecMsg();
            can.SendHexLinkStr(0, 0x709, "2E010141424344", 0x789, ref error, false);
            can.SendHexLinkStr(0, 0x709, "3400440000000000000010", 0x789, ref error, false);

            // The expected start "7420" makes the receive skip the queued 6E answer and return the
            // download answer.
            Assert.Equal("74200080", can.ReceiveHexLinkStr(0, 0x789, 1000, 0x709, "7420", ref error, false));
            Assert.Equal("", error);
        }

        [Fact]
        public void NothingInTimeGivesNullAndAnError()
        {
            can.ClrRecMsg();

            // Nothing was requested, so no frame arrives within 200 ms.
            Assert.Null(can.ReceiveHexLinkStr(0, 0x789, 200, 0x709, "7420", ref error, false));
            Assert.NotEqual("", error);
        }
    }
}
