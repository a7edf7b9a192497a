// Stand-in for the maker's Branelor.DeviceTools library, which can't be had here: the DeviceID that names the
// acquisition device of a recording (its name and family, both YAX-serialized) and the family checks callers make.
namespace Branelor.DeviceTools
{
    public enum EnDeviceFamily
    {
        Unknown,
        Campden,
        W2100,
        Wireless,
        McCard,
        UsbMe,
        Mea256
    }

    public class DeviceID
    {
        public DeviceID()
        {
        }

        public DeviceID(DeviceID other)
        {
            Name = other.Name;
            Family = other.Family;
        }

        public string Name { get; set; }

        public EnDeviceFamily Family { get; set; }

        public bool IsCampdenDevice() => Family == EnDeviceFamily.Campden;

        public bool IsW2100Device() => Family == EnDeviceFamily.W2100;

        public bool IsWirelessDevice() => Family == EnDeviceFamily.Wireless;

        public bool IsMcCardDevice() => Family == EnDeviceFamily.McCard;

        public bool IsUsbMeDevice() => Family == EnDeviceFamily.UsbMe;

        public bool IsMea256Device() => Family == EnDeviceFamily.Mea256;
    }
}
