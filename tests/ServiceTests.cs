/*
 * Drives the phone service end to end. A class fixture lays out a machine under the temp folder
 * with registry values, install and data folders, a local push server and a devices folder, then
 * starts the service once. Each test resets processes, data files and messages. It then plugs or
 * removes devices by writing or deleting files, or writes server messages and runs the check
 * directly. Finally it watches which programs run and what records appear. Waits are polled,
 * because device changes are noticed only about once a second.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using BLLCommon;
using Microsoft.Win32;
using Xunit;

namespace wp8svc.Tests
{
    /// <summary>
    /// This subclass reaches the service's protected members. Start runs OnStart with no arguments,
    /// Check calls checkShowMsg with a null sender, and Record writes a push record with
    /// IsConnectedWP8 set to "False".
    /// </summary>
    public class TestService : CalrezaPhoneService
    {
        public void Start() => OnStart(new string[0]);

        public void Check() => checkShowMsg(null, EventArgs.Empty);

        public static void Record(string path, string id, string time, string ispush) =>
            CreatUnLockRecordXML(path, new PushAPPInfoObject { ID = id, Time = time, ispush = ispush, IsConnectedWP8 = "False" });
    }

    // A machine with the client installed (registry values, install and data folders), the push
    // server's stand-in, and the service started as mono-service starts it: through OnStart.
    public class Machine : IDisposable
    {
        /// <summary>
        /// A fresh Guid makes each run's root folder unique, and Dispose deletes it with everything
        /// below.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "wp8svc-" + Guid.NewGuid().ToString("N"));
        public readonly string Install, Data, Devices, Messages;
        public readonly TestService Service = new TestService();

        /// <summary>
        /// Everything is laid out first and Service.Start comes last, so all files, registry
        /// values, variables and the server exist before the service starts.
        /// </summary>
        public Machine()
        {
            Install = Folder("install");
            Data = Folder("data/CalrezaClient/Data");
            Devices = Folder("devices");
            Messages = Path.Combine(Root, "messages.txt");
            // An empty messages file makes the push server answer AppNum 0 and TimeNum 0.
            File.WriteAllText(Messages, "");
            // The programs are copied from the test's working directory, and the tests count their
            // processes by name.
            File.Copy("StartCalreza.exe", Path.Combine(Install, "StartCalreza.exe"));
            File.Copy("PopupWindow.exe", Path.Combine(Install, "PopupWindow.exe"));
            File.WriteAllText(Path.Combine(Install, "Version.ini"), "[Info]\r\nVersion=4.9.0\r\n");
            // Mono keeps its registry in this folder, so the Registry writes below stay inside
            // Root.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder("registry"));
            // Win32_PnPEntity queries and watchers read devices from this folder, one file per
            // device.
            Environment.SetEnvironmentVariable("WMI_PNP_DEVICES", Devices);
            // The proxy sends HTTP requests to the push server started below, so the port must
            // match the one passed to its Main.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:18931");
            // When GetOSBit answers 64, the uninstall key goes under Wow6432Node. Path names the
            // install folder, and localAppData names Root/data, whose CalrezaClient/Data subfolder
            // is Data.
            string key = (CalrezaPhoneService.GetOSBit() == 64 ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\Microsoft\Windows\CurrentVersion\Uninstall\calreza";
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue("Path", Install);
                k.SetValue("localAppData", Path.Combine(Root, "data"));
            }
            // Main loops forever, so it runs on a background thread that does not keep the test
            // process alive.
            new Thread(() => PushServer.Program.Main(new[] { "18931", Messages })) { IsBackground = true }.Start();
            Service.Start();
        }

        /// <summary>
        /// Creates the folder and its parents under Root when needed and returns its full path. An
        /// existing folder is simply reused.
        /// </summary>
        public string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

        /// <summary>
        /// Leftover processes are killed before Root and the programs in Install are deleted.
        /// </summary>
        public void Dispose()
        {
            ServiceTests.Kill();
            Directory.Delete(Root, true);
        }
    }

    public class ServiceTests : IClassFixture<Machine>
    {
        readonly Machine m;
        readonly string record, phoneRecord;

        /// <summary>
        /// xUnit builds a new ServiceTests for each test but shares one Machine. The constructor
        /// therefore kills the three programs, empties the data folder and clears the messages. The
        /// devices folder is not cleared, so each test deletes its own device files.
        /// </summary>
        public ServiceTests(Machine machine)
        {
            m = machine;
            record = Path.Combine(m.Data, "PushAppRecordXML.xml");
            phoneRecord = Path.Combine(m.Data, "XMLXXX.xml");
            Kill();
            foreach (string file in Directory.GetFiles(m.Data))
            {
                File.Delete(file);
            }
            File.WriteAllText(m.Messages, "");
        }

        internal static void Kill()
        {
            // WaitForExit makes sure later process counts no longer include the killed process.
            foreach (Process p in new[] { "StartCalreza", "PopupWindow", "CalrezaClient" }.SelectMany(Process.GetProcessesByName))
            {
                p.Kill();
                p.WaitForExit();
            }
        }

        static int Running(string name) => Process.GetProcessesByName(name).Length;

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 seconds, then returns one last check, so a
        /// success right at the end still counts.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// A Guid file name keeps each plugged device distinct. Each device is one Property=Value
        /// per line, and deleting the file unplugs the device.
        /// </summary>
        static string Plug(string devices, string id, string service)
        {
            string file = Path.Combine(devices, Guid.NewGuid().ToString("N"));
            File.WriteAllText(file, "PNPDeviceID=" + id + "\nName=Phone " + id + "\nDescription=Windows Phone\nStatus=OK\nService=" + service + "\n");
            return file;
        }

        [Fact]
        public void RunsUnderMonoServiceAndStartsTheStarterUntilStopped()
        {
            string devices = m.Folder("service-devices");
            string lockFile = Path.Combine(m.Root, "lock");
            var info = new ProcessStartInfo("mono-service", "--debug -l:" + lockFile + " wp8svc.exe") { UseShellExecute = false };
            info.EnvironmentVariables["WMI_PNP_DEVICES"] = devices;
            using (Process service = Process.Start(info))
            {
                Assert.True(WaitFor(() => File.Exists(lockFile)));
                Thread.Sleep(2000);
                Plug(devices, @"USB\VID_045E&PID_04EC\1", "WUDFRd");
                Assert.True(WaitFor(() => Running("StartCalreza") == 1));
                Assert.False(service.HasExited);
                Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                Assert.True(service.WaitForExit(10000));
            }
        }

        [Fact]
        public void PhonePluggedStartsTheStarterAndIsRecorded_UnpluggedStopsItAndDropsTheRecord()
        {
            string phone = Plug(m.Devices, @"USB\VID_0421&PID_0661\0123", "WUDFWpdMtp");
            Assert.True(WaitFor(() => Running("StartCalreza") == 1 && File.Exists(phoneRecord)));
            XElement info = XDocument.Load(phoneRecord).Root.Element("PnPEntityInfo");
            Assert.Equal(@"USB\VID_0421&PID_0661\0123", info.Element("PNPDeviceID").Value);
            Assert.Equal(@"Phone USB\VID_0421&PID_0661\0123", info.Element("Name").Value);
            Assert.Equal("OK", info.Element("Status").Value);
            Assert.Equal("Windows Phone", info.Element("Description").Value);
            Assert.True(m.Service.GetPhonetype());

            File.Delete(phone);
            Assert.True(WaitFor(() => Running("StartCalreza") == 0 && !File.Exists(phoneRecord)));
            Assert.False(m.Service.GetPhonetype());
        }

        [Fact]
        public void OtherVendorsDeviceStartsAndRecordsNothing()
        {
            string device = Plug(m.Devices, @"USB\VID_1234&PID_0001\7", "HidUsb");
            Thread.Sleep(2500);
            Assert.Equal(0, Running("StartCalreza"));
            Assert.False(File.Exists(phoneRecord));
            Assert.False(m.Service.GetPhonetype());
            File.Delete(device);
            Thread.Sleep(2500);
        }

        [Fact]
        public void WhileTheClientRunsAPhoneStartsNoStarter()
        {
            Process.Start(new ProcessStartInfo(Path.GetFullPath("CalrezaClient")) { UseShellExecute = false });
            string phone = Plug(m.Devices, @"USB\VID_0BB4&PID_0C01\5", "WUDFRd");
            Assert.True(WaitFor(() => File.Exists(phoneRecord)));
            Thread.Sleep(2500);
            Assert.Equal(0, Running("StartCalreza"));
            Assert.True(m.Service.GetPhonetype());
            File.Delete(phone);
            Assert.True(WaitFor(() => !File.Exists(phoneRecord)));
        }

        void Message(string line) => File.AppendAllText(m.Messages, line + "\n");

        /// <summary>
        /// Returns how many PopupWindow processes one check added. The 300 ms pause gives a newly
        /// started process time to appear.
        /// </summary>
        int CheckShows()
        {
            int before = Running("PopupWindow");
            m.Service.Check();
            Thread.Sleep(300);
            return Running("PopupWindow") - before;
        }

        string Recorded(string element) => XDocument.Load(record).Root.Element("PushApp").Element(element).Value;

        [Fact]
        public void FirstCheckRecordsTheServersMessageAndShowsIt_OnceOnly()
        {
            Assert.Equal(0, CheckShows());
            Assert.Equal("0", Recorded("id"));

            File.Delete(record);
            Message("7 4.8.1 5 1000");
            Assert.Equal(1, CheckShows());
            Assert.Equal("5", Recorded("id"));
            Assert.Equal("1000", Recorded("creattime"));
            Assert.Equal("True", Recorded("ispush"));
            Assert.Equal(0, CheckShows());
        }

        [Fact]
        public void NewerMessageForTheInstalledVersionIsShown_OlderOrNoneIsNot()
        {
            TestService.Record(record, "5", "1000", "True");
            Message("7 4.9.0 4 1000");
            Assert.Equal(0, CheckShows());
            Message("7 4.9.0 6 1000");
            Assert.Equal(1, CheckShows());
            Assert.Equal("6", Recorded("id"));
            Message("7 4.9.0 9 900");
            Assert.Equal(0, CheckShows());
            Message("7 4.9.0 7 2000");
            Assert.Equal(1, CheckShows());
            Assert.Equal("2000", Recorded("creattime"));
            File.WriteAllText(m.Messages, "");
            Assert.Equal(0, CheckShows());
            Assert.Equal("7", Recorded("id"));
        }

        [Fact]
        public void RecordNotPushedShowsNothing()
        {
            TestService.Record(record, "5", "1000", "False");
            Message("7 4.9.0 6 2000");
            Assert.Equal(0, CheckShows());
        }

        [Fact]
        public void AsksForOs8WhenAConnectedFeaturesFileHoldsTrue()
        {
            TestService.Record(record, "5", "1000", "True");
            File.WriteAllText(Path.Combine(m.Data, "ConnectedWP8Features.dat"), "false");
            File.WriteAllText(Path.Combine(m.Data, "ConnectedWP81Features.dat"), "true");
            Message("8 4.9.0 6 2000");
            Assert.Equal(1, CheckShows());

            File.WriteAllText(Path.Combine(m.Data, "ConnectedWP81Features.dat"), "false");
            Message("7 4.9.0 7 3000");
            Assert.Equal(1, CheckShows());
        }
    }
}
