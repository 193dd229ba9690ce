using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HardwareDiag.Tests
{
    public class MainFormTests
    {
        // ────────────────────────────────────────────────────────────────
        // Helpers: the form's controls, found as a user sees them
        // ────────────────────────────────────────────────────────────────
        internal static T Find<T>(Control root, string textStart) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                // Every string starts with "", so an empty textStart returns the first control of
                // type T, searched depth-first in Controls order.
                if (c is T && c.Text.StartsWith(textStart)) return (T)c;
                T inner = Find<T>(c, textStart);
                if (inner != null) return inner;
            }
            return null;
        }

        // Host folder with wmi.xml (root\cimv2 and root\wmi instances) and events.xml,
        // then a run as the user starts it; returns the window's report text
        internal static string Run(string cimv2, string wmi = "", string events = "")
        {
            // A fresh folder per call keeps runs from reading each other's host data.
            string dir = Path.Combine(Path.GetTempPath(), "hwdiag-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "wmi.xml"),
                @"<wmi><namespace name='root\cimv2'>" + cimv2 + @"</namespace><namespace name='root\wmi'>" + wmi + "</namespace></wmi>");
            File.WriteAllText(Path.Combine(dir, "events.xml"), "<Events>" + events + "</Events>");
            // HostFolder.PathOf reads this variable on each call, so it must be set before the run
            // starts. It stays set after Run returns until the next call overwrites it.
            Environment.SetEnvironmentVariable("HARDWAREDIAG_HOST", dir);
            try
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    Button run = Find<Button>(form, "▶");
                    run.PerformClick();
                    Stopwatch sw = Stopwatch.StartNew();
                    // The run counts as finished once ▶ is enabled again. DoEvents pumps the
                    // form's messages so it can progress. After one minute the loop gives up so
                    // the assertion fails instead of hanging.
                    while (!run.Enabled && sw.Elapsed < TimeSpan.FromMinutes(1))
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    Assert.True(run.Enabled, "the run did not end");
                    return Find<RichTextBox>(form, "").Text;
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        // ────────────────────────────────────────────────────────────────
        // Start
        // ────────────────────────────────────────────────────────────────
        [Fact]
        public void NewWindow_ShowsWelcome_RunEnabled_SaveDisabled()
        {
            using (var form = new MainForm())
            {
                form.Show();
                // Lets the shown form process pending messages before its text is read.
                Application.DoEvents();
                Assert.Contains("КАК ПОЛЬЗОВАТЬСЯ", Find<RichTextBox>(form, "").Text);
                Assert.True(Find<Button>(form, "▶").Enabled);
                Assert.False(Find<Button>(form, "💾").Enabled);
            }
        }

        // ────────────────────────────────────────────────────────────────
        // Sections 1–6 (WMI)
        // ────────────────────────────────────────────────────────────────
        [Fact]
        public void Gpu_Code43And28Critical_Code0Ok()
        {
            string text = Run("<Win32_VideoController Name='A' ConfigManagerErrorCode='43' />" +
                              "<Win32_VideoController Name='B' ConfigManagerErrorCode='28' />" +
                              "<Win32_VideoController Name='C' ConfigManagerErrorCode='0' />");
            Assert.Contains("✗  Статус: CRITICAL: Windows отключила устройство (код 43)", text);
            Assert.Contains("✗  Статус: Драйверы не установлены [код 28]", text);
            Assert.Contains("✓  Статус: Работает нормально [код 0]", text);
        }

        [Fact]
        public void ThermalZone_96Critical_OutOfRangeLeftOut()
        {
            // CurrentTemperature is in tenths of a kelvin: 3692 is about 96 °C, 5000 about 227 °C,
            // which the report must leave out.
            string text = Run("", "<MSAcpi_ThermalZoneTemperature InstanceName='TZ1' CurrentTemperature='3692' />" +
                                  "<MSAcpi_ThermalZoneTemperature InstanceName='TZ2' CurrentTemperature='5000' />");
            Assert.Contains("✗  Температура (TZ1): 96.0°C — КРИТИЧЕСКИ ВЫСОКАЯ", text);
            Assert.DoesNotContain("TZ2", text);
        }

        [Fact]
        public void Ram_90PercentUsed_Warns()
        {
            // 900 of 1000 used is exactly 90%, and the boundary itself must warn.
            string text = Run("<Win32_OperatingSystem TotalVisibleMemorySize='1000' FreePhysicalMemory='100' />");
            Assert.Contains("⚠  Использование RAM >= 90%", text);
        }

        [Fact]
        public void Bios_OlderThanFiveYears_Hint()
        {
            // The WMI datetime format is yyyymmddHHMMSS.mmmmmm+UUU. The age is judged against the
            // current date.
            string text = Run("<Win32_BIOS ReleaseDate='20150101000000.000000+000' />");
            Assert.Contains("BIOS устарел", text);
        }

        [Fact]
        public void Disks_LettersThroughAssociations_SmartFailureCritical()
        {
            string text = Run(
                @"<Win32_DiskDrive Model='SSD' DeviceID='\\.\PHYSICALDRIVE0' Size='0' />" +
                @"<Win32_DiskDrive Model='HDD' DeviceID='\\.\PHYSICALDRIVE1' Size='0' />" +
                "<Win32_DiskPartition DeviceID='Disk #0, Partition #0' /><Win32_DiskPartition DeviceID='Disk #1, Partition #0' />" +
                "<Win32_LogicalDisk DeviceID='C:' /><Win32_LogicalDisk DeviceID='D:' />" +
                Link("Win32_DiskDriveToDiskPartition", @"Win32_DiskDrive.DeviceID='\\\\.\\PHYSICALDRIVE0'", "Win32_DiskPartition.DeviceID='Disk #0, Partition #0'") +
                Link("Win32_DiskDriveToDiskPartition", @"Win32_DiskDrive.DeviceID='\\\\.\\PHYSICALDRIVE1'", "Win32_DiskPartition.DeviceID='Disk #1, Partition #0'") +
                Link("Win32_LogicalDiskToPartition", "Win32_DiskPartition.DeviceID='Disk #0, Partition #0'", "Win32_LogicalDisk.DeviceID='C:'") +
                Link("Win32_LogicalDiskToPartition", "Win32_DiskPartition.DeviceID='Disk #1, Partition #0'", "Win32_LogicalDisk.DeviceID='D:'"),
                @"<MSStorageDriver_FailurePredictStatus InstanceName='SCSI\Disk0' PredictFailure='true' />" +
                @"<MSStorageDriver_FailurePredictStatus InstanceName='IDE\Disk1' PredictFailure='false' />");
            Assert.Contains("[Диск 1]  SSD  →  Разделы: C:", text);
            Assert.Contains("[Диск 2]  HDD  →  Разделы: D:", text);
            Assert.Contains("✗  SMART [SSD]: ПРЕДСКАЗАН ОТКАЗ!", text);
            Assert.Contains("✓  SMART [HDD]: Исправен", text);
        }

        private static string Link(string assocClass, string antecedent, string dependent)
        {
            // Double quotes, because the object paths inside contain single quotes.
            return "<" + assocClass + " Antecedent=\"" + antecedent + "\" Dependent=\"" + dependent + "\" />";
        }

        // ────────────────────────────────────────────────────────────────
        // Sections 7–9 (Event Log, boot time, summary)
        // ────────────────────────────────────────────────────────────────
        private const string SYSTEM = "System";
        private const string BOOT   = "Microsoft-Windows-Diagnostics-Performance/Operational";

        private static string Event(string channel, string provider, int id, int level, double daysAgo, string data = "", string message = "")
        {
            // Times are relative to now, so day-window tests hold whenever they run. Level 1 is
            // Critical and 2 is Error.
            return "<Event><System><Provider Name='" + provider + "' /><EventID>" + id + "</EventID><Level>" + level + "</Level>" +
                   "<TimeCreated SystemTime='" + DateTime.UtcNow.AddDays(-daysAgo).ToString("o") + "' /><Channel>" + channel + "</Channel></System>" +
                   "<EventData>" + data + "</EventData><RenderingInfo><Message>" + message + "</Message></RenderingInfo></Event>";
        }

        [Fact]
        public void EventLog_Last7Days_NoiseAndNonGpuLeftOut_SummaryTotals()
        {
            string text = Run("", "",
                Event(SYSTEM, "Microsoft-Windows-Kernel-Power", 41, 1, 1) +
                Event(SYSTEM, "Microsoft-Windows-Kernel-Power", 6008, 2, 3) +
                Event(SYSTEM, "Microsoft-Windows-Kernel-Power", 41, 1, 6) +
                Event(SYSTEM, "Microsoft-Windows-Kernel-Power", 41, 1, 9) +
                Event(SYSTEM, "NetBT", 15, 2, 1) +
                Event(SYSTEM, "disk", 7, 2, 2) +
                Event(SYSTEM, "nvlddmkm", 13, 2, 2));
            // Days 1, 3 and 6 count, 6008 included; day 9 lies outside the 7-day window. NetBT ID
            // 15 is not from the disk provider, so it stays out of the disk count.
            Assert.Contains("✗  Kernel-Power (краш/внезапное отключение): найдено 3 событий!", text);
            Assert.Contains("⚠  Ошибки дисков (ID 7/11/15/51): найдено 1 событий", text);
            Assert.Contains("⚠  Ошибки GPU (nvlddmkm/dxgkrnl/...): найдено 1 событий", text);
            Assert.Contains("✗  КРИТИЧЕСКИЕ ПРОБЛЕМЫ [1]:", text);
            Assert.Contains("✗    1) EventLog: Kernel-Power (краш/внезапное отключение)", text);
            // Kernel-Power is critical, while the disk and GPU findings are the two warnings.
            Assert.Contains("Итого: 1 критических  |  2 предупреждений", text);
        }

        [Fact]
        public void BootTime_FromEventData_FromMessage_OrUnavailable()
        {
            string text = Run("", "",
                Event(BOOT, "Microsoft-Windows-Diagnostics-Performance", 100, 2, 1,
                      "<Data>2</Data><Data>0</Data><Data>0</Data><Data>12</Data><Data>7</Data><Data>130000</Data><Data>60000</Data>") +
                Event(BOOT, "Microsoft-Windows-Diagnostics-Performance", 100, 2, 2, "", "Windows has started up: Boot Duration : 45000ms") +
                Event(BOOT, "Microsoft-Windows-Diagnostics-Performance", 100, 2, 3));
            // The sixth Data value, 130000 ms, becomes 130.0 s. The second event has no Data, so
            // 45000ms is taken from the message text; the third has neither.
            Assert.Contains(": 130.0 с — медленная!", text);
            Assert.Contains("⚠    1) Медленная загрузка Windows", text);
            Assert.Contains(": 45.0 с", text);
            Assert.Contains(": данные Boot Duration недоступны", text);
        }

        [Fact]
        public void Summary_NothingWrong_Clean()
        {
            string text = Run("<Win32_VideoController Name='A' ConfigManagerErrorCode='0' />");
            Assert.Contains("✓  Критических проблем и предупреждений не обнаружено.", text);
        }
    }
}
