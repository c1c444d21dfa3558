// Stand-in for the USB-CAN adapter and its library (a device): it opens device 0, starts a channel at a
// bit rate, and puts classic CAN frames on a bus where StandInController listens at 500k. Frames sent at
// another bit rate get no answer, as on a real bus. Not the adapter's driver.
using System.Collections.Generic;
using TBoxEthernetPro.USBCANLib.Common;

namespace TBoxEthernetPro.USBCANLib
{
    /// <summary>
    /// One classic CAN frame (up to 8 data bytes).
    /// </summary>
    public class CanFrame
    {
        public int Channel;
        public uint Id;
        public bool Extended;
        public byte[] Data;

        public CanFrame(int channel, uint id, bool extended, byte[] data)
        {
            Channel = channel;
            Id = id;
            Extended = extended;
            Data = data;
        }
    }

    public class UsbCanDevice
    {
        private readonly Dictionary<int, UcanBaudrate> channels = new Dictionary<int, UcanBaudrate>();
        private readonly Queue<CanFrame> received = new Queue<CanFrame>();

        public bool IsOpen { get; private set; }

        /// <summary>
        /// One adapter is plugged in: device 0.
        /// </summary>
        public bool Open(int deviceIndex)
        {
            IsOpen = deviceIndex == 0;
            return IsOpen;
        }

        public bool StartChannel(int channel, UcanBaudrate baudrate)
        {
            if (!IsOpen)
                return false;
            channels[channel] = baudrate;
            return true;
        }

        public bool Close()
        {
            IsOpen = false;
            channels.Clear();
            received.Clear();
            return true;
        }

        /// <summary>
        /// Puts a frame on the bus of its channel; what the controller sends back is received here.
        /// </summary>
        public bool Send(CanFrame frame)
        {
            UcanBaudrate baudrate;
            if (!IsOpen || !channels.TryGetValue(frame.Channel, out baudrate))
                return false;
            if (baudrate == StandInController.Baudrate)
            {
                foreach (CanFrame answer in StandInController.Instance.Hear(frame))
                {
                    answer.Channel = frame.Channel;
                    received.Enqueue(answer);
                }
            }
            return true;
        }

        /// <summary>
        /// Every frame received since the last call, oldest first.
        /// </summary>
        public CanFrame[] Receive()
        {
            CanFrame[] frames = received.ToArray();
            received.Clear();
            return frames;
        }
    }
}
