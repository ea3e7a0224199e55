namespace TorraRo
{
    partial class SetupF
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupF));
            this.ctrlServiceUrl = new System.Windows.Forms.TextBox();
            this.ctrlLanguage = new miComboBox();
            this.bsLangs = new System.Windows.Forms.BindingSource(this.components);
            this.bsLogLevels = new System.Windows.Forms.BindingSource(this.components);
            this.ctrlLogLevel = new miComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.button1 = new miButton();
            this.button2 = new miButton();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.bsSerialPorts = new System.Windows.Forms.BindingSource(this.components);
            this.bsConTypes = new System.Windows.Forms.BindingSource(this.components);
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPrinters = new System.Windows.Forms.TabPage();
            this.btnDelete = new miButton();
            this.btnAdd = new miButton();
            this.gridPrinters = new System.Windows.Forms.DataGridView();
            this.iDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.printerNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bsPrintingChannels = new System.Windows.Forms.BindingSource(this.components);
            this.tabFiscalDevice = new System.Windows.Forms.TabPage();
            this.ctrlFiscalkind = new miComboBox();
            this.bsFiscalKinds = new System.Windows.Forms.BindingSource(this.components);
            this.label13 = new System.Windows.Forms.Label();
            this.lblDeviceInfoMessage = new System.Windows.Forms.Label();
            this.btnBackupDir = new miButton();
            this.btnSignDir = new miButton();
            this.lblBackupDir = new System.Windows.Forms.Label();
            this.ctrlFiscalBackupDir = new System.Windows.Forms.TextBox();
            this.lblSignatureDir = new System.Windows.Forms.Label();
            this.ctrlFiscalSignDir = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.ctrlFiscalActKey = new System.Windows.Forms.TextBox();
            this.ctrlFiscalSerialPort = new miComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.ctrlFiscalIpAdd = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.ctrlFiscalConType = new miComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ctrlFiscalSerial = new System.Windows.Forms.TextBox();
            this.tabConGsis = new System.Windows.Forms.TabPage();
            this.ctrlGsisStempfile = new System.Windows.Forms.CheckBox();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.ctrlGsisFiscalData = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.ctrlGsisQRAddress = new System.Windows.Forms.TextBox();
            this.ctrlGsisAutoSfile = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.ctrlGsisAddress = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.ctrlGsisAesKey = new System.Windows.Forms.TextBox();
            this.tabEftSetup = new System.Windows.Forms.TabPage();
            this.ctrlEftDeviceType = new miComboBox();
            this.bsEftKinds = new System.Windows.Forms.BindingSource(this.components);
            this.label20 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.ctrlEftPort = new System.Windows.Forms.NumericUpDown();
            this.ctrlEftSerialPort = new miComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.ctrlEftIpAdd = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.ctrlEftConType = new miComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lblVersion = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.bsLangs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsLogLevels)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsSerialPorts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsConTypes)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPrinters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPrinters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsPrintingChannels)).BeginInit();
            this.tabFiscalDevice.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsFiscalKinds)).BeginInit();
            this.tabConGsis.SuspendLayout();
            this.tabEftSetup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsEftKinds)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ctrlEftPort)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.ctrlServiceUrl, "ctrlServiceUrl");
            this.ctrlServiceUrl.Name = "ctrlServiceUrl";
            this.ctrlServiceUrl.Validating += new System.ComponentModel.CancelEventHandler(this.ctrlServiceUrl_Validating);
            // 
            // ctrlLanguage
            // 
            this.ctrlLanguage.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlLanguage.DataSource = this.bsLangs;
            this.ctrlLanguage.DisplayMember = "Caption";
            this.ctrlLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.ctrlLanguage, "ctrlLanguage");
            this.ctrlLanguage.FormattingEnabled = true;
            this.ctrlLanguage.Name = "ctrlLanguage";
            this.ctrlLanguage.ValueMember = "Caption";
            // 
            // bsLangs
            // 
            this.bsLangs.DataSource = typeof(miComboClass);
            // 
            // bsLogLevels
            // 
            this.bsLogLevels.DataSource = typeof(miComboClass);
            // 
            // ctrlLogLevel
            // 
            this.ctrlLogLevel.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlLogLevel.DataSource = this.bsLogLevels;
            this.ctrlLogLevel.DisplayMember = "Caption";
            this.ctrlLogLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.ctrlLogLevel, "ctrlLogLevel");
            this.ctrlLogLevel.FormattingEnabled = true;
            this.ctrlLogLevel.Name = "ctrlLogLevel";
            this.ctrlLogLevel.ValueMember = "Caption";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            resources.ApplyResources(this.errorProvider1, "errorProvider1");
            // 
            // bsSerialPorts
            // 
            this.bsSerialPorts.DataSource = typeof(miComboClass);
            // 
            // bsConTypes
            // 
            this.bsConTypes.DataSource = typeof(miComboClass);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPrinters);
            this.tabControl1.Controls.Add(this.tabFiscalDevice);
            this.tabControl1.Controls.Add(this.tabConGsis);
            this.tabControl1.Controls.Add(this.tabEftSetup);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPrinters
            // 
            this.tabPrinters.Controls.Add(this.btnDelete);
            this.tabPrinters.Controls.Add(this.btnAdd);
            this.tabPrinters.Controls.Add(this.gridPrinters);
            resources.ApplyResources(this.tabPrinters, "tabPrinters");
            this.tabPrinters.Name = "tabPrinters";
            this.tabPrinters.UseVisualStyleBackColor = true;
            // 
            // btnDelete
            // 
            this.btnDelete.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnDelete.Image = global::TorraRo.Resources.Delete;
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.toolTip1.SetToolTip(this.btnDelete, resources.GetString("btnDelete.ToolTip"));
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnAdd.Image = global::TorraRo.Resources.Add;
            resources.ApplyResources(this.btnAdd, "btnAdd");
            this.btnAdd.Name = "btnAdd";
            this.toolTip1.SetToolTip(this.btnAdd, resources.GetString("btnAdd.ToolTip"));
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // gridPrinters
            // 
            this.gridPrinters.AllowUserToAddRows = false;
            this.gridPrinters.AutoGenerateColumns = false;
            this.gridPrinters.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridPrinters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridPrinters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.iDDataGridViewTextBoxColumn,
            this.printerNameDataGridViewTextBoxColumn});
            this.gridPrinters.DataSource = this.bsPrintingChannels;
            resources.ApplyResources(this.gridPrinters, "gridPrinters");
            this.gridPrinters.Name = "gridPrinters";
            this.gridPrinters.ReadOnly = true;
            this.gridPrinters.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // iDDataGridViewTextBoxColumn
            // 
            this.iDDataGridViewTextBoxColumn.DataPropertyName = "ID";
            resources.ApplyResources(this.iDDataGridViewTextBoxColumn, "iDDataGridViewTextBoxColumn");
            this.iDDataGridViewTextBoxColumn.Name = "iDDataGridViewTextBoxColumn";
            this.iDDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // printerNameDataGridViewTextBoxColumn
            // 
            this.printerNameDataGridViewTextBoxColumn.DataPropertyName = "PrinterName";
            resources.ApplyResources(this.printerNameDataGridViewTextBoxColumn, "printerNameDataGridViewTextBoxColumn");
            this.printerNameDataGridViewTextBoxColumn.Name = "printerNameDataGridViewTextBoxColumn";
            this.printerNameDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // bsPrintingChannels
            // 
            this.bsPrintingChannels.DataSource = typeof(miPrintingChannel);
            // 
            // tabFiscalDevice
            // 
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalkind);
            this.tabFiscalDevice.Controls.Add(this.label13);
            this.tabFiscalDevice.Controls.Add(this.lblDeviceInfoMessage);
            this.tabFiscalDevice.Controls.Add(this.btnBackupDir);
            this.tabFiscalDevice.Controls.Add(this.btnSignDir);
            this.tabFiscalDevice.Controls.Add(this.lblBackupDir);
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalBackupDir);
            this.tabFiscalDevice.Controls.Add(this.lblSignatureDir);
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalSignDir);
            this.tabFiscalDevice.Controls.Add(this.label8);
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalActKey);
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalSerialPort);
            this.tabFiscalDevice.Controls.Add(this.label7);
            this.tabFiscalDevice.Controls.Add(this.label6);
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalIpAdd);
            this.tabFiscalDevice.Controls.Add(this.label5);
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalConType);
            this.tabFiscalDevice.Controls.Add(this.label4);
            this.tabFiscalDevice.Controls.Add(this.ctrlFiscalSerial);
            resources.ApplyResources(this.tabFiscalDevice, "tabFiscalDevice");
            this.tabFiscalDevice.Name = "tabFiscalDevice";
            this.tabFiscalDevice.UseVisualStyleBackColor = true;
            // 
            // ctrlFiscalkind
            // 
            resources.ApplyResources(this.ctrlFiscalkind, "ctrlFiscalkind");
            this.ctrlFiscalkind.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlFiscalkind.DataSource = this.bsFiscalKinds;
            this.ctrlFiscalkind.DisplayMember = "Caption";
            this.ctrlFiscalkind.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrlFiscalkind.FormattingEnabled = true;
            this.ctrlFiscalkind.Name = "ctrlFiscalkind";
            this.ctrlFiscalkind.ValueMember = "Caption";
            // 
            // bsFiscalKinds
            // 
            this.bsFiscalKinds.DataSource = typeof(miComboClass);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // lblDeviceInfoMessage
            // 
            resources.ApplyResources(this.lblDeviceInfoMessage, "lblDeviceInfoMessage");
            this.lblDeviceInfoMessage.Name = "lblDeviceInfoMessage";
            // 
            // btnBackupDir
            // 
            this.btnBackupDir.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnBackupDir.Image = global::TorraRo.Resources.folder_16x16;
            resources.ApplyResources(this.btnBackupDir, "btnBackupDir");
            this.btnBackupDir.Name = "btnBackupDir";
            this.toolTip1.SetToolTip(this.btnBackupDir, resources.GetString("btnBackupDir.ToolTip"));
            this.btnBackupDir.UseVisualStyleBackColor = true;
            this.btnBackupDir.Click += new System.EventHandler(this.btnBackupDir_Click);
            // 
            // btnSignDir
            // 
            this.btnSignDir.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnSignDir.Image = global::TorraRo.Resources.folder_16x16;
            resources.ApplyResources(this.btnSignDir, "btnSignDir");
            this.btnSignDir.Name = "btnSignDir";
            this.toolTip1.SetToolTip(this.btnSignDir, resources.GetString("btnSignDir.ToolTip"));
            this.btnSignDir.UseVisualStyleBackColor = true;
            this.btnSignDir.Click += new System.EventHandler(this.btnSignDir_Click);
            // 
            // lblBackupDir
            // 
            resources.ApplyResources(this.lblBackupDir, "lblBackupDir");
            this.lblBackupDir.Name = "lblBackupDir";
            // 
            // ctrlFiscalBackupDir
            // 
            resources.ApplyResources(this.ctrlFiscalBackupDir, "ctrlFiscalBackupDir");
            this.ctrlFiscalBackupDir.Name = "ctrlFiscalBackupDir";
            // 
            // lblSignatureDir
            // 
            resources.ApplyResources(this.lblSignatureDir, "lblSignatureDir");
            this.lblSignatureDir.Name = "lblSignatureDir";
            // 
            // ctrlFiscalSignDir
            // 
            resources.ApplyResources(this.ctrlFiscalSignDir, "ctrlFiscalSignDir");
            this.ctrlFiscalSignDir.Name = "ctrlFiscalSignDir";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // ctrlFiscalActKey
            // 
            resources.ApplyResources(this.ctrlFiscalActKey, "ctrlFiscalActKey");
            this.ctrlFiscalActKey.Name = "ctrlFiscalActKey";
            // 
            // ctrlFiscalSerialPort
            // 
            resources.ApplyResources(this.ctrlFiscalSerialPort, "ctrlFiscalSerialPort");
            this.ctrlFiscalSerialPort.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlFiscalSerialPort.DataSource = this.bsSerialPorts;
            this.ctrlFiscalSerialPort.DisplayMember = "Caption";
            this.ctrlFiscalSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrlFiscalSerialPort.FormattingEnabled = true;
            this.ctrlFiscalSerialPort.Name = "ctrlFiscalSerialPort";
            this.ctrlFiscalSerialPort.ValueMember = "Caption";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // ctrlFiscalIpAdd
            // 
            resources.ApplyResources(this.ctrlFiscalIpAdd, "ctrlFiscalIpAdd");
            this.ctrlFiscalIpAdd.Name = "ctrlFiscalIpAdd";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // ctrlFiscalConType
            // 
            resources.ApplyResources(this.ctrlFiscalConType, "ctrlFiscalConType");
            this.ctrlFiscalConType.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlFiscalConType.DataSource = this.bsConTypes;
            this.ctrlFiscalConType.DisplayMember = "Caption";
            this.ctrlFiscalConType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrlFiscalConType.FormattingEnabled = true;
            this.ctrlFiscalConType.Name = "ctrlFiscalConType";
            this.ctrlFiscalConType.ValueMember = "Caption";
            this.ctrlFiscalConType.SelectedIndexChanged += new System.EventHandler(this.ctrlFiscalConType_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // ctrlFiscalSerial
            // 
            resources.ApplyResources(this.ctrlFiscalSerial, "ctrlFiscalSerial");
            this.ctrlFiscalSerial.Name = "ctrlFiscalSerial";
            // 
            // tabConGsis
            // 
            this.tabConGsis.Controls.Add(this.ctrlGsisStempfile);
            this.tabConGsis.Controls.Add(this.label19);
            this.tabConGsis.Controls.Add(this.label18);
            this.tabConGsis.Controls.Add(this.label10);
            this.tabConGsis.Controls.Add(this.ctrlGsisFiscalData);
            this.tabConGsis.Controls.Add(this.label9);
            this.tabConGsis.Controls.Add(this.ctrlGsisQRAddress);
            this.tabConGsis.Controls.Add(this.ctrlGsisAutoSfile);
            this.tabConGsis.Controls.Add(this.label12);
            this.tabConGsis.Controls.Add(this.ctrlGsisAddress);
            this.tabConGsis.Controls.Add(this.label11);
            this.tabConGsis.Controls.Add(this.ctrlGsisAesKey);
            resources.ApplyResources(this.tabConGsis, "tabConGsis");
            this.tabConGsis.Name = "tabConGsis";
            this.tabConGsis.UseVisualStyleBackColor = true;
            // 
            // ctrlGsisStempfile
            // 
            resources.ApplyResources(this.ctrlGsisStempfile, "ctrlGsisStempfile");
            this.ctrlGsisStempfile.Name = "ctrlGsisStempfile";
            this.ctrlGsisStempfile.UseVisualStyleBackColor = true;
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // ctrlGsisFiscalData
            // 
            resources.ApplyResources(this.ctrlGsisFiscalData, "ctrlGsisFiscalData");
            this.ctrlGsisFiscalData.Name = "ctrlGsisFiscalData";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // ctrlGsisQRAddress
            // 
            resources.ApplyResources(this.ctrlGsisQRAddress, "ctrlGsisQRAddress");
            this.ctrlGsisQRAddress.Name = "ctrlGsisQRAddress";
            // 
            // ctrlGsisAutoSfile
            // 
            resources.ApplyResources(this.ctrlGsisAutoSfile, "ctrlGsisAutoSfile");
            this.ctrlGsisAutoSfile.Name = "ctrlGsisAutoSfile";
            this.ctrlGsisAutoSfile.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // ctrlGsisAddress
            // 
            resources.ApplyResources(this.ctrlGsisAddress, "ctrlGsisAddress");
            this.ctrlGsisAddress.Name = "ctrlGsisAddress";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // ctrlGsisAesKey
            // 
            resources.ApplyResources(this.ctrlGsisAesKey, "ctrlGsisAesKey");
            this.ctrlGsisAesKey.Name = "ctrlGsisAesKey";
            // 
            // tabEftSetup
            // 
            this.tabEftSetup.Controls.Add(this.ctrlEftDeviceType);
            this.tabEftSetup.Controls.Add(this.label20);
            this.tabEftSetup.Controls.Add(this.label17);
            this.tabEftSetup.Controls.Add(this.ctrlEftPort);
            this.tabEftSetup.Controls.Add(this.ctrlEftSerialPort);
            this.tabEftSetup.Controls.Add(this.label14);
            this.tabEftSetup.Controls.Add(this.label15);
            this.tabEftSetup.Controls.Add(this.ctrlEftIpAdd);
            this.tabEftSetup.Controls.Add(this.label16);
            this.tabEftSetup.Controls.Add(this.ctrlEftConType);
            resources.ApplyResources(this.tabEftSetup, "tabEftSetup");
            this.tabEftSetup.Name = "tabEftSetup";
            this.tabEftSetup.UseVisualStyleBackColor = true;
            // 
            // ctrlEftDeviceType
            // 
            resources.ApplyResources(this.ctrlEftDeviceType, "ctrlEftDeviceType");
            this.ctrlEftDeviceType.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlEftDeviceType.DataSource = this.bsEftKinds;
            this.ctrlEftDeviceType.DisplayMember = "Caption";
            this.ctrlEftDeviceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrlEftDeviceType.FormattingEnabled = true;
            this.ctrlEftDeviceType.Name = "ctrlEftDeviceType";
            this.ctrlEftDeviceType.ValueMember = "Caption";
            // 
            // bsEftKinds
            // 
            this.bsEftKinds.DataSource = typeof(miComboClass);
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // ctrlEftPort
            // 
            resources.ApplyResources(this.ctrlEftPort, "ctrlEftPort");
            this.ctrlEftPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.ctrlEftPort.Name = "ctrlEftPort";
            // 
            // ctrlEftSerialPort
            // 
            resources.ApplyResources(this.ctrlEftSerialPort, "ctrlEftSerialPort");
            this.ctrlEftSerialPort.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlEftSerialPort.DataSource = this.bsSerialPorts;
            this.ctrlEftSerialPort.DisplayMember = "Caption";
            this.ctrlEftSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrlEftSerialPort.FormattingEnabled = true;
            this.ctrlEftSerialPort.Name = "ctrlEftSerialPort";
            this.ctrlEftSerialPort.ValueMember = "Caption";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // ctrlEftIpAdd
            // 
            resources.ApplyResources(this.ctrlEftIpAdd, "ctrlEftIpAdd");
            this.ctrlEftIpAdd.Name = "ctrlEftIpAdd";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // ctrlEftConType
            // 
            resources.ApplyResources(this.ctrlEftConType, "ctrlEftConType");
            this.ctrlEftConType.BackColor = System.Drawing.SystemColors.Window;
            this.ctrlEftConType.DataSource = this.bsConTypes;
            this.ctrlEftConType.DisplayMember = "Caption";
            this.ctrlEftConType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrlEftConType.FormattingEnabled = true;
            this.ctrlEftConType.Name = "ctrlEftConType";
            this.ctrlEftConType.ValueMember = "Caption";
            this.ctrlEftConType.SelectedIndexChanged += new System.EventHandler(this.ctrlEftConType_SelectedIndexChanged);
            // 
            // lblVersion
            // 
            resources.ApplyResources(this.lblVersion, "lblVersion");
            this.lblVersion.Name = "lblVersion";
            // 
            // SetupF
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ctrlLogLevel);
            this.Controls.Add(this.ctrlLanguage);
            this.Controls.Add(this.ctrlServiceUrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupF";
            ((System.ComponentModel.ISupportInitialize)(this.bsLangs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsLogLevels)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsSerialPorts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsConTypes)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPrinters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridPrinters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsPrintingChannels)).EndInit();
            this.tabFiscalDevice.ResumeLayout(false);
            this.tabFiscalDevice.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsFiscalKinds)).EndInit();
            this.tabConGsis.ResumeLayout(false);
            this.tabConGsis.PerformLayout();
            this.tabEftSetup.ResumeLayout(false);
            this.tabEftSetup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsEftKinds)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ctrlEftPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox ctrlServiceUrl;
        private miComboBox ctrlLanguage;
        private System.Windows.Forms.BindingSource bsLangs;
        private System.Windows.Forms.BindingSource bsLogLevels;
        private miComboBox ctrlLogLevel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private miButton button1;
        private miButton button2;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.BindingSource bsConTypes;
        private System.Windows.Forms.BindingSource bsSerialPorts;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPrinters;
        private System.Windows.Forms.TabPage tabFiscalDevice;
        private miButton btnBackupDir;
        private miButton btnSignDir;
        private System.Windows.Forms.Label lblBackupDir;
        private System.Windows.Forms.TextBox ctrlFiscalBackupDir;
        private System.Windows.Forms.Label lblSignatureDir;
        private System.Windows.Forms.TextBox ctrlFiscalSignDir;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox ctrlFiscalActKey;
        private miComboBox ctrlFiscalSerialPort;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox ctrlFiscalIpAdd;
        private System.Windows.Forms.Label label5;
        private miComboBox ctrlFiscalConType;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox ctrlFiscalSerial;
        private System.Windows.Forms.TabPage tabConGsis;
        private System.Windows.Forms.CheckBox ctrlGsisAutoSfile;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox ctrlGsisAddress;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox ctrlGsisAesKey;
        private System.Windows.Forms.BindingSource bsPrintingChannels;
        private System.Windows.Forms.DataGridView gridPrinters;
        private miButton btnAdd;
        private miButton btnDelete;
        private System.Windows.Forms.DataGridViewTextBoxColumn iDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn printerNameDataGridViewTextBoxColumn;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox ctrlGsisQRAddress;
        private System.Windows.Forms.TabPage tabEftSetup;
        private miComboBox ctrlEftSerialPort;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox ctrlEftIpAdd;
        private System.Windows.Forms.Label label16;
        private miComboBox ctrlEftConType;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.NumericUpDown ctrlEftPort;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox ctrlGsisFiscalData;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblDeviceInfoMessage;
        private System.Windows.Forms.CheckBox ctrlGsisStempfile;
        private miComboBox ctrlFiscalkind;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.BindingSource bsFiscalKinds;
        private miComboBox ctrlEftDeviceType;
        private System.Windows.Forms.BindingSource bsEftKinds;
        private System.Windows.Forms.Label label20;
    }
}
