/*
 * Runs as a Windows service that reacts to phone connections and checks a server for push messages
 * every half hour. OnStart subscribes two handlers to device-connection events and starts the
 * half-hour timer. Every path first reads the install folder and local data folder from the
 * calreza uninstall registry key, adding Wow6432Node when GetOSBit reports 64. When a matching
 * device arrives, regEvent launches StartCalreza.exe unless CalrezaClient is already running, and
 * a removal kills StartCalreza; CreatXXX separately writes or deletes a device XML file.
 * checkShowMsg compares the server's message id and time with a local record, rewrites it and
 * launches PopupWindow.exe when the server has something newer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Diagnostics;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using Microsoft.Win32; //注册表操作
using System.Diagnostics.Eventing.Reader;
using System.IO;
using BLLCommon;
using System.Threading;
using System.Management;

namespace wp8svc
{
    public class CalrezaPhoneService : ServiceBase
    {
        /// <summary>
        /// The CreatXXX device handler overwrites this on every event, and CreatXXXML then writes
        /// it out; the handler never sets Service, Manufacturer, VendorID, ProductID or ClassGuid.
        /// </summary>
        public PnPEntityInfo device = new PnPEntityInfo();
        /// <summary>
        /// checkStartCalreza and GetPhonetype set this to true when any USB device uses the
        /// WUDFWpdMtp or WUDFRd service.
        /// </summary>
        bool isWPConnect;
        private System.ComponentModel.IContainer components;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(
          string lpszUsername, string lpszDomain, string lpszPassword,
          int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        /// <summary>
        /// Win32 INI reader used by IniReadValue; it copies at most size characters of the value
        /// into retVal, or def when the key is missing.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,
        int size, string filePath);

        private const int NORMAL_PRIORITY_CLASS = 0x20;
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        /// <summary>
        /// Field order and types follow the native STARTUPINFO layout, and cb must hold the struct
        /// size before it is passed to native code.
        /// </summary>
        private struct STARTUPINFO
        {
            public int cb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpReserved;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDesktop;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public HandleRef hStdInput;
            public HandleRef hStdOutput;
            public HandleRef hStdError;
        }

        public CalrezaPhoneService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// regEvent and CreatXXX each create their own Det and subscribe their own handler, so
        /// launching programs and keeping the device XML stay independent of each other.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            regEvent();//watch手机连接
            CreatXXX();//wudfrd wdfmtp

            //启动推送程序
            System.Timers.Timer t = new System.Timers.Timer(1800000);//实例化Timer类，
            // 1800000 ms is 30 minutes, so checkShowMsg runs on a thread-pool thread every half
            // hour; the first run comes 30 minutes after start, not immediately.
            t.Elapsed += new System.Timers.ElapsedEventHandler(checkShowMsg);//到达时间的时候执行事件；
            t.Start();//启动定时器
        }

        protected override void OnStop()
        {
        }


        //检查当前版本是否具有推送消息，该方法每隔半小时定时执行
        protected void checkShowMsg(object o, EventArgs e)
        {
            // Any failure, such as a missing registry key or value, an unreachable server or a
            // non-numeric id, is swallowed by the outer catch, so the next tick simply tries
            // again.
            try
            {
                string s = "SOFTWARE";
                // On a 64-bit OS the key becomes
                // SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\calreza;
                // otherwise the Wow6432Node part is left out.
                if (64 == CalrezaPhoneService.GetOSBit())
                {
                    s = s + "\\Wow6432Node";
                }
                s = s + "\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\calreza";
                RegistryKey installKey = Registry.LocalMachine.OpenSubKey(s);
                // Path is the install folder holding PopupWindow.exe and Version.ini; localAppData
                // is the root that holds CalrezaClient\Data.
                string path = installKey.GetValue("Path").ToString();
                string App_DIR = installKey.GetValue("localAppData").ToString();
                installKey.Close();
                string systemPath = Environment.GetEnvironmentVariable("windir");
                string XMLPath = App_DIR + @"\CalrezaClient\Data";
                // The push record holds one PushApp element with id, creattime, ispush and
                // IsConnectedWP8. CreatUnLockRecordXML writes it and GetPushAppList reads it back.
                string unCheckXMLPath = App_DIR + @"\CalrezaClient\Data\PushAppRecordXML.xml";
                string popPath = path + @"\PopupWindow.exe";
                string ini = path + @"\Version.ini";//读取当前版本号
                string url = null;
                PushAPPInfoObject p;

                // If reading the version, the feature files or the record fails, p becomes a new
                // empty object and the url falls back to the os=7 query with a fixed version.
                try
                {
                    // IniReadValue returns the empty string when Version.ini or its Info/Version
                    // entry is missing, so the query then ends in version=.
                    string currVersion = IniReadValue("Info", "Version", ini);//4.7.5
                    // os=8 is requested when either feature file contains the text true;
                    // otherwise, or when the WP8 feature file is absent, os=7 is requested.
                    if (File.Exists(App_DIR + @"\CalrezaClient\Data\ConnectedWP8Features.dat"))
                    {
                        StreamReader strReader = new StreamReader(App_DIR + @"\CalrezaClient\Data\ConnectedWP8Features.dat");
                        string str = strReader.ReadToEnd();
                        strReader.Close();
                        StreamReader strReader1 = new StreamReader(App_DIR + @"\CalrezaClient\Data\ConnectedWP81Features.dat");
                        string str1 = strReader1.ReadToEnd();
                        strReader1.Close();
                        if (str.Contains("true") || str1.Contains("true"))
                        {
                            url = "http://pc.vendor.example/api/getpushmessage.php?action=getpushid&os=8&version=" + currVersion;
                        }
                        else
                        {
                            url = "http://pc.vendor.example/api/getpushmessage.php?action=getpushid&os=7&version=" + currVersion;
                        }
                    }
                    else
                    {
                        url = "http://pc.vendor.example/api/getpushmessage.php?action=getpushid&os=7&version=" + currVersion;
                    }
                    // Only the first PushApp element is used. When the record file is missing,
                    // GetPushAppList returns an empty list, so [0] throws and control drops to the
                    // catch below.
                    p = GetPushAppList(unCheckXMLPath)[0];
                    //获取推送信息
                }
                catch
                {
                    // The branch below is chosen by File.Exists on the record, not by whether p
                    // was loaded; if the file exists, this fallback p's ispush decides whether
                    // anything happens.
                    p = new PushAPPInfoObject();
                    url = "http://pc.vendor.example/api/getpushmessage.php?action=getpushid&os=7&version=4.8.1";
                }

                // If the record exists, the server values are compared with the stored ones. If it
                // is absent, this is a first run: the record is created and the popup starts
                // unless the server reports nothing.
                if (File.Exists(unCheckXMLPath))
                {
                    // ispush must be exactly the string True, as CreatUnLockRecordXML writes it;
                    // any other value turns the popup off for this run.
                    if ("True".Equals(p.ispush))
                    {
                        // GetXmlData fetches the url and ParseEntity maps the reply to
                        // AppInfoEntity, whose TimeNum and AppNum hold the server's timestamp and
                        // message id as strings.
                        AppInfoEntity a1 = DAL.DALHelper.ParseEntity<AppInfoEntity>(DAL.DALHelper.GetXmlData(url));//从服务器获取推送的消息id及时间戳
                        // When the timestamps are the same, the id alone decides, and an equal id
                        // means this message has already been handled.
                        if (a1.TimeNum.Equals(p.Time))
                        {
                            if (a1.AppNum.Equals(p.ID))
                            {
                                return;
                            }
                            else
                            {
                                // Ids are compared as Int32, so a value that is not a whole number
                                // in range throws and the outer catch ends the run. For example,
                                // server 12 against stored 9 goes on, while server 9 against
                                // stored 12 returns.
                                int serverid = Convert.ToInt32(a1.AppNum);//2.4.6
                                int currentid = Convert.ToInt32(p.ID);//2.4.5.1
                                if (serverid < currentid)
                                {
                                    return;
                                }
                                else
                                {
                                    // The record is deleted and rewritten with the new id but the
                                    // stored time before the popup starts, so the next tick sees
                                    // equal values and stops.
                                    File.Delete(unCheckXMLPath);
                                    p.ID = a1.AppNum;
                                    CreatUnLockRecordXML(unCheckXMLPath, p);
                                    // Interop.CreateProcess is given the popup executable and the
                                    // windir path.
                                    Interop.CreateProcess(popPath, systemPath);
                                    return;
                                }

                            }

                        }
                        else
                        {
                            // A server reply of 0 for both time and id means there is no message
                            // to show.
                            if ("0".Equals(a1.TimeNum) && "0".Equals(a1.AppNum))
                            {
                                return;
                            }
                            else
                            {
                                // Here the times differ. A server time below the stored one is
                                // ignored; any later time replaces both time and id and shows the
                                // popup. For example, stored 100 with server 150 shows the popup,
                                // while server 90 returns.
                                int servertime = Convert.ToInt32(a1.TimeNum);
                                int currenttime = Convert.ToInt32(p.Time);
                                if (servertime < currenttime)
                                {
                                    return;
                                }
                                else {
                                    File.Delete(unCheckXMLPath);
                                    p.Time = a1.TimeNum;
                                    p.ID = a1.AppNum;
                                    CreatUnLockRecordXML(unCheckXMLPath, p);
                                    Interop.CreateProcess(popPath, systemPath);
                                    return;
                                }
                            }
                        }

                    }
                    else
                    {
                        return;
                    }

                }
                else
                {
                    // On a first run the record is filled with the server's current time and id,
                    // IsConnectedWP8 False and ispush True, so later ticks only show the popup for
                    // newer values.
                    AppInfoEntity a2 = DAL.DALHelper.ParseEntity<AppInfoEntity>(DAL.DALHelper.GetXmlData(url));//从服务器获取推送的消息id及时间戳
                    PushAPPInfoObject p1 = new PushAPPInfoObject();
                    p1.IsConnectedWP8 = "False";
                    p1.ispush = "True";
                    p1.Time = a2.TimeNum;
                    p1.ID = a2.AppNum;
                    // The data folder is created if it is missing; if it still does not exist, the
                    // run ends without writing a record.
                    if (!System.IO.Directory.Exists(XMLPath))
                    {
                        System.IO.Directory.CreateDirectory(XMLPath);
                        if (!System.IO.Directory.Exists(XMLPath))
                        {
                            return;
                        }
                    }
                    CreatUnLockRecordXML(unCheckXMLPath, p1);
                    // CreatUnLockRecordXML swallows its own errors, so this existence check is the
                    // only sign that the record was saved before the popup starts.
                    if (File.Exists(unCheckXMLPath))
                    {
                        // Even on a first run, a 0/0 reply means there is nothing to show,
                        // although the record has already been written.
                        if ("0".Equals(a2.TimeNum) && "0".Equals(a2.AppNum))
                        {
                            return;
                        }
                        else
                        {
                            Interop.CreateProcess(popPath, systemPath);
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                }
            }
            catch
            {
            }

        }

        //生成xxx
        public void CreatXXX()
        {
            // These paths are worked out once, when the handler is subscribed, and the lambda
            // keeps using them for the life of the service.
            string s = "SOFTWARE";
            if (64 == CalrezaPhoneService.GetOSBit())
            {
                s = s + "\\Wow6432Node";
            }
            s = s + "\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\calreza";
            RegistryKey installKey = Registry.LocalMachine.OpenSubKey(s);
            var path = installKey.GetValue("Path").ToString();
            string App_DIR = installKey.GetValue("localAppData").ToString();
            installKey.Close();
            string systemPath = Environment.GetEnvironmentVariable("windir");
            string XMLPath = App_DIR + @"\CalrezaClient\Data";
            string xapPath = App_DIR + @"\CalrezaClient\Data\XMLXXX.xml";
            string xapPath1 = App_DIR + @"\CalrezaClient\Data\XMLXXX1.xml";
            string xapPath2 = App_DIR + @"\CalrezaClient\Data\XMLXXX2.xml";
            string xapPath3 = App_DIR + @"\CalrezaClient\Data\XMLXXX3.xml";
            string xapPath4 = App_DIR + @"\CalrezaClient\Data\XMLXXX4.xml";
            string xapPath5 = App_DIR + @"\CalrezaClient\Data\XMLXXX5.xml";
            // The handler captures xapPath, xapPath3 and the service's shared device field.
            Det d = new Det();
            d.DeviceConnected += new EventArrivedEventHandler(
                            (sender, r) =>
                            {
                                try
                                {
                                    // The MOF text of the event names its event class, which is
                                    // how creation, deletion and modification events are told
                                    // apart below.
                                    string eventText = r.NewEvent.GetText(TextFormat.Mof);
                                    // TargetInstance is the device the event refers to. Its Name,
                                    // PNPDeviceID, Status and Description overwrite the shared
                                    // device field before any filtering, even for devices that
                                    // don't match.
                                    ManagementBaseObject instance = r.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;
                                    device.Name = (string)instance.Properties["Name"].Value;
                                    device.PNPDeviceID = (string)instance.Properties["PNPDeviceID"].Value;
                                    device.Status = (string)instance.Properties["Status"].Value;
                                    device.Description = (string)instance.Properties["Description"].Value;
                                    // Modification events are skipped entirely; the substring also
                                    // matches __InstanceModificationEvent.
                                    if (!eventText.Contains("__InstanceModificationEven"))
                                    {
                                        if (eventText.Contains("__InstanceDeletionEvent"))
                                        {
                                            // When a matching device is removed, XMLXXX.xml is
                                            // deleted; if the check or the delete throws, an empty
                                            // XMLXXX3.xml is created instead.
                                            if (NewWPConnect(eventText))
                                            {
                                                try
                                                {//删除
                                                    if (File.Exists(xapPath))
                                                    {
                                                        File.Delete(xapPath);
                                                    }
                                                }
                                                catch
                                                {
                                                    File.Create(xapPath3).Close();
                                                }
                                            }
                                        }
                                        // When a matching device arrives, XMLXXX.xml is written
                                        // from the device field, replacing any earlier file.
                                        if (eventText.Contains("__InstanceCreationEvent"))
                                        {
                                            if (NewWPConnect(eventText))
                                            {//创建
                                                CreatXXXML(xapPath, device);
                                            }
                                        }
                                    }
                                }
                                catch { }
                                return;
                            });//监听wp的插拔，只创建，具有识别前一状态能力
        }

        //监听手机连接，识别新旧手机，引诱进程启动
        public static bool NewWPConnect(string eventText)
        {
            // Matches when the event text contains any of three vendor-id substrings; null or
            // empty text never matches.
            if (!string.IsNullOrEmpty(eventText))
            {
                if (eventText.Contains("VID_045E") || eventText.Contains("VID_0421") || eventText.Contains("VID_0BB4"))
                {
                    return true;
                }
            }
            return false;
        }


        //创建xxx.xml
        protected static void CreatXXXML(string path, PnPEntityInfo p)
        {
            // If any step fails, for example when a member converted with ToString is null, the
            // file is not written and the error is ignored.
            try
            {
                XmlDocument myXmlDoc = new XmlDocument();

                //创建第一个""
                XmlDeclaration xmldec = myXmlDoc.CreateXmlDeclaration("1.0", "GB2312", null);
                // The declaration names GB2312, and Save writes the file in that encoding.
                myXmlDoc.AppendChild(xmldec);

                //创建<PnPEntityInfos>
                //<?xml version="1.0" encoding="gb2312"?>
                //<PnPEntityInfos><PnPEntityInfo><Name>XX</Name><Status>xx</Status></PnPEntityInfo></PnPEntityInfos>
                XmlElement root = myXmlDoc.CreateElement("PnPEntityInfos");
                myXmlDoc.AppendChild(root);

                //创建<PnPEntityInfo>
                XmlElement xe1 = myXmlDoc.CreateElement("PnPEntityInfo");

                XmlElement xt0 = myXmlDoc.CreateElement("ClassGuid");
                XmlElement xt1 = myXmlDoc.CreateElement("PNPDeviceID");
                XmlElement xt2 = myXmlDoc.CreateElement("Name");
                XmlElement xt3 = myXmlDoc.CreateElement("Status");
                XmlElement xt4 = myXmlDoc.CreateElement("Service");
                XmlElement xt5 = myXmlDoc.CreateElement("Description");
                XmlElement xt6 = myXmlDoc.CreateElement("Manufacturer");
                XmlElement xt7 = myXmlDoc.CreateElement("VendorID");
                XmlElement xt8 = myXmlDoc.CreateElement("ProductID");

                xt2.InnerText = p.Name;
                xt3.InnerText = p.Status;
                xt1.InnerText = p.PNPDeviceID;
                xt4.InnerText = p.Service;
                xt5.InnerText = p.Description.ToString();
                xt6.InnerText = p.Manufacturer.ToString();
                xt7.InnerText = p.VendorID.ToString();
                xt8.InnerText = p.ProductID.ToString();
                xt0.InnerText = p.ClassGuid.ToString();

                // Children are appended as PNPDeviceID, ClassGuid, Name, Status, Service,
                // Description, Manufacturer, VendorID, ProductID, which is not the order they were
                // created in; anything reading them by position sees this order.
                xe1.AppendChild(xt1);//添加到<PnPEntityInfo>节点中 
                xe1.AppendChild(xt0);
                xe1.AppendChild(xt2);
                xe1.AppendChild(xt3);
                xe1.AppendChild(xt4);
                xe1.AppendChild(xt5);
                xe1.AppendChild(xt6);
                xe1.AppendChild(xt7);
                xe1.AppendChild(xt8);

                root.AppendChild(xe1);

                // Save replaces any existing file at path.
                myXmlDoc.Save(path);
            }
            catch { }
        }
        //创建推送记录xml
        protected static void CreatUnLockRecordXML(string path, PushAPPInfoObject p)
        {
            // Builds a PushApps document with one entry; errors are swallowed, so callers check
            // File.Exists to learn whether it was saved.
            try
            {
                XmlDocument doc = new XmlDocument();

                //创建第一个""
                XmlDeclaration xmldec = doc.CreateXmlDeclaration("1.0", "GB2312", null);
                doc.AppendChild(xmldec);

                //创建<PushApps>
                XmlElement root = doc.CreateElement("PushApps");
                doc.AppendChild(root);

                //创建<PushApp>
                XmlElement xe1 = doc.CreateElement("PushApp");

                XmlElement xt2 = doc.CreateElement("id");
                XmlElement xt3 = doc.CreateElement("creattime");
                XmlElement xt4 = doc.CreateElement("ispush");
                XmlElement xt5 = doc.CreateElement("IsConnectedWP8");



                xt3.InnerText = p.Time;
                xt4.InnerText = p.ispush;
                xt2.InnerText = p.ID;
                xt5.InnerText = p.IsConnectedWP8;

                // The child order id, creattime, ispush, IsConnectedWP8 must stay in step with
                // GetPushAppList, which reads the children by index 0 to 3.
                xe1.AppendChild(xt2);//添加到<PushApp>节点中 
                xe1.AppendChild(xt3);
                xe1.AppendChild(xt4);
                xe1.AppendChild(xt5);

                root.AppendChild(xe1);

                doc.Save(path);
            }
            catch { }


        }
        /// <summary>
        /// Reads every PushApp element under the PushApps root into a list. On any error, such as a
        /// missing file, no root or fewer than four children, it returns the entries read so far,
        /// which may be none.
        /// </summary>
        protected static List<PushAPPInfoObject> GetPushAppList(string path)
        {
            List<PushAPPInfoObject> pushAppList = new List<PushAPPInfoObject>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                XmlNode xn = xmlDoc.SelectSingleNode("PushApps");
                XmlNodeList xnl = xn.ChildNodes;
                foreach (XmlNode xn1 in xnl)
                {
                    PushAPPInfoObject app = new PushAPPInfoObject();
                    XmlElement xe = (XmlElement)xn1;
                    XmlNodeList xnl0 = xe.ChildNodes;
                    // Values are taken by child position, not by element name.
                    app.ID = xnl0[0].InnerText;
                    app.Time = xnl0[1].InnerText;
                    app.ispush = xnl0[2].InnerText;
                    app.IsConnectedWP8 = xnl0[3].InnerText;
                    pushAppList.Add(app);
                }
                return pushAppList;

            }
            catch
            {
                return pushAppList;
            }

        }

        //启动StartCalreza.exe
        protected void getWebInfo(object o, EventArgs e)
        {
            // Starts StartCalreza.exe from the install folder read from the calreza uninstall key
            // and passes windir, as the other launches do; exceptions reach the caller.
            string s = "SOFTWARE";
            if (64 == CalrezaPhoneService.GetOSBit())
            {
                s = s + "\\Wow6432Node";
            }
            s = s + "\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\calreza";
            RegistryKey installKey = Registry.LocalMachine.OpenSubKey(s);
            var path = installKey.GetValue("Path").ToString();
            string systemPath = Environment.GetEnvironmentVariable("windir");
            Interop.CreateProcess(path + @"\StartCalreza.exe", systemPath);
        }

        //监听手机连接
        protected void regEvent()
        {
            // Only the subscription is inside this try; an exception thrown later inside the
            // handler is not caught here.
            try
            {//监听usb插拔事件,杀掉StartXapcn进程
                Det d = new Det();
                d.DeviceConnected += new EventArrivedEventHandler(
                                (sender, r) =>
                                {
                                    string eventText = r.NewEvent.GetText(TextFormat.Mof);
                                    // Any device removal, matching or not, ends every StartCalreza
                                    // process through checkStartCalreza.
                                    if (eventText.Contains("__InstanceDeletionEvent"))
                                    {//设备移除时结束StartXapcn进程
                                        checkStartCalreza();
                                    }
                                    if (eventText.Contains("__InstanceCreationEvent"))
                                    {
                                        // On arrival, nothing is launched while a CalrezaClient
                                        // process is already running.
                                        if (checkCalreza())
                                        {
                                            return;
                                        }
                                        // Uses the same vendor-id test as NewWPConnect, written
                                        // inline; a match launches StartCalreza.exe from the
                                        // install folder.
                                        if (eventText.Contains("VID_045E") || eventText.Contains("VID_0421") || eventText.Contains("VID_0BB4"))
                                        {
                                            string s = "SOFTWARE";
                                            if (64 == CalrezaPhoneService.GetOSBit())
                                            {
                                                s = s + "\\Wow6432Node";
                                            }
                                            s = s + "\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\calreza";
                                            RegistryKey installKey = Registry.LocalMachine.OpenSubKey(s);
                                            var path = installKey.GetValue("Path").ToString();
                                            installKey.Close();
                                            string systemPath = Environment.GetEnvironmentVariable("windir");
                                            Interop.CreateProcess(path + @"\StartCalreza.exe", systemPath);
                                        }
                                    }
                                });//监听wp的插拔，只创建，具有识别前一状态能力
            }
            catch
            {
            }
        }

        //获取wp连接状态
        public bool checkStartCalreza()
        {
            // First updates isWPConnect from the USB device list, then kills every StartCalreza
            // process. The return value only says whether such a process was found, not whether a
            // phone is connected.
            isWPConnect = false;
            foreach (var p in USB.AllUsbDevices)
            {
                if (null != p)
                {
                    if ("WUDFWpdMtp".Equals(p.Service) || "WUDFRd".Equals(p.Service))
                    {
                        isWPConnect = true;
                    }
                }
            }

            bool bo = false;
            foreach (Process thisProc in Process.GetProcessesByName("StartCalreza"))
            {
                thisProc.Kill();//强制关闭进程
                thisProc.Dispose();
                bo = true;
            }
            return bo;
        }
        public bool checkCalreza()
        {
            // Returns true when at least one CalrezaClient process exists; the Process objects are
            // only disposed and the processes keep running.
            bool bo = false;
            foreach (Process thisProc in Process.GetProcessesByName("CalrezaClient"))
            {
                thisProc.Dispose();
                bo = true;
            }
            return bo;
        }

        //操作系统位数
        public static int GetOSBit()
        {
            // Queries AddressWidth of each Win32_Processor through WMI on the local machine, and
            // with several processors the last value wins. Any failure, or no processor returned
            // so that int.Parse gets an empty string, gives 32.
            try
            {
                string str = string.Empty;
                ConnectionOptions coOption = new ConnectionOptions();
                ManagementScope ms = new ManagementScope("\\\\localhost", coOption);
                ObjectQuery oq = new ObjectQuery("select AddressWidth from Win32_Processor");//此方式可兼容xp等系统
                ManagementObjectSearcher query1 = new ManagementObjectSearcher(ms, oq);
                foreach (ManagementObject mo in query1.Get())
                {
                    str = mo["AddressWidth"].ToString();
                }
                return int.Parse(str);
            }
            catch
            {
                return 32;
            }
        }

        public bool GetPhonetype()
        {
            // Does the same device scan as checkStartCalreza but returns the result: true if any
            // non-null device uses WUDFWpdMtp or WUDFRd.
            bool b = false;
            foreach (var p in USB.AllUsbDevices)
            {
                if (null != p)
                {
                    if ("WUDFWpdMtp".Equals(p.Service) || "WUDFRd".Equals(p.Service))
                    {
                        b = true;
                        isWPConnect = true;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// 读取指定Ini文件里指定section的Key值
        /// </summary>
        /// <param name="section">段落,即 [appname]</param>
        /// <param name="key">键名</param>
        /// <param name="filepath"></param>
        public static string IniReadValue(string Section, string Key, string filepath)
        {
            // The buffer holds 255 characters, so longer values come back cut short; a missing
            // file or key gives the empty default.
            StringBuilder sb = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", sb, 255, filepath);
            return sb.ToString();
        }// 指定读取Ini文件里指定section的Key值
        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "CalrezaPhoneService";
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// Follows the Win32 PROCESS_INFORMATION layout: the handles and ids of a created process and
    /// its main thread.
    /// </summary>
    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }


    /// <summary>
    /// The explicit values 1 and 2 match the native token type enumeration.
    /// </summary>
    internal enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation = 2
    }

    /// <summary>
    /// The implicit values 0 to 3 must match the native enumeration, so the members must not be
    /// reordered.
    /// </summary>
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    internal struct TOKEN_MANDATORY_LABEL
    {
        public SID_AND_ATTRIBUTES Label;
    }

    /// <summary>
    /// Sid points to unmanaged memory; Attributes holds the native flag bits.
    /// </summary>
    internal struct SID_AND_ATTRIBUTES
    {
        public IntPtr Sid;
        public uint Attributes;
    }
}
