/*
 * Holds a device's configuration as plain integer properties, each 0 until set; nothing here
 * checks ranges or validates values.
 */
namespace ECMServer
{
    public class SettingData
    {
        public int CT1Type { get; set; }
        public int CT2Type { get; set; }
        public int CT1Range { get; set; }
        public int CT2Range { get; set; }
        public int PTType { get; set; }
        public int PTRange { get; set; }
        public int StorageInterval { get; set; }
        public int DeviceID { get; set; }
        public int FirmwareVersion { get; set; }
        public int SerialNumber { get; set; }
        public int PacketFrequency { get; set; }
        public int TriggerThreshold { get; set; }
    }
}
