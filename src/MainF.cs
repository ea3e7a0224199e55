/*
 * Runs the application as a tray-resident form that hosts a WCF web HTTP service and offers device
 * maintenance actions through the tray menu. On load it clears a temp folder, applies the
 * configured language and minimizes to the tray. When a service URL is configured, it checks the
 * fiscal and EFT settings, enables menu items to match and opens the service host. Opening the
 * host also starts a background worker that periodically uploads fiscal temp files. Each device
 * action stops the service and that worker, calls the device on the UI thread behind a wait form
 * painted by another worker, reports the result and restarts the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Windows.Forms;
using TorraRo.Efts;
using TorraRo.FiscalFiles;
using TorraRo.Service;
using Microsoft.Win32;

namespace TorraRo
{
    public partial class MainF : Form
    {
        /// <summary>
        /// Loads the setup lazily through miServiceHelper on first access and caches it in _Setup;
        /// setting _Setup to null forces the next access to reload it, which miSetup_Click does
        /// after the setup dialog is confirmed.
        /// </summary>
        public miTorraRoSetup Setup
        {
            get
            {
                if (_Setup == null)
                {
                    _Setup = miServiceHelper.GetSetup();
                }
                return _Setup;
            }
        }

        /// <summary>
        /// Set only by Exit and by session end; while false, OnClosing turns every close request
        /// into a minimize.
        /// </summary>
        private bool _AllowClose;
        /// <summary>
        /// The open host for the web service; null whenever the service is stopped, so StopService
        /// can be called repeatedly.
        /// </summary>
        private ServiceHost _ServiceHost;
        private BackgroundWorker _TmpWorker;
        /// <summary>
        /// True only while UploadTmpFiles runs on the worker thread; volatile because StopTmpWorker
        /// polls it from the UI thread.
        /// </summary>
        private volatile bool _IsSendingTmp;
        /// <summary>
        /// Worker whose thread owns and repaints the wait form; CloseWaitForm cancels it.
        /// </summary>
        private BackgroundWorker _WaitWorker;
        private miTorraRoSetup _Setup;
        bool _FiscalOK = true;
        bool _EftOK = true;

        public MainF()
        {
            InitializeComponent();
            this.Icon = Resources.esmart;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The PDF print test item stays hidden at runtime.
            testPdfToolStripMenuItem.Visible = false;
            EmptyDirectories();
            SetLanguage();
            this.Resize += MainF_Resize;
            Application.ApplicationExit += Application_ApplicationExit;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            notifyIcon1.Icon = Resources.esmart;
            notifyIcon1.Text = Application.ProductName;
            // Minimizing raises Resize, and MainF_Resize then hides the window and shows the tray
            // icon, so the form starts in the tray.
            this.WindowState = FormWindowState.Minimized;
            // Without a configured service URL nothing is validated or started, and the menu items
            // keep their designer enabled state.
            if (Setup != null && !String.IsNullOrEmpty(Setup.ServiceUrl))
            {
                StartServiceWithInitialize(false);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // On Windows shutdown the application exits at once, which raises ApplicationExit and
            // releases the wait form and service host.
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                Application.Exit();
                return;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancelling here and minimizing sends the window back to the tray instead of closing
            // it.
            if (!_AllowClose)
            {
                this.WindowState = FormWindowState.Minimized;
                e.Cancel = true;
            }
        }

        private void MainF_Resize(object sender, EventArgs e)
        {
            // Hidden from both the taskbar and the screen while minimized; the tray icon and its
            // context menu are then the only way to reach the form.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                this.Hide();
                notifyIcon1.Visible = true;
            }
            else
            {
                this.ShowInTaskbar = true;
            }
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            ReleaseResources();
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Allows the close that follows session end to go through instead of being cancelled
            // by OnClosing.
            _AllowClose = true;
            ReleaseResources();
        }

        /// <summary>
        /// Deletes the files directly inside Temp\FilesToSign under the application folder, leaving
        /// any subfolders, and creates the folder when it does not exist yet.
        /// </summary>
        private void EmptyDirectories()
        {
            String sTempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "FilesToSign");
            DirectoryInfo diTemp = new DirectoryInfo(sTempFolder);
            if (diTemp.Exists)
            {
                foreach (FileInfo fiFile in diTemp.EnumerateFiles())
                {
                    fiFile.Delete();
                }
            }
            else
            {
                Directory.CreateDirectory(sTempFolder);
            }
        }

        /// <summary>
        /// Changes culture only on the calling thread and only when its UI culture name differs
        /// from Setup.LanguageCode; menu texts are reloaded only in that case.
        /// </summary>
        private void SetLanguage()
        {
            System.Threading.Thread currentThread = System.Threading.Thread.CurrentThread;
            if (currentThread.CurrentUICulture.Name != Setup.LanguageCode)
            {
                CultureInfo culture = new CultureInfo(Setup.LanguageCode);
                currentThread.CurrentCulture = culture;
                currentThread.CurrentUICulture = culture;
                FixMenuControls();
            }
        }

        /// <summary>
        /// The designer applies localized resources with the thread's UI culture at the time
        /// InitializeComponent runs, so a fresh MainF built after the culture change carries menu
        /// texts in the new language. Texts are copied by index, two levels deep, which relies on
        /// both instances having the same menu layout. Separators fail the ToolStripMenuItem cast
        /// and are skipped; for example item 2, the fiscal submenu, gets its own text and the text
        /// of each of its dropdown items.
        /// </summary>
        private void FixMenuControls()
        {
            using (MainF main = new MainF())
            {
                for (int i = 0; i < contextMenuStrip1.Items.Count; i++)
                {
                    ToolStripMenuItem msMenu = contextMenuStrip1.Items[i] as ToolStripMenuItem;
                    if (msMenu != null)
                    {
                        msMenu.Text = main.contextMenuStrip1.Items[i].Text;
                        for (int j = 0; j < msMenu.DropDownItems.Count; j++)
                        {
                            ToolStripMenuItem msMenuEx = msMenu.DropDownItems[j] as ToolStripMenuItem;
                            if (msMenuEx != null)
                            {
                                msMenuEx.Text = (main.contextMenuStrip1.Items[i] as ToolStripMenuItem).DropDownItems[j].Text;
                            }
                        }
                    }
                }
            }
        }

        private void ReleaseResources()
        {
            // The wait form is closed before the host is stopped, which in turn stops the temp
            // upload worker.
            CloseWaitForm();
            StopService();
        }

        /// <summary>
        /// The callback runs on a thread-pool thread, and any exception it throws is caught and
        /// dropped here, so the caller gets no result or error back.
        /// </summary>
        private void RunTask(Action callback)
        {
            ThreadPool.QueueUserWorkItem(cstate =>
            {
                try
                {
                    callback();
                }
                catch
                {
                }
            }, null);
        }

        private void StartServiceWithInitialize(bool withMessage)
        {
            // Fiscal checks run in order: an unset kind (-1) or empty serial number, then a
            // missing IP address for Ethernet or port 0 for serial, and only then a live device
            // test without signature. For example, a serial device with port 0 is marked not OK
            // without contacting it.
            if (Setup.FiscalSetup.Kind == -1 || String.IsNullOrEmpty(Setup.FiscalSetup.SerialNo))
            {
                _FiscalOK = false;
            }
            else if (String.IsNullOrEmpty(Setup.FiscalSetup.SerialNo) || (Setup.FiscalSetup.ConnectionType == miFiscalConnectionTypeEnum.Ethernet && String.IsNullOrEmpty(Setup.FiscalSetup.IPAddress)) || (Setup.FiscalSetup.ConnectionType == miFiscalConnectionTypeEnum.Serial && Setup.FiscalSetup.Port == 0))
            {
                _FiscalOK = false;
            }
            else
            {
                ImiFiscalMethods fsDev = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
                String sError = null;
                if (!fsDev.TestDevice(false, null, out sError))
                {
                    _FiscalOK = false;
                    // Warnings are shown only when called after the setup dialog; at startup a
                    // failed test just disables the fiscal menu items.
                    if (withMessage)
                    {
                        ShowInfo(sError, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    _FiscalOK = true;
                }
            }
            // EFT counts as configured when its kind is above -1 and the address or COM port for
            // its connection type is set; no live EFT test is run here.
            _EftOK = Setup.EftSetup.Kind > -1;
            if (_EftOK)
            {
                if (Setup.EftSetup.ConnectionType == miEftPosConnectionTypeEnum.Ethernet && String.IsNullOrEmpty(Setup.EftSetup.IPAddress))
                {
                    _EftOK = false;
                }
                else if (Setup.EftSetup.ConnectionType == miEftPosConnectionTypeEnum.Serial && Setup.EftSetup.ComPort == 0)
                {
                    _EftOK = false;
                }
            }
            FixMenusEnabled();
            // The service starts even when neither device is usable; only the menus and the temp
            // upload worker depend on the flags.
            StartService();
        }

        private void FixMenusEnabled()
        {
            miFiscalTest.Enabled = _FiscalOK;
            miFiscalVerify.Enabled = _FiscalOK;
            miFiscalZreport.Enabled = _FiscalOK;
            miFiscalUploadSfile.Enabled = _FiscalOK;
            miFiscalUploadInfo.Enabled = _FiscalOK;
            miEftTest.Enabled = _EftOK;
        }

        /// <summary>
        /// A throwaway topmost form owned by this one parents the message box, so the box comes to
        /// the front even while the main window is hidden in the tray. Since it is owned, it also
        /// counts in OwnedForms while shown, which keeps the menu handlers from re-entering. The
        /// caption is this form's Text.
        /// </summary>
        private void ShowInfo(String sInfo, MessageBoxIcon boxKind)
        {
            using (System.Windows.Forms.Form owner = new System.Windows.Forms.Form())
            {
                owner.Owner = this;
                owner.TopMost = true;
                MessageBox.Show(owner, sInfo, this.Text, MessageBoxButtons.OK, boxKind);
            }
        }

        /// <summary>
        /// The caption and the UI culture name are passed as the worker argument because culture is
        /// set per thread and the worker thread should create the wait form in the same language.
        /// </summary>
        private void ShowWaitForm(String sWork)
        {
            _WaitWorker = new BackgroundWorker();
            _WaitWorker.WorkerSupportsCancellation = true;
            _WaitWorker.DoWork += WaitWorker_DoWork;
            List<Object> lsArg = new List<Object>();
            lsArg.Add(sWork);
            lsArg.Add(Thread.CurrentThread.CurrentUICulture.Name);
            _WaitWorker.RunWorkerAsync(lsArg);
        }

        /// <summary>
        /// The wait form is created and owned by the worker thread, which runs no message loop, so
        /// the loop repaints it by calling Refresh every 100 ms until cancellation is requested,
        /// then hides and disposes it on the same thread.
        /// </summary>
        private void WaitWorker_DoWork(Object sender, DoWorkEventArgs e)
        {
            List<Object> lsArg = e.Argument as List<Object>;
            String sWork = (String)lsArg[0];
            String sCulture = (String)lsArg[1];
            Thread.CurrentThread.CurrentCulture = new CultureInfo(sCulture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(sCulture);
            WaitForm waitFormTo = new WaitForm();
            waitFormTo.UpdateWorkCaption(sWork);
            waitFormTo.Show();
            waitFormTo.Update();
            BackgroundWorker bWorker = sender as BackgroundWorker;
            while (!bWorker.CancellationPending)
            {
                waitFormTo.Refresh();
                Thread.Sleep(100);
            }
            waitFormTo.Hide();
            waitFormTo.Dispose();
            e.Cancel = true;
        }

        /// <summary>
        /// Requests cancellation and sleeps 100 ms, one polling interval of WaitWorker_DoWork,
        /// before disposing the worker; it does not wait for the form to be gone.
        /// </summary>
        private void CloseWaitForm()
        {
            if (_WaitWorker != null)
            {
                _WaitWorker.CancelAsync();
                Thread.Sleep(100);
                _WaitWorker.Dispose();
            }
        }

        private void StartService()
        {
            // Culture is applied again here because StartService is also called directly by the
            // menu handlers, not only after SetLanguage.
            System.Threading.Thread currentThread = System.Threading.Thread.CurrentThread;
            if (currentThread.CurrentUICulture.Name != Setup.LanguageCode)
            {
                CultureInfo culture = new CultureInfo(Setup.LanguageCode);
                currentThread.CurrentCulture = culture;
                currentThread.CurrentUICulture = culture;
            }

            // These ServicePointManager settings are process wide and affect every outgoing HTTP
            // connection, including device and upload calls.
            System.Net.ServicePointManager.DefaultConnectionLimit = 100000;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 |
                                                              System.Net.SecurityProtocolType.Tls12;
            try
            {
                String sServiceAddress = miServiceHelper.GetServiceAddress(_Setup.ServiceUrl);
                // Metadata is published both by HTTP GET and by a MEX endpoint at the relative
                // address MEX under the service base address.
                _ServiceHost = new ServiceHost(typeof(miTorraRoServiceHost), new Uri(sServiceAddress));
                ServiceMetadataBehavior smBehavior = new ServiceMetadataBehavior();
                smBehavior.HttpGetEnabled = true;
                _ServiceHost.Description.Behaviors.Add(smBehavior);
                _ServiceHost.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexHttpBinding(), "MEX");

                // No transport security, size and reader quotas raised to Int32.MaxValue and
                // 10-minute timeouts, so large payloads and slow device calls are not cut off by
                // the binding. Cross-domain script access allows JSONP-style calls from browser
                // pages.
                WebHttpBinding wbBinding = new WebHttpBinding(WebHttpSecurityMode.None);
                wbBinding.MaxReceivedMessageSize = Int32.MaxValue;
                wbBinding.MaxBufferSize = Int32.MaxValue;
                wbBinding.CloseTimeout = TimeSpan.FromMinutes(10);
                wbBinding.SendTimeout = TimeSpan.FromMinutes(10);
                wbBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                wbBinding.MaxBufferPoolSize = Int32.MaxValue;
                wbBinding.ReaderQuotas.MaxDepth = Int32.MaxValue;
                wbBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                wbBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
                wbBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
                wbBinding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
                wbBinding.CrossDomainScriptAccessEnabled = true;
                ServiceEndpoint seEndPoint = _ServiceHost.AddServiceEndpoint(typeof(ImiTorraRoService), wbBinding, sServiceAddress);
                WebHttpBehavior beBehavior = new WebHttpBehavior();
                // JSON in both directions with wrapped request bodies, so each operation's
                // parameters arrive as named members of one JSON object; faults are returned to
                // the client and a help page is published.
                beBehavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
                beBehavior.DefaultOutgoingRequestFormat = WebMessageFormat.Json;
                beBehavior.DefaultBodyStyle = WebMessageBodyStyle.WrappedRequest;
                beBehavior.FaultExceptionEnabled = true;
                beBehavior.HelpEnabled = true;
                seEndPoint.Behaviors.Add(beBehavior);
                ServiceThrottlingBehavior thBehavior = new ServiceThrottlingBehavior();
                thBehavior.MaxConcurrentSessions = 10000;
                thBehavior.MaxConcurrentCalls = 10000;
                thBehavior.MaxConcurrentInstances = 10000;
                _ServiceHost.Description.Behaviors.Add(thBehavior);
                // Adds the handler to any channel dispatcher that already exists before Open.
                IErrorHandler errorHandler = new miTorraRoServiceErrorHandler();
                foreach (ChannelDispatcherBase cdb in _ServiceHost.ChannelDispatchers)
                {
                    ChannelDispatcher cd = cdb as ChannelDispatcher;
                    if (cd != null)
                    {
                        cd.ErrorHandlers.Add(errorHandler);
                    }
                }
                // Mono reads no behavior attributes from the service class, and there are no channel
                // dispatchers before Open(): the attribute adds the handler while the host opens.
                if (_ServiceHost.Description.Behaviors.Find<miErrorHandlerAttribute>() == null)
                {
                    _ServiceHost.Description.Behaviors.Add(new miErrorHandlerAttribute(typeof(miTorraRoServiceErrorHandler)));
                }
                // Opening the host comes before the temp upload worker starts, so no upload runs
                // when the host fails to open.
                _ServiceHost.Open();
                StartTmpWorker();
            }
            catch (Exception ex)
            {
                // Any failure tears down the partly built host and the worker, then is rethrown as
                // a FaultException carrying only the original message.
                StopService();
                throw new FaultException(ex.Message);
            }
        }

        private void StopService()
        {
            // The temp worker is stopped first, which waits for any upload in progress to finish.
            StopTmpWorker();
            if (_ServiceHost != null)
            {
                // A faulted host is aborted because Close on a faulted communication object
                // throws.
                if (_ServiceHost.State == CommunicationState.Faulted)
                {
                    _ServiceHost.Abort();
                }
                else
                {
                    _ServiceHost.Close();
                }
                _ServiceHost = null;
            }
        }

        /// <summary>
        /// The upload loop runs only when the fiscal device passed validation, UploadStmpFile is
        /// nonzero and both the GsisAddress and GsisAesKey settings are filled in.
        /// </summary>
        private void StartTmpWorker()
        {
            if (!_FiscalOK)
            {
                return;
            }
            if (Setup.FiscalSetup.UploadStmpFile == 0 || String.IsNullOrEmpty(Setup.FiscalSetup.GsisAddress) || String.IsNullOrEmpty(Setup.FiscalSetup.GsisAesKey))
            {
                return;
            }
            _TmpWorker = new BackgroundWorker();
            _TmpWorker.WorkerSupportsCancellation = true;
            _TmpWorker.DoWork += TmpWorker_DoWork;
            _TmpWorker.RunWorkerCompleted += TmpWorker_RunWorkerCompleted;
            _TmpWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Each pass reads the stored upload info and decides whether an upload is due, uploads if
        /// so, then waits nSeconds in 5-second steps. When neither LastPost nor Period is known,
        /// the period is first asked from the device; if that fails, an upload is tried at once.
        /// </summary>
        private void TmpWorker_DoWork(Object sender, DoWorkEventArgs e)
        {
            int nSeconds = 5;
            BackgroundWorker bwOwner = sender as BackgroundWorker;
            ImiFiscalMethods fsMethods = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
            while (!bwOwner.CancellationPending)
            {
                miFiscalTmpUploadInfo fuFile = miFiscalHelper.GetTmpUploadInfo();
                Boolean bSend = false;
                Boolean bContinue = true;
                if (fuFile.LastPost == null && fuFile.Period == null)
                {
                    if (!fsMethods.GetTmpFilesPeriod())
                    {
                        bContinue = false;
                        bSend = true;
                    }
                    else
                    {
                        fuFile = miFiscalHelper.GetTmpUploadInfo();
                        bContinue = true;
                    }
                }
                if (bContinue)
                {
                    // A period of 0 ends the worker for good until the service is started again.
                    if (fuFile.Period == 0)
                    {
                        break;
                    }
                    DateTime dtLastPost = (DateTime)fuFile.LastPost;
                    // For example, with LastPost 10:00, Period 30 and now 10:20, the next post is
                    // 10:30, tsDiff is -600 s, no upload happens and the loop waits 600 s before
                    // checking again.
                    DateTime dtNextPost = dtLastPost.AddMinutes((Int32)fuFile.Period);
                    TimeSpan tsDiff = DateTime.Now - dtNextPost;
                    bSend = tsDiff.TotalSeconds >= 0;
                    if (!bSend)
                    {
                        nSeconds = Convert.ToInt32(-1 * tsDiff.TotalSeconds);
                    }
                }
                if (bSend)
                {
                    try
                    {
                        _IsSendingTmp = true;
                        String sError = null;
                        // The return value sets the next wait: 0 ends the loop, a positive value
                        // is a wait in minutes (2 gives 120 s), and a negative value waits one
                        // stored period in minutes, or 300 s when no period is known.
                        Int32 fUploadRet = fsMethods.UploadTmpFiles(out sError);
                        _IsSendingTmp = false;
                        if (fUploadRet == 0)
                        {
                            break;
                        }
                        if (fUploadRet > 0)
                        {
                            nSeconds = fUploadRet * 60;
                        }
                        else if (fUploadRet < 0)
                        {
                            if (fuFile.Period != null)
                            {
                                nSeconds = (Int32)fuFile.Period * 60;
                            }
                            else
                            {
                                nSeconds = 300;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Waits as after a failed upload, instead of retrying at once.
                        miFiscalHelper.AppendErrorLog("UploadTmpFiles", ex.Message);
                        nSeconds = fuFile.Period != null ? (Int32)fuFile.Period * 60 : 300;
                    }
                    finally
                    {
                        _IsSendingTmp = false;
                    }
                }
                if (bwOwner.CancellationPending)
                {
                    // Marks the worker result as cancelled; the loop condition then ends the loop
                    // after the wait below is skipped.
                    e.Cancel = true;
                }
                // Waits are checked in 5-second steps, so cancellation is noticed within 5 s and
                // waits round up to a multiple of 5; for example 7 s becomes two sleeps, 10 s in
                // total.
                while (!bwOwner.CancellationPending && nSeconds > 0)
                {
                    Thread.Sleep(5000);
                    nSeconds -= 5;
                }
            }
        }

        private void TmpWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Clears the flag once the worker has ended, by any path, so StopTmpWorker cannot keep
            // waiting on it.
            _IsSendingTmp = false;
        }

        /// <summary>
        /// Requests cancellation and blocks the calling thread, polling every 500 ms, only while an
        /// upload is in progress; it does not wait for the worker to leave its sleep.
        /// </summary>
        private void StopTmpWorker()
        {
            if (_TmpWorker != null)
            {
                _TmpWorker.CancelAsync();
                while (_IsSendingTmp)
                {
                    Thread.Sleep(500);
                }
                _TmpWorker.Dispose();
            }
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            // Lets OnClosing allow the close; Application.Exit then raises ApplicationExit, which
            // releases the service and wait form.
            _AllowClose = true;
            Application.Exit();
        }

        private void miSetup_Click(object sender, EventArgs e)
        {
            // Skipped while any form owned by this one is open, such as a dialog or a message box
            // from ShowInfo, so actions cannot overlap.
            if (OwnedForms.Length != 0) return;
            using (SetupF sfDialog = new SetupF())
            {
                sfDialog.Setup = Setup;
                if (sfDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // After a confirmed setup the cached setup is dropped and reloaded, the
                    // service is stopped, the new language is applied (relabelling the menus when
                    // it changed), and the devices are checked again with warnings before the
                    // service restarts.
                    _Setup = null;
                    StopService();
                    SetLanguage();
                    StartServiceWithInitialize(true);
                }
            }
        }

        private void testPdfToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (OwnedForms.Length != 0) return;
            String sFile = null;
            using (System.Windows.Forms.OpenFileDialog ofdDialog = new System.Windows.Forms.OpenFileDialog())
            {
                ofdDialog.Filter = "Pdf files(*.pdf)| *.pdf";
                if (ofdDialog.ShowDialog(this) == DialogResult.OK)
                {
                    sFile = ofdDialog.FileName;
                }
            }
            if (String.IsNullOrEmpty(sFile)) return;
            try
            {
                PrinterSettings psPrint = new PrinterSettings();
                // Prints the chosen PDF to the named printer, scaled to fit, with a message after
                // loading and after printing; any error is shown with its stack trace.
                psPrint.PrinterName = "Microsoft Print to PDF";
                using (DevExpress.Pdf.PdfDocumentProcessor pdfDoc = new DevExpress.Pdf.PdfDocumentProcessor())
                {
                    pdfDoc.LoadDocument(sFile);
                    ShowInfo("Loaded pdf", MessageBoxIcon.Information);
                    DevExpress.Pdf.PdfPrinterSettings ppsSettings = new DevExpress.Pdf.PdfPrinterSettings(psPrint);
                    ppsSettings.ScaleMode = DevExpress.Pdf.PdfPrintScaleMode.Fit;
                    pdfDoc.Print(ppsSettings);
                    ShowInfo("Printed pdf", MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                ShowInfo(ex.Message + System.Environment.NewLine + ex.StackTrace, MessageBoxIcon.Stop);
            }
        }

        private void miFiscalTest_Click(object sender, EventArgs e)
        {
            if (OwnedForms.Length != 0) return;
            // The service and temp upload worker are stopped for the duration of the test so the
            // device is not used by both at once; the service is restarted even when the dialog is
            // cancelled or no option is chosen.
            StopService();
            bool bCheckComm = false;
            bool bGetSignature = false;
            string sTin = null;
            using (CheckParamsF cpfDialog = new CheckParamsF())
            {
                if (cpfDialog.ShowDialog(this) == DialogResult.OK)
                {
                    bCheckComm = cpfDialog.CheckComm;
                    bGetSignature = cpfDialog.GetSignature;
                    sTin = cpfDialog.CompanyTin;
                }
            }
            // A test runs only when communication check or signature retrieval was chosen;
            // signature retrieval uses the company TIN entered in the dialog.
            if (bCheckComm | bGetSignature)
            {
                ShowWaitForm(miFiscalTest.Text);
                string sErr = null;
                ImiFiscalMethods fsDevice = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
                Boolean bSucc = fsDevice.TestDevice(bGetSignature, sTin, out sErr);
                CloseWaitForm();
                if (!bSucc)
                {
                    ShowInfo(String.Format(Resources.sErrorCheckDevice, sErr), MessageBoxIcon.Stop);
                }
                else
                {
                    ShowInfo(Resources.sOKCheckDevice, MessageBoxIcon.Information);
                }
            }
            StartService();
        }

        private void miFiscalVerify_Click(object sender, EventArgs e)
        {
            if (OwnedForms.Length != 0) return;
            StopService();
            bool bVerify = false;
            short? nFromZ = null;
            short? nToZ = null;
            // Only ALGOBOX devices ask for a Z range; DIGINET verifies with both bounds null, and
            // any other kind verifies nothing but still restarts the service.
            if (Setup.FiscalSetup.Kind == miFiscalHelper.FiscalKind_ALGOBOX)
            {
                using (VerifyFilesF cpfDialog = new VerifyFilesF())
                {
                    if (cpfDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        bVerify = true;
                        nFromZ = cpfDialog.FromZ;
                        nToZ = cpfDialog.ToZ;
                    }
                }
            }
            else if (Setup.FiscalSetup.Kind == miFiscalHelper.FiscalKind_DIGINET)
            {
                bVerify = true;
            }
            if (bVerify)
            {
                ImiFiscalMethods fsDevice = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
                String sErr = null;
                if (!fsDevice.CheckDeviceFiles(nFromZ, nToZ, out sErr))
                {
                    ShowInfo(String.Format(Resources.sErrorVerifyFiles, sErr), MessageBoxIcon.Stop);
                }
                else
                {
                    ShowInfo(Resources.sOKVerifyFiles, MessageBoxIcon.Information);
                }
            }
            StartService();
        }

        private void miFiscalZreport_Click(object sender, EventArgs e)
        {
            if (OwnedForms.Length != 0) return;
            StopService();
            ShowWaitForm(miFiscalZreport.Text);
            ImiFiscalMethods fsDevice = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
            String sError = String.Empty;
            // The Z report is issued synchronously on the UI thread while the wait form is painted
            // by its own worker.
            Boolean bSucc = fsDevice.IssueZReport(out sError);
            CloseWaitForm();
            if (!bSucc)
            {
                ShowInfo(String.Format(Resources.sErrorZreport, sError), MessageBoxIcon.Stop);
            }
            else
            {
                ShowInfo(Resources.sOKZreport, MessageBoxIcon.Information);
            }
            StartService();
        }

        private void miFiscalUploadSfile_Click(object sender, EventArgs e)
        {
            if (OwnedForms.Length != 0) return;
            StopService();
            ShowWaitForm(miFiscalUploadSfile.Text); 
            ImiFiscalMethods fsDevice = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
            String sError = null;
            String sFile = null;
            // Any file reported through sFile is not used here; only success or failure is shown.
            Boolean bSucc = fsDevice.UploadSFile(out sError, out sFile);
            CloseWaitForm();
            if (!bSucc)
            {
                ShowInfo(String.Format(Resources.sErrorSUpload, sError), MessageBoxIcon.Stop);
            }
            else
            {
                ShowInfo(Resources.sOKSUpload, MessageBoxIcon.Information);
            }
            StartService();
        }
        
        private void miFiscalUploadInfo_Click(object sender, EventArgs e)
        {
            if (OwnedForms.Length != 0) return;
            StopService();
            ShowWaitForm(miFiscalUploadInfo.Text);
            ImiFiscalMethods fsDevice = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
            String sError = null;
            // Failure is judged by a non-empty error text rather than by the returned list, which
            // is shown with the device kind in UploadInfoF.
            List<miZUploadInfo> liInfos = fsDevice.GetZUploadInfos(out sError);
            CloseWaitForm();
            if (!String.IsNullOrEmpty(sError))
            {
                ShowInfo(sError, MessageBoxIcon.Stop);
            }
            else
            {
                using (UploadInfoF uiDialog = new UploadInfoF())
                {
                    uiDialog.Kind = Setup.FiscalSetup.Kind;
                    uiDialog.Infos = liInfos;
                    uiDialog.ShowDialog(this);
                }
            }
            StartService();
        }

        private void miEftTest_Click(object sender, EventArgs e)
        {
            if (OwnedForms.Length != 0) return;
            StopService();
            ShowWaitForm(miEftTest.Text);
            // Uses the EFT settings but the same check result texts as the fiscal device test.
            ImiEftMethods eftDevice = miEftHelper.CreateEft(Setup.EftSetup);
            String sError = null;
            Boolean bSucc = eftDevice.TestDevice(out sError);
            CloseWaitForm();
            if (!bSucc)
            {
                ShowInfo(String.Format(Resources.sErrorCheckDevice, sError), MessageBoxIcon.Stop);
            }
            else
            {
                ShowInfo(Resources.sOKCheckDevice, MessageBoxIcon.Information);
            }
            StartService();
        }

    }
}
