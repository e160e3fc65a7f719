/*
 * Holds one device's Win32_PnPEntity properties as strings. USB assigns Description, Manufacturer
 * and ClassGuid directly from WMI, so these can still be null despite their defaults, while
 * VendorID and ProductID stay empty.
 */
namespace BLLCommon
{
    //即插即用设备信息（Win32_PnPEntity）
    public class PnPEntityInfo
    {
        public string Name { get; set; }
        public string PNPDeviceID { get; set; }
        public string Status { get; set; }
        public string Description { get; set; } = string.Empty;
        public string Service { get; set; }
        public string Manufacturer { get; set; } = string.Empty;
        public string VendorID { get; set; } = string.Empty;
        public string ProductID { get; set; } = string.Empty;
        public string ClassGuid { get; set; } = string.Empty;
    }
}
