/*
 * Builds a dark-themed window that runs a fixed sequence of WMI and event-log checks on a
 * background worker and writes colour-coded results into a read-only rich text box. Every output
 * line goes through Append, which moves onto the UI thread and also copies the text into a plain
 * StringBuilder, so the Save button writes the same report without formatting. Each check section
 * catches its own failures and reports them as warnings or hints. Problems worth summarising are
 * pushed into a shared issues list. PrintSummary runs last on the worker and splits that list into
 * critical items and warnings. The Run handler clears the box, the text buffer and the list before
 * each run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.IO;
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace HardwareDiag
{
    /// <summary>
    /// Keeps all state for one diagnostic session in instance fields: the text box contents, the
    /// plainText copy and the issues list. Only one run may be in progress at a time, and
    /// BtnRun_Click enforces that through worker.IsBusy.
    /// </summary>
    internal class MainForm : Form
    {
        // ── UI ──────────────────────────────────────────────────────────
        private RichTextBox  rtb;
        /// <summary>
        /// The two buttons are switched as a pair. Both are disabled when a run starts and both are
        /// re-enabled in Worker_Completed, so Save is never available while the report is still
        /// being written.
        /// </summary>
        private Button       btnRun;
        private Button       btnSave;
        /// <summary>
        /// Set once, when the window is built, from the Administrator role of the current token.
        /// CheckSystem repeats the same test so that the admin state also lands in the saved
        /// report.
        /// </summary>
        private Label        lblAdmin;
        /// <summary>
        /// Updated from both threads through SetStatus, never by direct assignment from the worker.
        /// </summary>
        private Label        lblStatus;
        /// <summary>
        /// A marquee bar shows no percentage, which is why ProgressChanged has nothing to do. It is
        /// only visible while a run is in progress.
        /// </summary>
        private ProgressBar  progress;
        /// <summary>
        /// Shared static font for the form, buttons, labels and text box. It is created once per
        /// process and the form does not dispose it.
        /// </summary>
        private static readonly Font MONO = new Font("Consolas", 10f, FontStyle.Regular, GraphicsUnit.Point);

        // ── Background worker ────────────────────────────────────────────
        private BackgroundWorker worker;

        // ── Accumulated plain-text (for Save) ────────────────────────────
        private StringBuilder plainText = new StringBuilder();

        // ── Issues list ───────────────────────────────────────────────────
        private List<Issue> issues = new List<Issue>();

        // ────────────────────────────────────────────────────────────────
        // Constructor
        // ────────────────────────────────────────────────────────────────
        public MainForm()
        {
            // Layout is suspended while InitUI creates and docks controls, so the panels are not
            // laid out again after every Add. ResumeLayout(false) skips an immediate forced layout
            // pass.
            SuspendLayout();
            // Everything, including wiring the worker and printing the welcome text, happens
            // inside InitUI, so the form is fully usable once the constructor returns.
            InitUI();
            ResumeLayout(false);
        }

        // ────────────────────────────────────────────────────────────────
        // UI initialisation
        // ────────────────────────────────────────────────────────────────
        private void InitUI()
        {
            // Form
            Text            = "HardwareDiag v1.0 — Диагностика железа";
            Size            = new Size(960, 740);
            // MinimumSize keeps the top panel wide enough for both buttons plus the admin label,
            // which starts at x = 430.
            MinimumSize     = new Size(800, 600);
            BackColor       = Palette.BG;
            ForeColor       = Palette.White;
            Font            = MONO;
            // The form-level Font is inherited by any control that does not set its own, though
            // most controls here assign MONO explicitly anyway.
            StartPosition   = FormStartPosition.CenterScreen;

            // Top panel
            Panel topPanel  = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = Palette.Panel, Padding = new Padding(10, 0, 10, 0) };

            // Buttons are placed absolutely inside the 52-pixel top panel; a y of 9 plus a height
            // of 34 leaves a 9-pixel margin below each button.
            btnRun  = new Button { Text = "▶  Запустить диагностику", Font = MONO, ForeColor = Palette.BG, BackColor = Palette.Cyan,
                                   FlatStyle = FlatStyle.Flat, Size = new Size(210, 34),
                                   Location = new Point(10, 9), Cursor = Cursors.Hand };
            btnRun.FlatAppearance.BorderSize = 0;
            // The Run button only starts the work; all of the output arrives later from the worker
            // through Append.
            btnRun.Click += BtnRun_Click;

            btnSave = new Button { Text = "💾  Сохранить отчёт", Font = MONO, ForeColor = Palette.White, BackColor = Palette.Border,
                                   FlatStyle = FlatStyle.Flat, Size = new Size(180, 34),
                                   Location = new Point(230, 9), Cursor = Cursors.Hand, Enabled = false };
            btnSave.FlatAppearance.BorderSize = 0;
            // Save starts disabled because plainText holds only the welcome text until a run
            // completes.
            btnSave.Click += BtnSave_Click;

            // Checks whether the process token carries the built-in Administrators role. Under
            // UAC, a non-elevated administrator account reports false here, which matches the
            // warning about limited WMI.
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            lblAdmin = new Label { Text = isAdmin ? "✓ Права администратора" : "⚠ Без прав администратора (WMI ограничен)",
                                   Font = MONO, AutoSize = true,
                                   ForeColor = isAdmin ? Palette.Green : Palette.Yellow,
                                   Location = new Point(430, 17) };

            // These controls are not docked, so their Location values alone decide where they sit
            // in the panel.
            topPanel.Controls.AddRange(new Control[] { btnRun, btnSave, lblAdmin });

            // RichTextBox
            rtb = new RichTextBox
            {
                Dock        = DockStyle.Fill,
                BackColor   = Palette.BG,
                ForeColor   = Palette.White,
                Font        = MONO,
                ReadOnly    = true,
                ScrollBars  = RichTextBoxScrollBars.Both,
                WordWrap    = false,
                BorderStyle = BorderStyle.None,
                Padding     = new Padding(8),
                DetectUrls  = true
            };
            // Passes any URL that the text box detected to the shell through Process.Start. Any
            // failure, such as having no handler for the scheme, is swallowed so that a bad link
            // cannot crash the UI.
            rtb.LinkClicked += (s, e) => { try { Process.Start(e.LinkText); } catch { } };

            // Bottom panel
            Panel bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 38, BackColor = Palette.Panel, Padding = new Padding(10, 0, 10, 0) };
            // Hidden until BtnRun_Click shows it; Worker_Completed hides it again.
            progress   = new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30,
                                           Size = new Size(220, 18), Location = new Point(10, 10), Visible = false };
            lblStatus  = new Label { Text = "Готов к запуску. Нажмите ▶ Запустить диагностику.",
                                     Font = MONO, AutoSize = true, ForeColor = Palette.Gray, Location = new Point(240, 12) };

            // Website link label (right side)
            LinkLabel lnkSite = new LinkLabel {
                Text               = "briritro.example",
                Font               = new Font("Consolas", 9f, FontStyle.Regular),
                AutoSize           = true,
                LinkColor          = Palette.Cyan,
                ActiveLinkColor    = Palette.Green,
                VisitedLinkColor   = Palette.Cyan,
                BackColor          = Palette.Panel,
            };
            // The default link covers the whole text. It is cleared and replaced with a single
            // link whose LinkData carries the target, and the click handler reads that back with
            // ToString.
            lnkSite.Links.Clear();
            lnkSite.Links.Add(0, lnkSite.Text.Length, "https://briritro.example");
            lnkSite.LinkClicked += (s, e) => {
                // Errors from opening the link are swallowed, for the same reason as in the text
                // box handler.
                try { Process.Start(e.Link.LinkData.ToString()); } catch { }
            };
            // Anchoring alone does not place the label correctly, because it is created before the
            // panel has its final width. The SizeChanged handler below recomputes the position
            // every time the panel resizes.
            lnkSite.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            bottomPanel.Controls.AddRange(new Control[] { progress, lblStatus, lnkSite });
            bottomPanel.SizeChanged += (s, e) => {
                // Places the label 14 pixels from the right edge. With a 960-pixel panel and a
                // 150-pixel label, it lands at x = 796.
                lnkSite.Location = new Point(bottomPanel.Width - lnkSite.Width - 14, 13);
            };

            // Add controls
            Controls.Add(rtb);
            // WinForms docks controls in reverse z-order. The text box was added first, so it is
            // docked last and fills only the space the top and bottom panels leave. Adding it
            // after the panels would let them overlap it.
            Controls.Add(topPanel);
            Controls.Add(bottomPanel);

            // Worker
            worker = new BackgroundWorker { WorkerReportsProgress = true };
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread because the worker was created there. ProgressChanged is wired up, but
            // nothing in this form calls ReportProgress.
            worker.DoWork            += Worker_DoWork;
            worker.ProgressChanged   += Worker_ProgressChanged;
            worker.RunWorkerCompleted += Worker_Completed;

            // The welcome text is printed at startup and again at the start of every run, so each
            // saved report begins with the same banner.
            PrintWelcome();
        }

        // ────────────────────────────────────────────────────────────────
        // Logging helpers
        // ────────────────────────────────────────────────────────────────
        private void Append(string text, Color color)
        {
            // Append is the single path for all output. Called from the worker, it re-enters
            // itself on the UI thread with Invoke, which blocks the worker until the text is
            // written. This keeps lines in call order and means plainText is only ever touched on
            // the UI thread.
            if (rtb.InvokeRequired)
                rtb.Invoke(new Action(() => Append(text, color)));
            else
            {
                // Moving the caret to the end with zero length makes SelectionColor apply to the
                // text appended next rather than to existing text, even if the user has clicked
                // elsewhere in the box.
                rtb.SelectionStart = rtb.TextLength;
                rtb.SelectionLength = 0;
                rtb.SelectionColor = color;
                rtb.AppendText(text);
                // Resetting the colour stops later writes to the box from inheriting the colour of
                // this line.
                rtb.SelectionColor = Palette.White;
                // Colourless copy used by BtnSave_Click. It matches the visible text because both
                // are written together here.
                plainText.Append(text);
            }
        }

        /// <summary>
        /// Adds a bare newline, so the saved file uses \n line endings rather than \r\n.
        /// </summary>
        private void AL(string text, Color color) { Append(text + "\n", color); }

        /// <summary>
        /// A header is a blank line, a rule, the numbered title and another rule, which keeps
        /// sections apart in both the coloured view and the saved text.
        /// </summary>
        private void SectionHeader(int num, string title)
        {
            AL("",           Palette.White);
            AL("  ──────────────────────────────────────────────────────", Palette.Border);
            AL("  ▶  " + num + ". " + title,                             Palette.Cyan);
            AL("  ──────────────────────────────────────────────────────", Palette.Border);
        }

        /// <summary>
        /// These helpers differ only in a two-character marker and a colour. The saved text loses
        /// colour, so the markers are its only severity cue.
        /// </summary>
        private void OK(string s)   { AL("  ✓  " + s, Palette.Green);  }
        private void WARN(string s) { AL("  ⚠  " + s, Palette.Yellow); }
        private void ERR(string s)  { AL("  ✗  " + s, Palette.Red);    }
        private void INFO(string s) { AL("  ·  " + s, Palette.Blue);   }
        /// <summary>
        /// HINT indents with spaces instead of a marker, so it reads as a continuation of the line
        /// above.
        /// </summary>
        private void HINT(string s) { AL("      " + s, Palette.Gray);  }

        // ────────────────────────────────────────────────────────────────
        // Welcome text
        // ────────────────────────────────────────────────────────────────
        private void PrintWelcome()
        {
            AL("",  Palette.White);
            AL("  ╔════════════════════════════════════════════════════════════╗", Palette.Cyan);
            AL("  ║       HardwareDiag v1.0  —  Диагностика железа            ║", Palette.Cyan);
            AL("  ║       by briritro.example                               ║", Palette.Blue);
            AL("  ╚════════════════════════════════════════════════════════════╝", Palette.Cyan);
            AL("",  Palette.White);
            AL("  ── КАК ПОЛЬЗОВАТЬСЯ ────────────────────────────────────────", Palette.Border);
            AL("",  Palette.White);
            AL("  ▶  Обычный запуск", Palette.Green);
            AL("     Двойной клик на HardwareDiag.exe",   Palette.Gray);
            AL("",  Palette.White);
            AL("  ▶  Для SMART дисков (полная диагностика)", Palette.Green);
            AL("     ПКМ на .exe → «Запустить от имени администратора»", Palette.Gray);
            AL("",  Palette.White);
            AL("  ▶  Работа с флешки (без установки)", Palette.Green);
            AL("     Скопируй только HardwareDiag.exe — работает на любом Windows 10", Palette.Gray);
            AL("",  Palette.White);
            AL("  ▶  Сохранить отчёт", Palette.Green);
            AL("     Кнопка «Сохранить отчёт» → файл .txt на диск", Palette.Gray);
            AL("",  Palette.White);
            AL("  ── ЧТО ДИАГНОСТИРУЕТ ───────────────────────────────────────", Palette.Border);
            AL("",  Palette.White);
            AL("  ·  GPU       — коды ошибок устройства, драйвер, VRAM",   Palette.Blue);
            AL("  ·  CPU       — частота, загрузка, температура (ACPI)",   Palette.Blue);
            AL("  ·  RAM       — планки, частота, использование памяти",   Palette.Blue);
            AL("  ·  Материнка — модель, версия BIOS",                     Palette.Blue);
            AL("  ·  Диски     — SMART (прогноз отказа), статус, I/O ошибки", Palette.Blue);
            AL("  ·  Журнал    — краши (Kernel-Power), WHEA аппаратные ошибки,", Palette.Blue);
            AL("                 GPU драйверные сбои, время загрузки Windows", Palette.Blue);
            AL("",  Palette.White);
            AL("  ── ──────────────────────────────────────────────────────────", Palette.Border);
            AL("  Сайт: https://briritro.example", Palette.Cyan);
            AL("",  Palette.White);
            AL("  Нажмите  ▶ Запустить диагностику  для начала сканирования.",  Palette.Yellow);
            AL("",  Palette.White);
        }

        // ────────────────────────────────────────────────────────────────
        // Button handlers
        // ────────────────────────────────────────────────────────────────
        private void BtnRun_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws InvalidOperationException if the worker is still busy; this
            // guard returns early instead.
            if (worker.IsBusy) return;

            // The text box, plain-text copy and issues list are cleared together, so the summary
            // and any saved report describe only this run.
            rtb.Clear();
            plainText.Clear();
            issues.Clear();
            btnRun.Enabled  = false;
            btnSave.Enabled = false;
            progress.Visible = true;
            // Reprinted after the clear so that the new report starts with the banner, as the
            // first one did.
            PrintWelcome();
            SetStatus("Запуск диагностики...");
            // Returns immediately. The rest of the run happens in Worker_DoWork and ends in
            // Worker_Completed on the UI thread.
            worker.RunWorkerAsync();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog whatever the user chooses.
            using (var sfd = new SaveFileDialog())
            {
                sfd.Title    = "Сохранить отчёт диагностики";
                sfd.Filter   = "Текстовые файлы (*.txt)|*.txt|Все файлы (*.*)|*.*";
                // Suggests a file name stamped with the local date down to the minute. Two saves
                // in the same minute propose the same name, and the dialog's overwrite prompt then
                // applies.
                sfd.FileName = "HardwareDiag_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".txt";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Writes the colourless copy as UTF-8, which keeps the Cyrillic and
                    // box-drawing characters. File.WriteAllText with this encoding also writes a
                    // byte-order mark.
                    File.WriteAllText(sfd.FileName, plainText.ToString(), Encoding.UTF8);
                    SetStatus("Отчёт сохранён: " + sfd.FileName);
                }
            }
        }

        private void SetStatus(string s)
        {
            // Invoke blocks the worker until the label is updated, as Append does, so status and
            // output change in step.
            if (lblStatus.InvokeRequired)
                lblStatus.Invoke(new Action(() => lblStatus.Text = s));
            else
                lblStatus.Text = s;
        }

        // ────────────────────────────────────────────────────────────────
        // Worker
        // ────────────────────────────────────────────────────────────────
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The checks run strictly in this order. PrintSummary must come last because it reads
            // the issues that every earlier check has added.
            try
            {
                SetStatus("Системная информация...");
                CheckSystem();

                SetStatus("GPU...");
                CheckGpu();

                SetStatus("CPU и температура...");
                CheckCpu();

                SetStatus("Оперативная память...");
                CheckRam();

                SetStatus("Материнская плата и BIOS...");
                CheckMotherboard();

                SetStatus("Диски и SMART...");
                CheckDisks();

                SetStatus("Журнал событий (ошибки)...");
                CheckEventLog();

                SetStatus("Время загрузки...");
                CheckBootTime();

                SetStatus("Формирование итогового отчёта...");
                PrintSummary();
            }
            catch (Exception ex)
            {
                // Each check catches its own WMI errors, so this catch only sees failures outside
                // those blocks. It writes through AL, so the message appears in the report, and
                // Worker_Completed still runs normally afterwards.
                AL("\n  [Критическая ошибка диагностики]: " + ex.Message, Palette.Red);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e) { }

        private void Worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread, so the controls are set directly here.
            progress.Visible = false;
            btnRun.Enabled   = true;
            btnSave.Enabled  = true;
            SetStatus("Диагностика завершена. " + DateTime.Now.ToString("HH:mm:ss"));
            // Scroll to end
            rtb.Invoke(new Action(() => { rtb.SelectionStart = rtb.TextLength; rtb.ScrollToCaret(); }));
        }

        // ────────────────────────────────────────────────────────────────
        // 1. System Info
        // ────────────────────────────────────────────────────────────────
        private void CheckSystem()
        {
            SectionHeader(1, "СИСТЕМНАЯ ИНФОРМАЦИЯ");

            try
            {
                // The loop prints whatever the query yields; normally Win32_ComputerSystem has a
                // single instance.
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        INFO("Компьютер: " + SafeStr(obj["Manufacturer"]) + " " + SafeStr(obj["Model"]));
                        // TotalPhysicalMemory is in bytes, so three divisions by 1024 give
                        // gigabytes; 17,179,869,184 bytes prints as 16.0.
                        double totalRam = Convert.ToDouble(obj["TotalPhysicalMemory"]) / 1024.0 / 1024.0 / 1024.0;
                        INFO(string.Format("Оперативная память (всего): {0:0.0} ГБ", totalRam));
                    }
            }
            catch (Exception ex) { WARN("Win32_ComputerSystem: " + ex.Message); }

            try
            {
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        // SafeStr turns a missing Caption or BuildNumber into "?", so the line is
                        // always printed.
                        INFO("ОС: " + SafeStr(obj["Caption"]) + " (build " + SafeStr(obj["BuildNumber"]) + ")");
                        INFO("Версия: " + SafeStr(obj["Version"]));

                        try
                        {
                            // WMI returns CIM datetime strings, which ManagementDateTimeConverter
                            // parses. A missing value arrives as SafeStr's "?" and makes the parse
                            // throw, and the empty catch turns that into a skipped line.
                            DateTime install = ManagementDateTimeConverter.ToDateTime(SafeStr(obj["InstallDate"]));
                            INFO("Установлена: " + install.ToString("dd.MM.yyyy"));
                        }
                        catch { }

                        try
                        {
                            DateTime boot = ManagementDateTimeConverter.ToDateTime(SafeStr(obj["LastBootUpTime"]));
                            INFO("Последний запуск: " + boot.ToString("dd.MM.yyyy HH:mm"));
                            // Uptime is measured against the local clock. Whole days come from
                            // TotalDays, and hours and minutes from the remaining components, so
                            // 27 hours 20 minutes prints as 1 d. 3 h. 20 min.
                            TimeSpan uptime = DateTime.Now - boot;
                            INFO(string.Format("Аптайм: {0} д. {1} ч. {2} мин.", (int)uptime.TotalDays, uptime.Hours, uptime.Minutes));
                        }
                        catch { }

                        // Unlike TotalPhysicalMemory, FreePhysicalMemory is in kilobytes, so two
                        // divisions are enough: 4,194,304 KB prints as 4.0. A conversion failure
                        // here goes to the outer catch, after the lines above have been printed.
                        double freePhys = Convert.ToDouble(obj["FreePhysicalMemory"]) / 1024.0 / 1024.0;
                        INFO(string.Format("Свободно RAM: {0:0.0} ГБ", freePhys));
                    }
            }
            catch (Exception ex) { WARN("Win32_OperatingSystem: " + ex.Message); }

            // Recomputed here rather than read from the label, so that the result is written into
            // the report through OK or WARN.
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            if (isAdmin)
                OK("Права администратора: Да");
            else
            {
                WARN("Права администратора: Нет");
                HINT("Некоторые проверки (температура, SMART) требуют прав администратора.");
            }
        }

        // ────────────────────────────────────────────────────────────────
        // GPU error code table
        // ────────────────────────────────────────────────────────────────
        private static readonly Dictionary<int, string> GPU_CODES = new Dictionary<int, string>
        {
            {  0, "Работает нормально" },
            { 10, "Устройство не запускается" },
            { 12, "Нехватка ресурсов PCIe" },
            { 14, "Требуется перезагрузка" },
            { 28, "Драйверы не установлены" },
            { 43, "CRITICAL: Windows отключила устройство (код 43)" },
            { 45, "Устройство не подключено" },
            { 52, "Подпись драйвера не проверена" },
        };

        // ────────────────────────────────────────────────────────────────
        // 2. GPU
        // ────────────────────────────────────────────────────────────────
        private void CheckGpu()
        {
            SectionHeader(2, "ВИДЕОКАРТА (GPU)");
            try
            {
                // GPU numbering starts at 1 and is used in both the output header and the issue
                // titles, so several adapters of the same model can be told apart.
                int idx = 1;
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        AL("", Palette.White);
                        AL("  [GPU " + idx + "]  " + SafeStr(obj["Name"]), Palette.White);

                        long vram = 0;
                        // AdapterRAM may be missing or fail to convert. In either case vram stays
                        // at 0 and the VRAM line reports it as unknown.
                        try { vram = Convert.ToInt64(obj["AdapterRAM"]); } catch { }
                        if (vram > 0)
                            INFO(string.Format("VRAM: {0:0.0} ГБ", vram / 1024.0 / 1024.0 / 1024.0));
                        else
                            INFO("VRAM: неизвестно");

                        INFO("Драйвер: " + SafeStr(obj["DriverVersion"]));
                        INFO("Разрешение: " + SafeStr(obj["CurrentHorizontalResolution"]) + "×" + SafeStr(obj["CurrentVerticalResolution"]));

                        int errCode = 0;
                        // A missing or unreadable ConfigManagerErrorCode leaves errCode at 0, and
                        // the adapter is then reported as working.
                        try { errCode = Convert.ToInt32(obj["ConfigManagerErrorCode"]); } catch { }

                        string errDesc;
                        // Codes not listed in GPU_CODES get a generic description that still
                        // carries the number.
                        if (!GPU_CODES.TryGetValue(errCode, out errDesc)) errDesc = "Неизвестный код " + errCode;

                        // Severity rules: 0 is OK; 43 and 28 are critical, each with its own
                        // remedy steps; 10 and 12 are critical with the generic remedy; any other
                        // nonzero code is a warning.
                        if (errCode == 0)
                            OK("Статус: " + errDesc + " [код 0]");
                        else if (errCode == 43)
                        {
                            ERR("Статус: " + errDesc);
                            // The remedy text contains newlines followed by spaces. PrintSummary
                            // splits it on newlines and trims each piece, so this indentation does
                            // not reach the summary.
                            issues.Add(new Issue(true, "GPU " + idx + ": " + SafeStr(obj["Name"]),
                                "Код 43 — Windows отключила устройство",
                                "1) Запустите DDU (Display Driver Uninstaller) в Safe Mode\n       2) Переустановите драйвер с официального сайта NVIDIA/AMD\n       3) Проверьте питание PCIe коннекторы\n       4) Если не помогло — проверьте слот PCIe на другой ПК"));
                        }
                        else if (errCode == 28)
                        {
                            ERR("Статус: " + errDesc + " [код " + errCode + "]");
                            issues.Add(new Issue(true, "GPU " + idx + ": " + SafeStr(obj["Name"]),
                                "Код 28 — драйверы не установлены",
                                "Скачайте и установите драйвер с:\n       NVIDIA: https://www.nvidia.com/drivers\n       AMD: https://www.amd.com/support"));
                        }
                        else if (errCode != 0)
                        {
                            // Reached for every nonzero code other than 43 and 28.
                            WARN("Статус: " + errDesc + " [код " + errCode + "]");
                            issues.Add(new Issue(errCode == 10 || errCode == 12, "GPU " + idx + ": " + SafeStr(obj["Name"]),
                                "ConfigManagerErrorCode = " + errCode + " (" + errDesc + ")",
                                "Проверьте Диспетчер устройств и обновите/переустановите драйверы."));
                        }
                        // Incremented only after a successful iteration. An exception from one
                        // adapter jumps to the outer catch and skips any remaining adapters.
                        idx++;
                    }
            }
            catch (Exception ex) { WARN("Win32_VideoController: " + ex.Message); }
        }

        // ────────────────────────────────────────────────────────────────
        // 3. CPU
        // ────────────────────────────────────────────────────────────────
        private void CheckCpu()
        {
            SectionHeader(3, "ПРОЦЕССОР (CPU)");

            try
            {
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        AL("", Palette.White);
                        INFO("CPU: " + SafeStr(obj["Name"]));
                        INFO("Ядер: " + SafeStr(obj["NumberOfCores"]) + " / Потоков: " + SafeStr(obj["NumberOfLogicalProcessors"]));
                        INFO("Частота: " + SafeStr(obj["CurrentClockSpeed"]) + " МГц (номинал: " + SafeStr(obj["MaxClockSpeed"]) + " МГц)");
                        INFO("Разъём: " + SafeStr(obj["SocketDesignation"]));

                        int load = 0;
                        // LoadPercentage is a single sample. A missing value converts to 0 and is
                        // reported as OK.
                        try { load = Convert.ToInt32(obj["LoadPercentage"]); } catch { }
                        // Only a load above 90% raises an issue, and that issue is never critical.
                        if (load > 90)
                        {
                            WARN("Загрузка CPU: " + load + "% — высокая нагрузка во время диагностики");
                            issues.Add(new Issue(false, "CPU: высокая загрузка", load + "% во время диагностики",
                                "Закройте лишние приложения и повторите диагностику."));
                        }
                        else
                            OK("Загрузка CPU: " + load + "%");
                    }
            }
            catch (Exception ex) { WARN("Win32_Processor: " + ex.Message); }

            // CPU temperature via ACPI
            try
            {
                // Thermal zones live in the root\wmi namespace rather than the default namespace,
                // which is why the scope is passed explicitly.
                using (var mos = new ManagementObjectSearcher(@"root\wmi",
                    "SELECT * FROM MSAcpi_ThermalZoneTemperature"))
                using (ManagementObjectCollection col = mos.Get())
                {
                    bool anyData = false;
                    foreach (ManagementObject obj in col)
                    {
                        // CurrentTemperature is in tenths of a kelvin. Subtracting 2732 and
                        // dividing by 10 gives Celsius, so 3132 becomes 40.0 °C.
                        long kelvinTenths = Convert.ToInt64(obj["CurrentTemperature"]);
                        double celsius = (kelvinTenths - 2732L) / 10.0;
                        // Readings outside the open range 0–150 °C are dropped and do not set
                        // anyData. A zone that reports only such values therefore leads to the
                        // unavailable hint.
                        if (celsius > 0 && celsius < 150)
                        {
                            anyData = true;
                            string zone = SafeStr(obj["InstanceName"]);
                            // Thresholds: 95 °C or more is a critical issue, 80 °C up to 95 °C is
                            // a non-critical one, and anything lower is OK. Each zone that
                            // qualifies adds its own issue.
                            if (celsius >= 95)
                            {
                                ERR(string.Format("Температура ({0}): {1:0.0}°C — КРИТИЧЕСКИ ВЫСОКАЯ", zone, celsius));
                                issues.Add(new Issue(true, "CPU: критическая температура", string.Format("Зона {0}: {1:0.0}°C", zone, celsius),
                                    "1) Почистите систему охлаждения от пыли\n       2) Замените термопасту на процессоре\n       3) Проверьте вентиляторы и кулер"));
                            }
                            else if (celsius >= 80)
                            {
                                WARN(string.Format("Температура ({0}): {1:0.0}°C — высокая", zone, celsius));
                                issues.Add(new Issue(false, "CPU: высокая температура", string.Format("Зона {0}: {1:0.0}°C", zone, celsius),
                                    "Рекомендуется почистить систему охлаждения и обновить термопасту."));
                            }
                            else
                                OK(string.Format("Температура ({0}): {1:0.0}°C", zone, celsius));
                        }
                    }
                    // Also shown when the query succeeds but returns no instances, not only when
                    // access is denied.
                    if (!anyData)
                        HINT("Температура: данные MSAcpi_ThermalZoneTemperature недоступны (нужны права администратора).");
                }
            }
            catch
            {
                // Any failure in this block, including a conversion error on a single zone, adds
                // this hint after whatever zones were already printed.
                HINT("Температура: WMI root\\wmi недоступен (нужны права администратора).");
            }
        }

        // ────────────────────────────────────────────────────────────────
        // 4. RAM
        // ────────────────────────────────────────────────────────────────
        private void CheckRam()
        {
            SectionHeader(4, "ОПЕРАТИВНАЯ ПАМЯТЬ (RAM)");

            try
            {
                int stickNum = 1;
                // Each module is printed on its own line, numbered from 1 in the order WMI returns
                // them.
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        // Capacity is in bytes, and {3:0} rounds to whole gigabytes, so an
                        // 8,589,934,592-byte module prints as 8.
                        double capGb = Convert.ToDouble(obj["Capacity"]) / 1024.0 / 1024.0 / 1024.0;
                        string speed = SafeStr(obj["Speed"]);
                        string vendor = SafeStr(obj["Manufacturer"]);
                        string part   = SafeStr(obj["PartNumber"]).Trim();
                        string bank   = SafeStr(obj["BankLabel"]);
                        string slot   = SafeStr(obj["DeviceLocator"]);

                        INFO(string.Format("Слот {0} ({1}/{2}): {3:0} ГБ @ {4} МГц  [{5}]  {6}",
                            stickNum, bank, slot, capGb, speed, vendor, part));
                        stickNum++;
                    }
            }
            catch (Exception ex) { WARN("Win32_PhysicalMemory: " + ex.Message); }

            try
            {
                // Queried again rather than reusing the values from CheckSystem, so the memory
                // figures here are a fresh sample.
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        // TotalVisibleMemorySize and FreePhysicalMemory are both in kilobytes, so
                        // their ratio needs no conversion. A total of 16,777,216 with 1,048,576
                        // free gives 93.75% used, which crosses the 90% threshold below.
                        double totalKb = Convert.ToDouble(obj["TotalVisibleMemorySize"]);
                        double freeKb  = Convert.ToDouble(obj["FreePhysicalMemory"]);
                        double usedPct = (totalKb - freeKb) / totalKb * 100.0;
                        OK(string.Format("Всего ОЗУ: {0:0.0} ГБ", totalKb / 1024.0 / 1024.0));
                        INFO(string.Format("Используется: {0:0.0} ГБ ({1:0.0}%)", (totalKb - freeKb) / 1024.0 / 1024.0, usedPct));
                        INFO(string.Format("Свободно: {0:0.0} ГБ", freeKb / 1024.0 / 1024.0));
                        // This threshold is the only one in the RAM section that creates an issue,
                        // and that issue is never critical.
                        if (usedPct >= 90)
                        {
                            WARN("Использование RAM >= 90% — возможна нехватка памяти");
                            issues.Add(new Issue(false, "RAM: высокое использование", string.Format("{0:0.0}% занято", usedPct),
                                "Закройте лишние приложения или рассмотрите увеличение ОЗУ."));
                        }
                    }
            }
            catch (Exception ex) { WARN("Win32_OperatingSystem (RAM): " + ex.Message); }
        }

        // ────────────────────────────────────────────────────────────────
        // 5. Motherboard + BIOS
        // ────────────────────────────────────────────────────────────────
        private void CheckMotherboard()
        {
            SectionHeader(5, "МАТЕРИНСКАЯ ПЛАТА И BIOS");

            try
            {
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        INFO("Производитель: " + SafeStr(obj["Manufacturer"]));
                        INFO("Модель: " + SafeStr(obj["Product"]));
                        // The board serial number goes into the on-screen text and into any saved
                        // report.
                        INFO("Серийный номер: " + SafeStr(obj["SerialNumber"]));
                    }
            }
            catch (Exception ex) { WARN("Win32_BaseBoard: " + ex.Message); }

            try
            {
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        INFO("BIOS: " + SafeStr(obj["Manufacturer"]) + " / " + SafeStr(obj["SMBIOSBIOSVersion"]));
                        try
                        {
                            // ReleaseDate is parsed like the OS dates above. Any failure skips
                            // both the date line and the age hint.
                            DateTime rel = ManagementDateTimeConverter.ToDateTime(SafeStr(obj["ReleaseDate"]));
                            TimeSpan age = DateTime.Now - rel;
                            INFO("Дата BIOS: " + rel.ToString("dd.MM.yyyy"));
                            // More than 1825 days counts as outdated. The age in years is days
                            // divided by 365, rounded for display, so 2,000 days prints as 5. This
                            // adds only a hint, not an issue, so it never reaches the summary.
                            if (age.TotalDays > 365 * 5)
                                HINT(string.Format("BIOS устарел ({0:0} лет) — рассмотрите обновление.", age.TotalDays / 365));
                        }
                        catch { }
                    }
            }
            catch (Exception ex) { WARN("Win32_BIOS: " + ex.Message); }
        }

        // ────────────────────────────────────────────────────────────────
        // 6. Disks + SMART
        // ────────────────────────────────────────────────────────────────
        private void CheckDisks()
        {
            SectionHeader(6, "ДИСКИ (HDD/SSD) И SMART");

            // Gather disk info
            Dictionary<string, string> diskModelById = new Dictionary<string, string>();

            try
            {
                // diskIdx starts at 0 because the stored keys disk0, disk1 and so on are later
                // searched for inside SMART instance names; the on-screen label adds 1.
                int diskIdx = 0;
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        string model  = SafeStr(obj["Model"]);
                        string devId  = SafeStr(obj["DeviceID"]);
                        // Size is in bytes. A missing value converts to 0, while a value that
                        // cannot be converted throws to the outer catch and ends the disk listing.
                        double sizeGb = Convert.ToDouble(obj["Size"]) / 1024.0 / 1024.0 / 1024.0;
                        string iface  = SafeStr(obj["InterfaceType"]);
                        string serial = SafeStr(obj["SerialNumber"]).Trim();

                        // Get logical partition drives
                        string drives = GetDriveLetters(devId);

                        // GetDriveLetters returns an empty string when it finds nothing, and that
                        // suppresses the partitions suffix.
                        string driveInfo = drives.Length > 0 ? "  →  Разделы: " + drives : "";

                        AL("", Palette.White);
                        AL("  [Диск " + (diskIdx + 1) + "]  " + model + driveInfo, Palette.White);
                        INFO(string.Format("Объём: {0:0.0} ГБ  |  Интерфейс: {1}  |  Серийник: {2}",
                            sizeGb, iface, serial));

                        // Store for SMART lookup
                        string key = "disk" + diskIdx;
                        // Only the model is stored. The SMART loop uses it to replace the raw
                        // instance name in its output.
                        diskModelById[key] = model;
                        diskIdx++;
                    }
            }
            catch (Exception ex) { WARN("Win32_DiskDrive: " + ex.Message); }

            // SMART failure prediction
            try
            {
                // Read from root\wmi, like the thermal query. Access errors fall through to the
                // hint in the catch.
                using (var mos = new ManagementObjectSearcher(@"root\wmi",
                    "SELECT * FROM MSStorageDriver_FailurePredictStatus"))
                using (ManagementObjectCollection col = mos.Get())
                    foreach (ManagementObject obj in col)
                    {
                        bool predictFail = false;
                        // A missing PredictFailure value reads as false, so the disk is reported
                        // as healthy.
                        try { predictFail = Convert.ToBoolean(obj["PredictFailure"]); } catch { }
                        // Lowercased so that the substring test against the lowercase keys disk0,
                        // disk1 and so on ignores case.
                        string instance  = SafeStr(obj["InstanceName"]).ToLower();

                        // Try to match to a disk model
                        string matchedModel = instance;
                        // Each key is tested as a substring, and the last match wins. When nothing
                        // matches, the lowercased instance name itself is printed.
                        foreach (var kv in diskModelById)
                        {
                            if (instance.IndexOf(kv.Key) >= 0)
                                matchedModel = kv.Value;
                        }

                        if (predictFail)
                        {
                            ERR("SMART [" + matchedModel + "]: ПРЕДСКАЗАН ОТКАЗ!");
                            issues.Add(new Issue(true, "Диск: SMART предсказывает отказ", matchedModel,
                                "1) НЕМЕДЛЕННО сделайте резервную копию всех данных!\n       2) Замените диск как можно скорее\n       3) Проверьте CrystalDiskInfo для деталей"));
                        }
                        else
                        {
                            // Every SMART instance prints exactly one line, either a failure
                            // prediction or a healthy status.
                            OK("SMART [" + matchedModel + "]: Исправен");
                        }
                    }
            }
            catch
            {
                // Any failure, whether the query is denied or an exception occurs partway through
                // the loop, ends the SMART part with this hint.
                HINT("SMART: MSStorageDriver_FailurePredictStatus недоступен (нужны права администратора).");
            }
        }

        // ────────────────────────────────────────────────────────────────
        // 7. Event Log
        // ────────────────────────────────────────────────────────────────
        private void CheckEventLog()
        {
            // Four separate queries, each printing its own result and possibly adding an issue
            // through QueryEvents. The timediff limits are in milliseconds: 604800000 is 7 × 24 ×
            // 3600 × 1000, one week, and the WHEA query's 1209600000 is two weeks. The GPU query
            // matches every error-level record in the window and relies on gpuOnly to narrow it
            // down.
            SectionHeader(7, "ЖУРНАЛ СОБЫТИЙ (КРИТИЧЕСКИЕ ОШИБКИ, 7 ДНЕЙ)");

            // Kernel-Power (BSOD, sudden crash)
            QueryEvents("System",
                "*[System[Provider[@Name='Microsoft-Windows-Kernel-Power'] and (EventID=41 or EventID=6008) and " +
                "TimeCreated[timediff(@SystemTime) <= 604800000]]]",
                "Kernel-Power (краш/внезапное отключение)", true);

            // WHEA (hardware errors — CPU/RAM/PCIe)
            QueryEvents("System",
                "*[System[Provider[@Name='Microsoft-Windows-WHEA-Logger'] and (Level=1 or Level=2) and " +
                "TimeCreated[timediff(@SystemTime) <= 1209600000]]]",
                "WHEA (аппаратные ошибки, 14 дней)", true);

            // Disk errors
            QueryEvents("System",
                "*[System[(EventID=7 or EventID=11 or EventID=15 or EventID=51) and (Level=1 or Level=2) and " +
                "TimeCreated[timediff(@SystemTime) <= 604800000]]]",
                "Ошибки дисков (ID 7/11/15/51)", true, filterNoise: true);

            // GPU TDR events
            QueryEvents("System",
                "*[System[(Level=1 or Level=2) and TimeCreated[timediff(@SystemTime) <= 604800000]]]",
                "Ошибки GPU (nvlddmkm/dxgkrnl/...)", true, filterNoise: false, gpuOnly: true);
        }

        // Noisy background providers — non-hardware errors that spam the log
        private static readonly HashSet<string> NOISE_PROVIDERS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Server",                       // SMB errors
            "NetBT",                        // NetBIOS over TCP/IP errors
            "Kernel-Processor-Power",       // C-state residency warnings
        };

        // GPU-specific TDR / driver providers
        private static readonly HashSet<string> GPU_PROVIDERS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "nvlddmkm",
            "atikmpag",
            "atikmdag",
            "amdwddmg",
            "dxgkrnl",
            "dxgmms2",
            "igfx",
        };

        /// <summary>
        /// Reads matching records from logName and keeps at most 50 after filtering. It prints a
        /// count line whose colour depends on how many were found, then the kept lines, and
        /// optionally records an issue. gpuOnly keeps only GPU driver providers, and filterNoise
        /// drops selected background providers.
        /// </summary>
        private void QueryEvents(string logName, string xpath, string label, bool addIssue, bool filterNoise = false, bool gpuOnly = false)
        {
            // count and entries grow together, so count always equals entries.Count.
            int count = 0;
            List<string> entries = new List<string>();
            try
            {
                var query  = new EventLogQuery(logName, PathType.LogName, xpath);
                using (var reader = new EventLogReader(query))
                {
                    EventRecord ev;
                    const int MAX = 50;
                    // The cap counts only kept records, so filtered-out records do not use it up.
                    // Reading stops as soon as 50 have been kept, so the reported count is at most
                    // 50.
                    while (count < MAX && (ev = reader.ReadEvent()) != null)
                    {
                        // EventRecord is disposable; the using block releases each record even
                        // when a filter skips to the next one.
                        using (ev)
                        {
                            // A null provider name becomes an empty string, so the comparisons and
                            // formatting below always see a string. In gpuOnly mode, a record
                            // whose name is not in GPU_PROVIDERS is dropped after being read.
                            string provName = ev.ProviderName ?? "";

                            // Skip known background noise (SMB, NetBIOS, C-state warnings)
                            if (filterNoise && NOISE_PROVIDERS.Contains(provName))
                            {
                                // Within the noise set, Server records are skipped only for event
                                // 2505, while NetBT and Kernel-Processor-Power records are always
                                // skipped. Other Server events fall through and are kept.
                                if (string.Compare(provName, "Server", true) == 0 && ev.Id == 2505) continue;
                                if (string.Compare(provName, "NetBT", true) == 0) continue;
                                if (string.Compare(provName, "Kernel-Processor-Power", true) == 0) continue;
                            }

                            // For GPU label: only include actual GPU driver providers
                            if (gpuOnly && !GPU_PROVIDERS.Contains(provName)) continue;

                            string msg = "";
                            // FormatDescription can return null or throw when the provider's
                            // message resources are unavailable. Null becomes an empty string, and
                            // an exception becomes a placeholder.
                            try { msg = ev.FormatDescription() ?? ""; } catch { msg = "(описание недоступно)"; }
                            // Descriptions are cut to 180 characters plus an ellipsis. Any line
                            // breaks inside the description are kept.
                            if (msg.Length > 180) msg = msg.Substring(0, 180) + "...";

                            // TimeCreated is nullable; a record without a timestamp prints "?".
                            string timeStr = ev.TimeCreated.HasValue ? ev.TimeCreated.Value.ToString("dd.MM HH:mm") : "?";
                            entries.Add(string.Format("    [{0}] ID={1} {2}: {3}", timeStr, ev.Id, provName, msg));
                            count++;
                        }
                    }
                }
            }
            catch { } // Log may not be accessible — silent skip

            // Every exception is swallowed above, so a log that cannot be opened also lands here
            // and prints the no-events line. If reading failed midway, the records kept so far are
            // still reported.
            if (count == 0)
            {
                OK(label + ": нет событий");
            }
            else
            {
                // Three or more events make the count line red and the issue critical; one or two
                // give a yellow warning.
                bool serious = count >= 3;
                if (serious)
                    ERR(label + ": найдено " + count + " событий!");
                else
                    WARN(label + ": найдено " + count + " событий");

                // Print collected entries
                foreach (string e in entries) AL(e, Palette.Gray);

                if (addIssue)
                {
                    // One issue is added per label, not per event, however many records were kept.
                    issues.Add(new Issue(serious, "EventLog: " + label, "Найдено " + count + " событий за последние 7 дней",
                        "Изучите журнал событий Windows (eventvwr.msc) для подробностей."));
                }
            }
        }

        // ────────────────────────────────────────────────────────────────
        // 8. Boot Time (Microsoft-Windows-Diagnostics-Performance)
        // ────────────────────────────────────────────────────────────────
        private void CheckBootTime()
        {
            SectionHeader(8, "ВРЕМЯ ЗАГРУЗКИ WINDOWS");

            // shown counts printed boot records. It caps the output at five, decides whether the
            // slow-boot issue is added, and decides whether the unavailable hint is printed.
            int shown = 0;
            try
            {
                string xpath = @"*[System[Provider[@Name='Microsoft-Windows-Diagnostics-Performance'] and EventID=100 and " +
                               "TimeCreated[timediff(@SystemTime) <= 604800000]]]";
                // Boot records come from the Diagnostics-Performance operational channel rather
                // than the System log. Any failure to open or read it is swallowed below.
                var query  = new EventLogQuery("Microsoft-Windows-Diagnostics-Performance/Operational",
                                               PathType.LogName, xpath);
                using (var reader = new EventLogReader(query))
                {
                    EventRecord ev;
                    // The while condition has no cap; the shown check at the end of the body stops
                    // the loop after five records.
                    while ((ev = reader.ReadEvent()) != null)
                    {
                        using (ev)
                        {
                            // Try to parse BootTime from properties or formatted message
                            long bootMs = 0;
                            try
                            {
                                // Properties[5] = BootTime in ms for event 100
                                var props = ev.Properties;
                                // Property index 5 is read as the boot time in milliseconds. Fewer
                                // than six properties, or a value that is not numeric, leaves
                                // bootMs at 0 and triggers the text fallback.
                                if (props != null && props.Count > 5)
                                    bootMs = Convert.ToInt64(props[5].Value);
                            }
                            catch { }

                            if (bootMs <= 0)
                            {
                                // Fallback: parse from formatted message
                                try
                                {
                                    string msg = ev.FormatDescription() ?? "";
                                    // The search is case-sensitive and looks only for these two
                                    // literal labels in the formatted message.
                                    int idx = msg.IndexOf("Boot Duration");
                                    if (idx < 0) idx = msg.IndexOf("BootDuration");
                                    if (idx >= 0)
                                    {
                                        int colon = msg.IndexOf(":", idx);
                                        if (colon >= 0)
                                        {
                                            string tail = "";
                                            // Scans at most 24 characters after the colon,
                                            // skipping leading non-digits and stopping at the
                                            // first non-digit once digits have begun. From "Boot
                                            // Duration : 35123ms" it collects 35123.
                                            for (int k = colon + 1; k < msg.Length && k < colon + 25; k++)
                                            {
                                                char c = msg[k];
                                                if (char.IsDigit(c)) tail += c;
                                                else if (tail.Length > 0) break;
                                            }
                                            // If long.Parse overflows on a very long run of
                                            // digits, the exception is caught below and bootMs
                                            // stays at 0.
                                            if (tail.Length > 0) bootMs = long.Parse(tail);
                                        }
                                    }
                                }
                                catch { }
                            }

                            string timeStr = ev.TimeCreated.HasValue ? ev.TimeCreated.Value.ToString("dd.MM.yyyy HH:mm") : "?";

                            // Thresholds: over 120 s is a warning, over 60 s is an info line, and
                            // anything else is OK. The 35123 ms example gives 35.1 s and prints as
                            // OK.
                            if (bootMs > 0)
                            {
                                double sec = bootMs / 1000.0;
                                if (sec > 120)
                                {
                                    WARN(string.Format("Загрузка {0}: {1:0.0} с — медленная!", timeStr, sec));
                                    // Only the first record read can add the slow-boot issue.
                                    // Later slow boots still show as warnings but do not appear in
                                    // the summary.
                                    if (shown == 0)
                                        issues.Add(new Issue(false, "Медленная загрузка Windows", string.Format("{0:0.0} сек.", sec),
                                            "1) msconfig → Автозагрузка — отключите лишние программы\n       2) Включите быстрый запуск в Питании\n       3) Дефрагментируйте HDD или проверьте SSD на здоровье"));
                                }
                                else if (sec > 60)
                                    INFO(string.Format("Загрузка {0}: {1:0.0} с", timeStr, sec));
                                else
                                    OK(string.Format("Загрузка {0}: {1:0.0} с", timeStr, sec));
                            }
                            else
                            {
                                // Records without a usable duration still count toward the five
                                // shown.
                                INFO(string.Format("Загрузка {0}: данные Boot Duration недоступны", timeStr));
                            }

                            shown++;
                            if (shown >= 5) break;
                        }
                    }
                }
            }
            catch { } // Log missing or restricted

            // Printed both when the log cannot be read and when it has no event 100 from the last
            // week.
            if (shown == 0)
                HINT("Время загрузки: журнал Diagnostics-Performance/Operational недоступен или пуст.");
        }

        // ────────────────────────────────────────────────────────────────
        // 9. Summary
        // ────────────────────────────────────────────────────────────────
        private void PrintSummary()
        {
            // Separate critical / warnings
            List<Issue> crit = new List<Issue>();
            // Splitting the list by IsCritical keeps the order in which the checks added issues,
            // so items in each group follow check order.
            List<Issue> warn = new List<Issue>();
            foreach (Issue i in issues)
                if (i.IsCritical) crit.Add(i); else warn.Add(i);

            AL("",  Palette.White);
            AL("  ╔══════════════════════════════════════════════════════╗", Palette.Cyan);
            AL("  ║  ИТОГОВЫЙ ОТЧЁТ                                      ║", Palette.Cyan);
            AL("  ╚══════════════════════════════════════════════════════╝", Palette.Cyan);
            AL("",  Palette.White);

            // The all-clear message depends only on the issues list. Hints, such as a missing
            // temperature or SMART reading, do not prevent it.
            if (crit.Count == 0 && warn.Count == 0)
            {
                OK("Критических проблем и предупреждений не обнаружено.");
                OK("Система выглядит исправной по всем проверенным параметрам.");
            }
            else
            {
                if (crit.Count > 0)
                {
                    ERR("КРИТИЧЕСКИЕ ПРОБЛЕМЫ [" + crit.Count + "]:");
                    int n = 1;
                    foreach (Issue i in crit)
                    {
                        AL("",  Palette.White);
                        ERR("  " + n + ") " + i.Title);
                        AL("       " + i.Detail, Palette.Red);
                        // An empty remedy text skips the heading. Splitting on '\n' and trimming
                        // turns each embedded newline-plus-spaces sequence into its own indented
                        // line.
                        if (i.Fix.Length > 0)
                        {
                            AL("       Что делать:", Palette.Yellow);
                            foreach (string line in i.Fix.Split('\n'))
                                AL("         " + line.Trim(), Palette.Yellow);
                        }
                        n++;
                    }
                }
                // This blank line is printed even when there are no critical items, so the warning
                // block is always separated from the header.
                AL("",  Palette.White);
                if (warn.Count > 0)
                {
                    WARN("ПРЕДУПРЕЖДЕНИЯ [" + warn.Count + "]:");
                    int n = 1;
                    foreach (Issue i in warn)
                    {
                        AL("",  Palette.White);
                        WARN("  " + n + ") " + i.Title);
                        AL("       " + i.Detail, Palette.Yellow);
                        if (i.Fix.Length > 0)
                        {
                            AL("       Рекомендация:", Palette.Gray);
                            foreach (string line in i.Fix.Split('\n'))
                                AL("         " + line.Trim(), Palette.Gray);
                        }
                        n++;
                    }
                }
            }

            AL("",  Palette.White);
            AL("  ──────────────────────────────────────────────────────", Palette.Border);
            // The totals come from the two groups. The local timestamp marks when the summary was
            // produced, not when the run started.
            AL(string.Format("  Итого: {0} критических  |  {1} предупреждений  |  {2}",
                crit.Count, warn.Count, DateTime.Now.ToString("dd.MM.yyyy HH:mm")), Palette.Cyan);
            AL("  ──────────────────────────────────────────────────────", Palette.Border);
        }

        // ────────────────────────────────────────────────────────────────
        // Utility
        // ────────────────────────────────────────────────────────────────
        private static string SafeStr(object o)
        {
            // Null and whitespace-only values both map to "?", so callers cannot tell a missing
            // WMI property from an empty one. GetDriveLetters relies on this marker to drop empty
            // entries.
            if (o == null) return "?";
            string s = o.ToString().Trim();
            return s.Length > 0 ? s : "?";
        }

        /// <summary>
        /// Maps a physical disk's DeviceID to its drive letters by walking two WMI associations:
        /// from the disk to its partitions, then from each partition to its logical disks.
        /// </summary>
        private static string GetDriveLetters(string diskDeviceId)
        {
            // diskDeviceId looks like \\.\PHYSICALDRIVE0 — we can get logical drive letters via WMI
            List<string> letters = new List<string>();
            try
            {
                // WQL string literals need backslashes and single quotes escaped, so
                // \\.\PHYSICALDRIVE0 is sent as \\\\.\\PHYSICALDRIVE0.
                string devEscaped = diskDeviceId.Replace("\\", "\\\\").Replace("'", "\\'");
                using (var mos = new ManagementObjectSearcher(
                    "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + devEscaped + "'} " +
                    "WHERE AssocClass=Win32_DiskDriveToDiskPartition"))
                using (ManagementObjectCollection parts = mos.Get())
                    foreach (ManagementObject part in parts)
                    {
                        // Partition IDs are escaped in the same way before being embedded in the
                        // second association query.
                        string partId = SafeStr(part["DeviceID"]).Replace("\\", "\\\\").Replace("'", "\\'");
                        using (var mos2 = new ManagementObjectSearcher(
                            "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partId + "'} " +
                            "WHERE AssocClass=Win32_LogicalDiskToPartition"))
                        using (ManagementObjectCollection logical = mos2.Get())
                            foreach (ManagementObject ld in logical)
                            {
                                string drv = SafeStr(ld["DeviceID"]);
                                // Only real IDs are kept; SafeStr's "?" marker is filtered out.
                                if (drv != "?" && drv.Length > 0) letters.Add(drv);
                            }
                    }
            }
            catch { }

            // Letters are joined with two spaces, for example "C:  D:". An empty string means
            // either that no letters were found or that a WMI error was swallowed; CheckDisks
            // treats both as having no partition suffix.
            return letters.Count > 0 ? string.Join("  ", letters.ToArray()) : "";
        }
    }
} // end namespace HardwareDiag
