/*
 * Lists the USB devices that are present by querying every Win32_PnPEntity instance and keeping
 * only those whose PNPDeviceID begins with "USB".
 */
using System.Collections.Generic;
using System.Management;

namespace BLLCommon
{
    public static class USB
    {
        //当前连接的USB设备
        public static List<PnPEntityInfo> AllUsbDevices
        {
            get
            {
                List<PnPEntityInfo> devices = new List<PnPEntityInfo>();
                // Each read of the property runs a new WMI query, so every call returns a fresh
                // snapshot and none is cached.
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity").Get())
                {
                    string id = mo["PNPDeviceID"] as string;
                    // Devices without a PNPDeviceID are skipped. The prefix test is case-sensitive
                    // and also admits longer prefixes: "USB\VID_0421&PID_0661\0123" and
                    // "USBSTOR\..." are kept, but "HID\..." is not.
                    if (id == null || !id.StartsWith("USB"))
                    {
                        continue;
                    }
                    // "as string" yields null for a missing or non-string value, and that null
                    // replaces the empty-string default of the property.
                    devices.Add(new PnPEntityInfo
                    {
                        Name = mo["Name"] as string,
                        PNPDeviceID = id,
                        Status = mo["Status"] as string,
                        Description = mo["Description"] as string,
                        Service = mo["Service"] as string,
                        Manufacturer = mo["Manufacturer"] as string,
                        ClassGuid = mo["ClassGuid"] as string
                    });
                }
                return devices;
            }
        }
    }
}
