/*
 * A Det starts a WMI watcher when constructed, and the watcher reports each creation, deletion or
 * change of a Win32_PnPEntity instance through DeviceConnected within about a second. The watcher
 * goes into a static list, so it stays referenced after the Det is gone.
 */
using System.Collections.Generic;
using System.Management;

namespace BLLCommon
{
    //监听即插即用设备的创建、删除、修改
    public class Det
    {
        //调用方只把Det放在局部变量里：监听器留在这里，服务运行期间一直有效
        static readonly List<ManagementEventWatcher> watchers = new List<ManagementEventWatcher>();

        public event EventArrivedEventHandler DeviceConnected;

        public Det()
        {
            ManagementEventWatcher watcher = new ManagementEventWatcher(
                "SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            // The lambda reads DeviceConnected when each event arrives, so handlers added after
            // construction still receive events.
            watcher.EventArrived += (sender, e) => DeviceConnected?.Invoke(sender, e);
            watcher.Start();
            watchers.Add(watcher);
        }
    }
}
