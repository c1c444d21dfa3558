// Stand-in for the controller on the CAN bus (a device), running at 500k. It answers with ISO-TP of its
// own, only from what it was sent: requests on 0x709 (answers on 0x789) keep the configuration version
// (2E 01 0n), start a download (34), keep its blocks (36) and check them (37); requests on 0x7C1
// (answers on 0x7CF) read the version back (22 F3 04). Not the controller's firmware.
using System;
using System.Collections.Generic;
using TBoxEthernetPro.USBCANLib.Common;

namespace TBoxEthernetPro.USBCANLib
{
    internal class StandInController
    {
        public const UcanBaudrate Baudrate = UcanBaudrate.Baud500k;
        public static readonly StandInController Instance = new StandInController();

        /// <summary>
        /// Block length answered to 34: a package of a few hundred bytes takes several blocks.
        /// </summary>
        private const int BlockLength = 0x80;
        private const byte BlockSize = 8;
        private const byte STmin = 1;

        private readonly byte[] version = new byte[16];
        private byte checksum;
        private readonly Link flash = new Link(0x709, 0x789);
        private readonly Link info = new Link(0x7C1, 0x7CF);

        /// <summary>
        /// ISO-TP state of one request/answer identifier pair.
        /// </summary>
        private class Link
        {
            public readonly uint RequestId, AnswerId;
            public List<byte> Message;
            public int Length, NextSn, InBlock;
            public byte[] Answer;
            public int AnswerOffset;

            public Link(uint requestId, uint answerId)
            {
                RequestId = requestId;
                AnswerId = answerId;
            }
        }

        /// <summary>
        /// Takes one frame from the bus and gives the frames it sends in reply.
        /// </summary>
        public List<CanFrame> Hear(CanFrame frame)
        {
            List<CanFrame> output = new List<CanFrame>();
            Link link = frame.Extended ? null : frame.Id == flash.RequestId ? flash : frame.Id == info.RequestId ? info : null;
            if (link == null)
                return output;
            byte[] d = frame.Data;
            switch (d[0] >> 4)
            {
                case 0:
                    Reply(link, Slice(d, 1, d[0] & 0x0F), output);
                    break;
                case 1:
                    link.Length = ((d[0] & 0x0F) << 8) | d[1];
                    link.Message = new List<byte>(Slice(d, 2, 6));
                    link.NextSn = 1;
                    link.InBlock = 0;
                    output.Add(Frame(link.AnswerId, 0x30, BlockSize, STmin));
                    break;
                case 2:
                    // A consecutive frame out of order ends the message unanswered.
                    if (link.Message == null || (d[0] & 0x0F) != link.NextSn)
                    {
                        link.Message = null;
                        break;
                    }
                    link.NextSn = (link.NextSn + 1) & 0x0F;
                    link.Message.AddRange(Slice(d, 1, Math.Min(7, link.Length - link.Message.Count)));
                    if (link.Message.Count == link.Length)
                    {
                        byte[] request = link.Message.ToArray();
                        link.Message = null;
                        Reply(link, request, output);
                    }
                    else if (++link.InBlock == BlockSize)
                    {
                        link.InBlock = 0;
                        output.Add(Frame(link.AnswerId, 0x30, BlockSize, STmin));
                    }
                    break;
                case 3:
                    // The tool's flow control for a multi-frame answer: the rest follows (block size 0).
                    if (link.Answer != null && d[0] == 0x30)
                    {
                        // All remaining consecutive frames go out in one call, with no gap for the
                        // STmin in the tool's flow control; ISO-TP requires the sender to wait at
                        // least that long between consecutive frames.
                        for (int sn = 1; link.AnswerOffset < link.Answer.Length; sn++)
                        {
                            byte[] cf = new byte[8];
                            cf[0] = (byte)(0x20 | (sn & 0x0F));
                            int n = Math.Min(7, link.Answer.Length - link.AnswerOffset);
                            Array.Copy(link.Answer, link.AnswerOffset, cf, 1, n);
                            link.AnswerOffset += n;
                            output.Add(new CanFrame(0, link.AnswerId, false, cf));
                        }
                        link.Answer = null;
                    }
                    break;
            }
            return output;
        }

        private void Reply(Link link, byte[] request, List<CanFrame> output)
        {
            byte[] answer = null;
            if (link == info && request.Length == 3 && request[0] == 0x22 && request[1] == 0xF3 && request[2] == 0x04)
            {
                answer = new byte[3 + version.Length];
                answer[0] = 0x62;
                answer[1] = 0xF3;
                answer[2] = 0x04;
                Array.Copy(version, 0, answer, 3, version.Length);
            }
            else if (link == flash && request.Length == 7 && request[0] == 0x2E && request[1] == 0x01 && request[2] >= 1 && request[2] <= 4)
            {
                Array.Copy(request, 3, version, (request[2] - 1) * 4, 4);
                answer = new byte[] { 0x6E, 0x01, request[2] };
            }
            else if (link == flash && request.Length == 11 && request[0] == 0x34 && request[1] == 0x00 && request[2] == 0x44)
            {
                checksum = 0;
                answer = new byte[] { 0x74, 0x20, BlockLength >> 8, BlockLength & 0xFF };
            }
            else if (link == flash && request.Length >= 2 && request[0] == 0x36)
            {
                for (int i = 2; i < request.Length; i++)
                    checksum ^= request[i];
                answer = new byte[] { 0x76, request[1] };
            }
            else if (link == flash && request.Length >= 1 && request[0] == 0x37)
            {
                answer = new byte[] { 0x77, checksum };
            }
            if (answer == null)
                return;
            if (answer.Length <= 7)
            {
                byte[] sf = new byte[8];
                sf[0] = (byte)answer.Length;
                Array.Copy(answer, 0, sf, 1, answer.Length);
                output.Add(new CanFrame(0, link.AnswerId, false, sf));
                return;
            }
            byte[] ff = new byte[8];
            ff[0] = (byte)(0x10 | (answer.Length >> 8));
            ff[1] = (byte)answer.Length;
            Array.Copy(answer, 0, ff, 2, 6);
            link.Answer = answer;
            link.AnswerOffset = 6;
            output.Add(new CanFrame(0, link.AnswerId, false, ff));
        }

        private static CanFrame Frame(uint id, byte b0, byte b1, byte b2)
        {
            return new CanFrame(0, id, false, new byte[] { b0, b1, b2, 0, 0, 0, 0, 0 });
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            return part;
        }
    }
}
