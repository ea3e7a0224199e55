/*
 * A settings dialog that edits the service address, log level, language, printing channels, fiscal
 * device, Gsis upload options and EFT terminal of a miTorraRoSetup. OnLoad builds the fixed choice
 * lists, copies the caller's Setup into the controls, and only then wires the handlers that would
 * otherwise rewrite fields during loading. While the dialog is open, the kind and connection-type
 * handlers keep related fields consistent. They fill defaults, clear values that no longer apply,
 * and enable or disable controls. On OK, OnClosing validates field by field, writes into Setup,
 * saves it through miServiceHelper and, when a fiscal serial number is set, initialises the fiscal
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TorraRo.FiscalFiles;
using TorraRo.Efts;

namespace TorraRo
{
    public partial class SetupF : Form
    {        
        /// <summary>
        /// Choice lists built in OnLoad. Each item's ID is the value stored in the settings, and
        /// its caption is the text shown.
        /// </summary>
        private miComboClass _Langs;
        private miComboClass _LogLevels;
        private miComboClass _ConTypes;
        /// <summary>
        /// One list of serial ports feeds both the fiscal and EFT port combos. Index 0 is the blank
        /// entry with ID "0", and index n is Com n.
        /// </summary>
        private miComboClass _SerialPorts;
        
        /// <summary>
        /// Kind "-1" is the blank entry. The closing checks treat any kind above -1 as a chosen
        /// device.
        /// </summary>
        private miComboClass _FiscalKinds;

        private miComboClass _EftKinds;

        /// <summary>
        /// Working copy of the printing channels. Add and delete edit only this list, and it is
        /// copied back into Setup only when the dialog closes with OK.
        /// </summary>
        private List<miPrintingChannel> _PrintingChannels;

        public SetupF()
        {
            InitializeComponent();
            Icon = global::TorraRo.Resources.esmart;
        }

        /// <summary>
        /// Must be assigned before the form is shown, because OnLoad reads it with no null check.
        /// After an accepted OK it holds the settings that were just saved, so the caller can read
        /// them back.
        /// </summary>
        internal miTorraRoSetup Setup
        {
            get; set;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Shows the application's product version in the corner label.
            lblVersion.Text = Application.ProductVersion;

            this._Langs = new miComboClass();
            this._Langs.Add(new miComboItem("en-US", "English"));
            this._Langs.Add(new miComboItem("el-GR", "Ελληνικά"));
            this.bsLangs.DataSource = this._Langs;

            this._LogLevels = new miComboClass();
            this._LogLevels.Add(new miComboItem("0", Resources.sErrorLogNo));
            this._LogLevels.Add(new miComboItem("1", Resources.sErrorLogYes));
            this._LogLevels.Add(new miComboItem("2", Resources.sErrorLogDetail));
            this.bsLogLevels.DataSource = this._LogLevels;

            this._FiscalKinds = new miComboClass();
            // The blank item lets the user choose no fiscal device.
            this._FiscalKinds.Add(new miComboItem("-1", " "));
            this._FiscalKinds.Add(new miComboItem("1", "Algobox"));
            this._FiscalKinds.Add(new miComboItem("2", "Diginet"));
            this.bsFiscalKinds.DataSource = this._FiscalKinds;

            this._EftKinds = new miComboClass();
            this._EftKinds.Add(new miComboItem("-1", " "));
            // These IDs are compared as numbers with EftSetup.Kind, both when the dialog opens and
            // when it is saved.
            this._EftKinds.Add(new miComboItem("0", "Cardlink"));
            this._EftKinds.Add(new miComboItem("1", "NBG Ingenico"));
            this._EftKinds.Add(new miComboItem("2", "EDPS"));
            this.bsEftKinds.DataSource = this._EftKinds;

            this._ConTypes = new miComboClass();
            // These IDs must equal the numeric values of the connection-type enums as text,
            // because loading and saving convert between them that way.
            this._ConTypes.Add(new miComboItem("0", "Serial"));
            this._ConTypes.Add(new miComboItem("1", "Ethernet"));
            this.bsConTypes.DataSource = this._ConTypes;
            // The EFT combos get binding sources of their own: sharing bsConTypes and
            // bsSerialPorts with the fiscal combos would make each follow the other's position.
            this.ctrlEftConType.DataSource = new BindingSource(this._ConTypes, null);
            
            this._SerialPorts = new miComboClass();
            this._SerialPorts.Add(new miComboItem("0", " "));
            // Builds IDs "1" to "8" captioned Com1 to Com8, so a combo index equals the port
            // number. For example, index 3 is Com3 with ID "3".
            for (int iCom = 1; iCom <= 8; iCom++)
            {
                this._SerialPorts.Add(new miComboItem(iCom.ToString(), "Com" + iCom.ToString()));
            }
            this.bsSerialPorts.DataSource = this._SerialPorts;
            this.ctrlEftSerialPort.DataSource = new BindingSource(this._SerialPorts, null);

            // Each channel is copied into a new object, so edits in the grid cannot reach
            // Setup.PrintingChannels before OK.
            this._PrintingChannels = new List<miPrintingChannel>();
            foreach(miPrintingChannel pch in Setup.PrintingChannels)
            {
                this._PrintingChannels.Add(new miPrintingChannel { ID = pch.ID, PrinterName = pch.PrinterName });
            }
            this.bsPrintingChannels.DataSource = _PrintingChannels;

            // Sets the device message from the saved kind. The kind combo's handler is not wired
            // yet, so selecting the saved kind below does not run it.
            FixDeviceInfoMessage(Setup.FiscalSetup.Kind);

            ctrlServiceUrl.Text = Setup.ServiceUrl;
            // Each combo selects the item whose ID equals the saved value written as text. For
            // example, a LogLevel of 2 selects the item with ID "2".
            ctrlLogLevel.SelectedIndex = this._LogLevels.FindIndex(p => p.ID == Convert.ToString(Setup.LogLevel));
            ctrlLanguage.SelectedIndex = this._Langs.FindIndex(p => p.ID == Setup.LanguageCode);

            ctrlFiscalkind.SelectedIndex = this._FiscalKinds.FindIndex(p => p.ID == Convert.ToString(Setup.FiscalSetup.Kind));

            ctrlFiscalSerial.Text = Setup.FiscalSetup.SerialNo;
            ctrlFiscalActKey.Text = Setup.FiscalSetup.ActivationKey;
            // The connection-type handler is wired in the designer, so it can run here and clear
            // the IP or reset the port. The IP and port lines that follow set the saved values
            // afterwards, so those values win.
            ctrlFiscalConType.SelectedIndex = this._ConTypes.FindIndex(p => p.ID == Convert.ToString(Convert.ToInt16(Setup.FiscalSetup.ConnectionType)));
            ctrlFiscalIpAdd.Text = Setup.FiscalSetup.IPAddress;
            ctrlFiscalSerialPort.SelectedIndex = this._SerialPorts.FindIndex(p => p.ID == Convert.ToString(Setup.FiscalSetup.Port));

            ctrlFiscalSignDir.Text = Setup.FiscalSetup.SignatureDirectory;
            ctrlFiscalBackupDir.Text = Setup.FiscalSetup.BackupDirectory;

            ctrlGsisFiscalData.Text = Setup.FiscalSetup.CompanyFiscalText;
            ctrlGsisAesKey.Text = Setup.FiscalSetup.GsisAesKey;
            ctrlGsisAddress.Text = Setup.FiscalSetup.GsisAddress;
            // Both flags are stored as shorts, and 1 means on. The stamp-file box can be used only
            // while auto-upload is on, matching what the handler enforces later.
            ctrlGsisAutoSfile.Checked = Setup.FiscalSetup.AutoUploadSFile == 1;
            ctrlGsisStempfile.Checked = Setup.FiscalSetup.UploadStmpFile == 1;
            if (Setup.FiscalSetup.AutoUploadSFile == 1)
                ctrlGsisStempfile.Enabled = true;
            else
                ctrlGsisStempfile.Enabled = false;

            // Wired only after the box has been set from the settings, so loading a checked value
            // does not fill in the default upload address.
            ctrlGsisAutoSfile.CheckedChanged += new EventHandler(CtrlGsisAutoSfile_CheckedChanged);
            ctrlGsisQRAddress.Text = Setup.FiscalSetup.GsisQRAddress;

            // Enables the fields explicitly, because the connection-type handler runs only when
            // the selection actually changes.
            if(Setup.FiscalSetup.ConnectionType == miFiscalConnectionTypeEnum.Ethernet)
            {
                ctrlFiscalIpAdd.Enabled = true;
                ctrlFiscalSerialPort.Enabled = false;
            }
            else if(Setup.FiscalSetup.ConnectionType == miFiscalConnectionTypeEnum.Serial)
            {
                ctrlFiscalIpAdd.Enabled = false;
                ctrlFiscalSerialPort.Enabled = true;
            }

            // Mirrors the fiscal block for the EFT terminal. The EFT combos use their own binding
            // sources, so selecting here does not move the fiscal combos.
            ctrlEftDeviceType.SelectedIndex = this._EftKinds.FindIndex(p => p.ID == Convert.ToString(Setup.EftSetup.Kind));
            ctrlEftConType.SelectedIndex = this._ConTypes.FindIndex(p => p.ID == Convert.ToString(Convert.ToInt16(Setup.EftSetup.ConnectionType)));
            ctrlEftIpAdd.Text = Setup.EftSetup.IPAddress;
            ctrlEftPort.Value = Setup.EftSetup.Port;
            ctrlEftSerialPort.SelectedIndex = this._SerialPorts.FindIndex(p => p.ID == Convert.ToString(Setup.EftSetup.ComPort));
            if (Setup.EftSetup.ConnectionType == Efts.miEftPosConnectionTypeEnum.Ethernet)
            {
                ctrlEftIpAdd.Enabled = true;
                ctrlEftPort.Enabled = true;
                ctrlEftSerialPort.Enabled = false;
            }
            else if (Setup.EftSetup.ConnectionType == Efts.miEftPosConnectionTypeEnum.Serial)
            {
                ctrlEftIpAdd.Enabled = false;
                ctrlEftPort.Enabled = false;
                ctrlEftSerialPort.Enabled = true;
            }
            // Wired last so loading the saved kinds does not apply their defaults. For the blank
            // fiscal kind, those defaults would wipe the serial number, key and folders just
            // loaded.
            ctrlFiscalkind.SelectedIndexChanged += new EventHandler(ctrlFiscalkind_SelectedIndexChanged);
            ctrlEftDeviceType.SelectedIndexChanged += ctrlEftDeviceType_SelectedIndexChanged;
        }

        /// <summary>
        /// For any kind other than the two named ones, the label keeps whatever text it already
        /// has.
        /// </summary>
        private void FixDeviceInfoMessage(short kind)
        {
            if (kind == miFiscalHelper.FiscalKind_ALGOBOX)
                lblDeviceInfoMessage.Text = Resources.sDeviceInfoAlgobox;
            else if(kind == miFiscalHelper.FiscalKind_DIGINET)
                lblDeviceInfoMessage.Text = Resources.sDeviceInfoDiginet;
        }

        private void CtrlGsisAutoSfile_CheckedChanged(object sender, EventArgs e)
        {
            // Turning auto-upload on allows the stamp-file option and fills the default upload
            // address if the field is empty. Turning it off also unticks the stamp-file box, so
            // UploadStmpFile is saved as 0 whenever auto-upload is off.
            if (ctrlGsisAutoSfile.Checked)
            {
                ctrlGsisStempfile.Enabled = true;
                if(String.IsNullOrEmpty(ctrlGsisAddress.Text))
                {
                    ctrlGsisAddress.Text = "http://tam.gsis.gr/eafdss/myweb/websend.php";
                }
            }
            else
            {
                ctrlGsisStempfile.Checked = false;
                ctrlGsisStempfile.Enabled = false;
            }
        }
        private void ctrlServiceUrl_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only shows or clears the error icon and never cancels focus. An empty address is
            // actually refused in OnClosing.
            if (ctrlServiceUrl.Text == String.Empty)
            {
                errorProvider1.SetError(ctrlServiceUrl, "Service Address should be defined.");
            }
            else
                errorProvider1.SetError(ctrlServiceUrl, ""); //no error 
        }

        private void ctrlFiscalkind_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem can be null while the binding list is being replaced, and in that case
            // nothing is changed.
            if (ctrlFiscalkind.SelectedItem == null)
                return;
            short kind = Convert.ToInt16((ctrlFiscalkind.SelectedItem as miComboItem).ID);
            FixDeviceInfoMessage(kind);
            // Diginet forces an Ethernet connection, which also runs the connection-type handler,
            // and it drops the activation key. It clears the two folders only if they still hold
            // the Algobox defaults, so folders the user typed stay.
            if (kind == miFiscalHelper.FiscalKind_DIGINET)
            {
                ctrlFiscalConType.SelectedIndex = this._ConTypes.FindIndex(p => p.ID == Convert.ToString(Convert.ToInt16(miFiscalConnectionTypeEnum.Ethernet)));
                ctrlFiscalActKey.Text = null;
                ctrlFiscalActKey.Enabled = false;
                if (!String.IsNullOrEmpty(ctrlFiscalSignDir.Text) && ctrlFiscalSignDir.Text == @"C:\BBox\")
                    ctrlFiscalSignDir.Text = "";

                if (!String.IsNullOrEmpty(ctrlFiscalBackupDir.Text) && ctrlFiscalBackupDir.Text == @"C:\bboxBackup\")
                    ctrlFiscalBackupDir.Text = "";
            }
            else if(kind == miFiscalHelper.FiscalKind_ALGOBOX)
            {
                ctrlFiscalActKey.Enabled = true;
                if (String.IsNullOrEmpty(ctrlFiscalSignDir.Text))
                    ctrlFiscalSignDir.Text = @"C:\BBox\";

                if (String.IsNullOrEmpty(ctrlFiscalBackupDir.Text))
                    ctrlFiscalBackupDir.Text = @"C:\bboxBackup\";
            }
            else
            {
                // The blank kind clears the serial number. That empties bAsFiscalCompany at save
                // time and skips every fiscal folder, Gsis and device step there.
                ctrlFiscalSerial.Text = null;
                ctrlFiscalActKey.Text = null;
                ctrlFiscalSignDir.Text = "";
                ctrlFiscalBackupDir.Text = "";
            }

        }

        private void ctrlFiscalConType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ctrlFiscalConType.SelectedItem == null)
                return;
            // The item ID is converted back to the enum. For example, "0" gives the enum value 0.
            miFiscalConnectionTypeEnum enumVal = (miFiscalConnectionTypeEnum)Convert.ToInt16((ctrlFiscalConType.SelectedItem as miComboItem).ID);
            if (enumVal == miFiscalConnectionTypeEnum.Serial)
            {
                ctrlFiscalIpAdd.Text = null;
                ctrlFiscalIpAdd.Enabled = false;
                ctrlFiscalSerialPort.Enabled = true;
                // Switching to Serial with the blank port selected picks index 1, which is Com1,
                // so the save check for port 0 is not hit at once.
                if (ctrlFiscalSerialPort.SelectedIndex == 0)
                    ctrlFiscalSerialPort.SelectedIndex = 1;
            }
            else if (enumVal == miFiscalConnectionTypeEnum.Ethernet)
            {
                ctrlFiscalIpAdd.Enabled = true;
                // Ethernet sets the port to the blank entry, so the saved Port becomes 0.
                ctrlFiscalSerialPort.SelectedIndex = 0;
                ctrlFiscalSerialPort.Enabled = false;
            }
        }

        private void btnSignDir_Click(object sender, EventArgs e)
        {
            string sFolder = ctrlFiscalSignDir.Text;
            sFolder = this.SelectNewFolder(sFolder);
            ctrlFiscalSignDir.Text = sFolder;
        }

        private void btnBackupDir_Click(object sender, EventArgs e)
        {
            string sFolder = ctrlFiscalBackupDir.Text;
            sFolder = this.SelectNewFolder(sFolder);
            ctrlFiscalBackupDir.Text = sFolder;
        }

        /// <summary>
        /// Opens the dialog at the current folder when one is set. It returns the old text
        /// unchanged if the user cancels.
        /// </summary>
        private string SelectNewFolder(string oldFolder)
        {
            string sFolder = oldFolder;
            using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
            {
                if (!String.IsNullOrEmpty(oldFolder))               
                    folderBrowser.SelectedPath = oldFolder;
                if (folderBrowser.ShowDialog(this) == DialogResult.OK)
                    sFolder = folderBrowser.SelectedPath;
            }
            return sFolder;
        }

        /// <summary>
        /// Runs for every close, but only an OK result is validated and saved. Setting e.Cancel and
        /// returning keeps the dialog open on the failing field, and the steps after that check do
        /// not run.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            bool bRestartService = false;
            bool bAsFiscalCompany = false;

            // Each check below writes to Setup as it passes. Each OK starts from a fresh copy of
            // the saved settings, so a cancel further down leaves the caller's Setup, and the
            // folders that the next OK compares, as they were.
            if (DialogResult == DialogResult.OK)
            {
                // The directory comparisons further down measure the typed folders against this
                // loaded copy, not against what the dialog showed when it opened.
                this.Setup = miServiceHelper.GetSetup();

                if (String.IsNullOrEmpty(ctrlServiceUrl.Text))
                {
                    e.Cancel = true;
                    return;
                }

                //So we can get the current/new values back to the TorraRo assembly thus on the caller
                this.Setup.ServiceUrl = this.ctrlServiceUrl.Text;                
                // Each combo read this way must have an item selected when OK is pressed.
                this.Setup.LogLevel = Convert.ToInt16((ctrlLogLevel.SelectedItem as miComboItem).ID);
                this.Setup.LanguageCode = (ctrlLanguage.SelectedItem as miComboItem).ID;

                Setup.FiscalSetup.Kind = Convert.ToInt16((ctrlFiscalkind.SelectedItem as miComboItem).ID);
                
                Setup.FiscalSetup.SerialNo = ctrlFiscalSerial.Text;
                // A non-empty serial number marks the setup as a fiscal one. That flag gates the
                // Diginet check, the folder checks, the restart prompt, the Gsis check and the
                // device initialisation.
                bAsFiscalCompany = !String.IsNullOrEmpty(Setup.FiscalSetup.SerialNo);
                Setup.FiscalSetup.ActivationKey = ctrlFiscalActKey.Text;
                Setup.FiscalSetup.ConnectionType = (miFiscalConnectionTypeEnum)Convert.ToInt16((ctrlFiscalConType.SelectedItem as miComboItem).ID);
                if (bAsFiscalCompany)
                {
                    if (Setup.FiscalSetup.Kind == miFiscalHelper.FiscalKind_DIGINET && Setup.FiscalSetup.ConnectionType == miFiscalConnectionTypeEnum.Serial)
                    {
                        MessageBox.Show(Resources.sDiginetOnlyEthernet, label5.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                }
                // Only the fields for the chosen connection are kept. Serial stores the COM number
                // and no IP, while Ethernet stores the IP and port 0. A blank kind (-1) may leave
                // either field empty.
                if (Setup.FiscalSetup.ConnectionType == miFiscalConnectionTypeEnum.Serial)
                {
                    Setup.FiscalSetup.IPAddress = null;
                    Setup.FiscalSetup.Port = Convert.ToInt16((ctrlFiscalSerialPort.SelectedItem as miComboItem).ID);
                    if (Setup.FiscalSetup.Kind > -1 && Setup.FiscalSetup.Port == 0)
                    {
                        MessageBox.Show(Resources.sFiscalSerialPortNotDefined, tabFiscalDevice.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                }
                else if (Setup.FiscalSetup.ConnectionType == miFiscalConnectionTypeEnum.Ethernet)
                {
                    Setup.FiscalSetup.IPAddress = ctrlFiscalIpAdd.Text;
                    Setup.FiscalSetup.Port = 0;
                    if (Setup.FiscalSetup.Kind > -1 && String.IsNullOrEmpty(Setup.FiscalSetup.IPAddress))
                    {
                        MessageBox.Show(Resources.sFiscalIpNotDefined, tabFiscalDevice.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                }
                
                // An empty folder is accepted. A non-empty one must already exist on disk.
                if (bAsFiscalCompany && !String.IsNullOrEmpty(ctrlFiscalBackupDir.Text) && !System.IO.Directory.Exists(ctrlFiscalBackupDir.Text))
                {
                    MessageBox.Show(String.Format(Resources.sDirNotExists, ctrlFiscalBackupDir.Text), lblBackupDir.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
                
                // The ordinal comparison ignores case only. For example, "C:\BBox\" against
                // "c:\bbox\" is not a change and asks for no restart.
                if(bAsFiscalCompany && String.Compare(Setup.FiscalSetup.BackupDirectory, ctrlFiscalBackupDir.Text, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    bRestartService = true;
                }
                Setup.FiscalSetup.BackupDirectory = ctrlFiscalBackupDir.Text;
                // Adds a trailing backslash. For example, "D:\Bak" is stored as "D:\Bak\".
                if (!String.IsNullOrEmpty(Setup.FiscalSetup.BackupDirectory) && !Setup.FiscalSetup.BackupDirectory.EndsWith("\\"))
                    Setup.FiscalSetup.BackupDirectory += "\\";
                
                if (bAsFiscalCompany && !String.IsNullOrEmpty(ctrlFiscalSignDir.Text) && !System.IO.Directory.Exists(ctrlFiscalSignDir.Text))
                {
                    MessageBox.Show(String.Format(Resources.sDirNotExists, ctrlFiscalSignDir.Text), lblSignatureDir.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
                
                if(bAsFiscalCompany && String.Compare(Setup.FiscalSetup.SignatureDirectory, ctrlFiscalSignDir.Text, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    bRestartService = true;
                }
                Setup.FiscalSetup.SignatureDirectory = ctrlFiscalSignDir.Text;
                if (!String.IsNullOrEmpty(Setup.FiscalSetup.SignatureDirectory) && !Setup.FiscalSetup.SignatureDirectory.EndsWith("\\"))
                    Setup.FiscalSetup.SignatureDirectory += "\\";

                // One prompt covers both folders. Anything other than OK on it keeps the dialog
                // open.
                if (bRestartService && MessageBox.Show(this, Resources.sQuestionDirectoriesChanged, this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    e.Cancel = true;
                    return;
                }

                // Automatic upload on a fiscal setup needs both the upload address and the key.
                if (bAsFiscalCompany && ctrlGsisAutoSfile.Checked)
                {
                    if (String.IsNullOrEmpty(ctrlGsisAddress.Text) || String.IsNullOrEmpty(ctrlGsisAesKey.Text))
                    {
                        MessageBox.Show(Resources.sGsisAddressAndKeyRequired, ctrlGsisAutoSfile.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                }
                Setup.FiscalSetup.CompanyFiscalText = ctrlGsisFiscalData.Text;
                Setup.FiscalSetup.GsisAesKey = ctrlGsisAesKey.Text;
                Setup.FiscalSetup.GsisAddress = ctrlGsisAddress.Text;
                // Convert.ToInt16 turns true into 1 and false into 0, matching the "== 1" tests in
                // OnLoad.
                Setup.FiscalSetup.AutoUploadSFile = Convert.ToInt16(ctrlGsisAutoSfile.Checked);
                Setup.FiscalSetup.UploadStmpFile = Convert.ToInt16(ctrlGsisStempfile.Checked);
                
                Setup.FiscalSetup.GsisQRAddress = ctrlGsisQRAddress.Text;

                Setup.EftSetup.Kind = Convert.ToInt16((ctrlEftDeviceType.SelectedItem as miComboItem).ID);
                Setup.EftSetup.ConnectionType = (miEftPosConnectionTypeEnum)Convert.ToInt16((ctrlEftConType.SelectedItem as miComboItem).ID);
                // The NBG Ingenico terminal is refused on a serial connection even when no other
                // field is missing.
                if (Setup.EftSetup.Kind == miEftPosSetting.EftKind.IngenicoNBG && Setup.EftSetup.ConnectionType == miEftPosConnectionTypeEnum.Serial)
                {
                    MessageBox.Show(Resources.sNbgIngenicoOnlyEthernet, label16.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
                // As with the fiscal device, only the fields for the chosen connection are kept.
                // Ethernet needs both an IP address and a non-zero port once a terminal kind is
                // chosen.
                if (Setup.EftSetup.ConnectionType == miEftPosConnectionTypeEnum.Serial)
                {
                    Setup.EftSetup.IPAddress = null;
                    Setup.EftSetup.Port = 0;
                    Setup.EftSetup.ComPort = Convert.ToInt16((ctrlEftSerialPort.SelectedItem as miComboItem).ID);
                    if (Setup.EftSetup.Kind > -1 && Setup.EftSetup.ComPort == 0)
                    {
                        MessageBox.Show(Resources.sEftSerialPortNotDefined, tabEftSetup.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                }
                else if (Setup.EftSetup.ConnectionType == miEftPosConnectionTypeEnum.Ethernet)
                {
                    Setup.EftSetup.IPAddress = ctrlEftIpAdd.Text;
                    Setup.EftSetup.Port = Convert.ToInt16(ctrlEftPort.Value);
                    Setup.EftSetup.ComPort = 0;
                    if (Setup.EftSetup.Kind > -1 && (String.IsNullOrEmpty(Setup.EftSetup.IPAddress) || Setup.EftSetup.Port == 0))
                    {
                        MessageBox.Show(Resources.sEftIpNotDefined, tabEftSetup.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return;
                    }
                }

                // Setup's list is refilled with new objects, so later edits to the working list
                // cannot change what was saved.
                Setup.PrintingChannels.Clear();
                foreach(miPrintingChannel pr in this._PrintingChannels)
                    Setup.PrintingChannels.Add(new miPrintingChannel { ID = pr.ID, PrinterName = pr.PrinterName });

                miServiceHelper.SaveSetup(Setup);                

                // After saving, a fiscal setup builds the device from the saved settings and
                // initialises it. The message it returns is not read here.
                if (bAsFiscalCompany)
                {
                    var device = miFiscalHelper.CreateFiscal(Setup.FiscalSetup);
                    string message = null;
                    device.InitDeviceParams("0", out message);
                }
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            string sPrinter = null;
            short iChannelNo = 0;
            // Channel numbers run from 1 to 9, so a full list adds nothing. Because the list is
            // not full, at least one number stays free for the preselection below.
            if (this._PrintingChannels.Count == 9)
                return;
            List<short> availableChannels = new List<short> { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // Removes the numbers already in use. For example, channels 1 and 3 leave 2 and 4 to
            // 9, and 2 is offered first.
            foreach (short id in this._PrintingChannels.Select(p => p.ID).ToList())
                availableChannels.Remove(id);
            
            using (SelectPrinterF printForm = new SelectPrinterF())
            {
                printForm.AvailableChannels = availableChannels;
                printForm.ChannelNo = availableChannels[0];
                if (printForm.ShowDialog(this) == DialogResult.OK)
                {
                    sPrinter = printForm.PrinterName;
                    iChannelNo = printForm.ChannelNo;
                }
            }
            // A channel is added only when the selection form returns a printer name.
            // ResetBindings is needed because a List does not tell the grid about changes.
            if (!String.IsNullOrEmpty(sPrinter))
            {
                this._PrintingChannels.Add(new miPrintingChannel { ID = iChannelNo, PrinterName = sPrinter });
                this.bsPrintingChannels.ResetBindings(false);
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (this.gridPrinters.SelectedRows.Count > 0)
            {
                // Cell 0 is the ID column. Each selected row's channel is found by that ID and
                // removed from the working list.
                for (int i = this.gridPrinters.SelectedRows.Count - 1; i >= 0; i--)
                {
                    short id = Convert.ToInt16(this.gridPrinters.SelectedRows[i].Cells[0].Value);
                    var r = this._PrintingChannels.FirstOrDefault(p => p.ID == id);
                    this._PrintingChannels.Remove(r);
                }
                int k = 0;
                // IDs are rewritten to run 1..n in ID order, each channel keeping its printer. For
                // example, deleting channel 2 of 1, 2, 3 leaves 1, 2.
                foreach (var r in this._PrintingChannels.OrderBy(p => p.ID))
                {
                    r.ID = Convert.ToInt16(k + 1);
                    k++;
                }
                this.bsPrintingChannels.ResetBindings(false);
            }
        }

        private void ctrlEftConType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ctrlEftConType.SelectedItem == null)
                return;
            miEftPosConnectionTypeEnum enumVal = (miEftPosConnectionTypeEnum)Convert.ToInt16((ctrlEftConType.SelectedItem as miComboItem).ID);
            if (enumVal == miEftPosConnectionTypeEnum.Serial)
            {
                // Serial clears the IP and port and picks Com1 when the blank port is selected,
                // mirroring the fiscal handler.
                ctrlEftIpAdd.Text = null;
                ctrlEftIpAdd.Enabled = false;
                ctrlEftPort.Value = 0;
                ctrlEftPort.Enabled = false;
                ctrlEftSerialPort.Enabled = true;
                if (ctrlEftSerialPort.SelectedIndex == 0)
                    ctrlEftSerialPort.SelectedIndex = 1;
            }
            else if (enumVal == miEftPosConnectionTypeEnum.Ethernet)
            {
                ctrlEftIpAdd.Enabled = true;
                ctrlEftPort.Enabled = true;
                ctrlEftSerialPort.SelectedIndex = 0;
                ctrlEftSerialPort.Enabled = false;
            }
        }

        private void ctrlEftDeviceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(ctrlEftDeviceType.SelectedItem == null)
                return;
            short kind = Convert.ToInt16((ctrlEftDeviceType.SelectedItem as miComboItem).ID);
            // NBG Ingenico forces Ethernet and a blank COM port. The blank kind does the same and
            // also clears the IP address and port.
            if (kind == miEftPosSetting.EftKind.IngenicoNBG)
            {
                ctrlEftConType.SelectedIndex = this._ConTypes.FindIndex(p => p.ID == Convert.ToString((short)miEftPosConnectionTypeEnum.Ethernet));
                ctrlEftSerialPort.SelectedIndex = this._SerialPorts.FindIndex(p => p.ID == "0");
            }
            else if(kind == -1)
            {
                ctrlEftConType.SelectedIndex = this._ConTypes.FindIndex(p => p.ID == Convert.ToString((short)miEftPosConnectionTypeEnum.Ethernet));
                ctrlEftSerialPort.SelectedIndex = this._SerialPorts.FindIndex(p => p.ID == "0");
                ctrlEftIpAdd.Text = null;
                ctrlEftPort.Value = 0;
            }
        }
    }
}
