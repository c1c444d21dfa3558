// Stand-in for the USB-CAN adapter's library (a device): the bit rates the tool sets on a channel.
namespace TBoxEthernetPro.USBCANLib.Common
{
    public enum UcanBaudrate
    {
        Baud250k,
        Baud500k
    }
}
