using System.Management;

namespace BLLCommon
{
    //监听即插即用设备的创建、删除、修改
    public class Det
    {
        public event EventArrivedEventHandler DeviceConnected;

        public Det()
        {
            ManagementEventWatcher watcher = new ManagementEventWatcher(
                "SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            watcher.EventArrived += (sender, e) => DeviceConnected?.Invoke(sender, e);
            watcher.Start();
        }
    }
}
