using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TBoxEthernetPro.USBCANLib;
using TBoxEthernetPro.USBCANLib.Common;

namespace CanTp
{
    /// <summary>
    /// ISO 15765-2 (ISO-TP) over the USB-CAN adapter: one message per call, on classic 8-byte CAN
    /// frames. Payloads go in and out as hex text; error is "" after a call that succeeded and
    /// says what went wrong otherwise.
    /// </summary>
    public class CanTpWork
    {
        /// <summary>
        /// N_Bs and N_Cr of ISO 15765-2: the longest wait for a flow control or a consecutive frame.
        /// </summary>
        private const int FrameTimeoutMs = 1000;

        private UsbCanDevice device;
        /// <summary>
        /// Frames received and not yet taken, oldest first.
        /// </summary>
        private readonly List<CanFrame> recMsg = new List<CanFrame>();

        public bool OpenDev(int devIndex)
        {
            device = new UsbCanDevice();
            return device.Open(devIndex);
        }

        public bool InitCan(int channel, UcanBaudrate baudrate)
        {
            return device.StartChannel(channel, baudrate);
        }

        public bool CloseDev()
        {
            recMsg.Clear();
            return device.Close();
        }

        public bool IsOpen()
        {
            return device != null && device.IsOpen;
        }

        /// <summary>
        /// Drops what was received so far.
        /// </summary>
        public void ClrRecMsg()
        {
            device.Receive();
            recMsg.Clear();
        }

        /// <summary>
        /// Sends the bytes of hex as one message on txId: a single frame up to 7 bytes, else a first
        /// frame and consecutive frames paced by the flow control received on rxId.
        /// </summary>
        public void SendHexLinkStr(int channel, uint txId, string hex, uint rxId, ref string error, bool extended)
        {
            error = "";
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            if (data.Length <= 7)
            {
                byte[] sf = new byte[8];
                sf[0] = (byte)data.Length;
                Array.Copy(data, 0, sf, 1, data.Length);
                Send(channel, txId, sf, extended, ref error);
                return;
            }
            byte[] ff = new byte[8];
            ff[0] = (byte)(0x10 | (data.Length >> 8));
            ff[1] = (byte)data.Length;
            Array.Copy(data, 0, ff, 2, 6);
            if (!Send(channel, txId, ff, extended, ref error))
                return;
            int offset = 6;
            int sn = 1;
            while (offset < data.Length)
            {
                CanFrame fc = Take(channel, rxId, extended, 3, FrameTimeoutMs);
                if (fc == null)
                {
                    error = "No flow control received on 0x" + rxId.ToString("X");
                    return;
                }
                int flowStatus = fc.Data[0] & 0x0F;
                if (flowStatus == 1)
                    continue;
                if (flowStatus != 0)
                {
                    error = "Flow control on 0x" + rxId.ToString("X") + " refused the message (flow status " + flowStatus + ")";
                    return;
                }
                int blockSize = fc.Data[1];
                // STmin 0x00-0x7F is in ms, 0xF1-0xF9 is 100-900 us; other values count as 0x7F.
                int stMin = fc.Data[2] <= 0x7F ? fc.Data[2] : fc.Data[2] >= 0xF1 && fc.Data[2] <= 0xF9 ? 1 : 0x7F;
                for (int n = 0; offset < data.Length && (blockSize == 0 || n < blockSize); n++)
                {
                    if (n > 0 && stMin > 0)
                        Thread.Sleep(stMin);
                    byte[] cf = new byte[8];
                    cf[0] = (byte)(0x20 | (sn & 0x0F));
                    int count = Math.Min(7, data.Length - offset);
                    Array.Copy(data, offset, cf, 1, count);
                    if (!Send(channel, txId, cf, extended, ref error))
                        return;
                    offset += count;
                    sn++;
                }
            }
        }

        public string ReceiveHexLinkStr(int channel, uint rxId, int timeoutMs, uint txId, ref string error, bool extended)
        {
            return ReceiveHexLinkStr(channel, rxId, timeoutMs, txId, "", ref error, extended);
        }

        /// <summary>
        /// Waits up to timeoutMs for a message on rxId that starts with expectedStart, answering a
        /// first frame with a flow control on txId. Returns its payload as uppercase hex, or null.
        /// </summary>
        public string ReceiveHexLinkStr(int channel, uint rxId, int timeoutMs, uint txId, string expectedStart, ref string error, bool extended)
        {
            error = "";
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                int left = timeoutMs - (int)watch.ElapsedMilliseconds;
                CanFrame first = left > 0 ? Take(channel, rxId, extended, -1, left) : null;
                if (first == null)
                {
                    if (error == "")
                        error = "No message starting with " + expectedStart + " received on 0x" + rxId.ToString("X") + " in " + timeoutMs + " ms";
                    return null;
                }
                int type = first.Data[0] >> 4;
                List<byte> message = new List<byte>();
                if (type == 0)
                {
                    message.AddRange(Slice(first.Data, 1, first.Data[0] & 0x0F));
                }
                else
                {
                    int length = ((first.Data[0] & 0x0F) << 8) | first.Data[1];
                    message.AddRange(Slice(first.Data, 2, 6));
                    if (!Send(channel, txId, new byte[] { 0x30, 0x00, 0x00, 0, 0, 0, 0, 0 }, extended, ref error))
                        return null;
                    for (int sn = 1; message.Count < length; sn++)
                    {
                        CanFrame cf = Take(channel, rxId, extended, 2, FrameTimeoutMs);
                        if (cf == null || (cf.Data[0] & 0x0F) != (sn & 0x0F))
                        {
                            error = "Consecutive frame " + (sn & 0x0F) + " of a message on 0x" + rxId.ToString("X") + (cf == null ? " not received" : " out of order");
                            message = null;
                            break;
                        }
                        message.AddRange(Slice(cf.Data, 1, Math.Min(7, length - message.Count)));
                    }
                }
                if (message == null)
                    continue;
                string payload = BitConverter.ToString(message.ToArray()).Replace("-", "");
                if (payload.StartsWith(expectedStart.ToUpper()))
                {
                    error = "";
                    return payload;
                }
            }
        }

        private bool Send(int channel, uint id, byte[] frame, bool extended, ref string error)
        {
            if (device.Send(new CanFrame(channel, id, extended, frame)))
                return true;
            error = "Sending a frame on 0x" + id.ToString("X") + " failed";
            return false;
        }

        /// <summary>
        /// Takes the first frame received on id whose ISO-TP frame type is type (-1: a single or a
        /// first frame), waiting up to timeoutMs; other frames stay for later calls.
        /// </summary>
        private CanFrame Take(int channel, uint id, bool extended, int type, int timeoutMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                recMsg.AddRange(device.Receive());
                foreach (CanFrame frame in recMsg)
                {
                    int frameType = frame.Data[0] >> 4;
                    if (frame.Channel == channel && frame.Id == id && frame.Extended == extended
                        && (type == -1 ? frameType <= 1 : frameType == type))
                    {
                        recMsg.Remove(frame);
                        return frame;
                    }
                }
                if (watch.ElapsedMilliseconds >= timeoutMs)
                    return null;
                Thread.Sleep(1);
            }
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            return part;
        }
    }
}
