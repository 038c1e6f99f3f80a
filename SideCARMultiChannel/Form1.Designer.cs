using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Controls;

namespace SideCARMultiChannel
{
    partial class Form1
    {
        /// <summary>Lays the cells out left to right, row by row; a null leaves a cell empty.</summary>
        static TableLayoutPanel Table(TableLayoutPanel t, int cols, params Control[] cells)
        {
            t.Dock = DockStyle.Fill;
            t.AutoSize = true;
            t.ColumnCount = cols;
            for (int i = 0; i < cells.Length; i++)
                if (cells[i] != null)
                {
                    // Buttons and nested tables keep their own height; the rest fill their cell.
                    cells[i].Dock = cells[i] is ButtonBase || cells[i] is TableLayoutPanel ? DockStyle.Top : DockStyle.Fill;
                    cells[i].AutoSize |= cells[i] is MetroButton;
                    t.Controls.Add(cells[i], i % cols, i / cols);
                }
            return t;
        }

        static DataGridView Grid(DataGridView g)
        {
            g.Dock = DockStyle.Fill;
            g.AllowUserToAddRows = false;
            g.ReadOnly = true;
            g.BackgroundColor = Color.White;
            g.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            return g;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            mainLayout = new TableLayoutPanel(); taskListLayout = new TableLayoutPanel(); taskFieldsLayout = new TableLayoutPanel();
            taskFormLayout = new TableLayoutPanel(); limitLayout = new TableLayoutPanel(); taskButtonsLayout = new TableLayoutPanel();
            languageLayout = new TableLayoutPanel(); devicesLayout = new TableLayoutPanel(); licenseLayout = new TableLayoutPanel();
            filePathLayout = new TableLayoutPanel(); homeLayout = new TableLayoutPanel(); dashboardLayout = new TableLayoutPanel();
            tilesLayout = new TableLayoutPanel(); helpLayout = new TableLayoutPanel(); contactHeadersLayout = new TableLayoutPanel();
            contactPhonesLayout = new TableLayoutPanel(); contactEmailsLayout = new TableLayoutPanel(); recordingInstancesLayout = new TableLayoutPanel();
            serviceButtonsLayout = new TableLayoutPanel(); settingsubpanel = new TableLayoutPanel(); settingsSplitContainer = new SplitContainer();
            filePathLBL = new MetroLabel(); channelsLBL = new MetroLabel(); formatLBL = new MetroLabel(); sampleRateLBL = new MetroLabel();
            audioDevLBL = new MetroLabel(); taskNameLBL = new MetroLabel(); startTimeLBL = new MetroLabel(); limitLBL = new MetroLabel();
            min_sec_lbl = new MetroLabel(); instanceLBL = new MetroLabel(); portLBL = new MetroLabel(); license_label = new MetroLabel();
            metadataServiceUrlLBL = new MetroLabel(); billingLBL = new MetroLabel(); clientIdLBL = new MetroLabel(); expiresLBL = new MetroLabel();
            machineIdLBL = new MetroLabel(); serialLBL = new MetroLabel(); exp_label = new MetroLabel(); lang_lbl = new MetroLabel();
            support_header = new MetroLabel(); sales_header = new MetroLabel(); support_telephone = new MetroLabel(); sales_telephone = new MetroLabel();
            support_email = new MetroLabel(); sales_email = new MetroLabel(); availDevsLBL = new MetroLabel(); notesLBL = new MetroLabel();
            instancePortLBL = new MetroLabel(); serviceAddressLBL = new MetroLabel(); instanceNameLBL = new MetroLabel();
            channels_combo = new MetroComboBox(); sampleRate_combo = new MetroComboBox(); format_combo = new MetroComboBox();
            audioDevice_combo = new MetroComboBox(); cmbMachine = new MetroComboBox(); language_selector = new MetroComboBox();
            filePath_txt = new MetroTextBox(); taskName_txt = new MetroTextBox(); cpuid_box = new MetroTextBox(); regfile_path = new MetroTextBox();
            serial_text = new MetroTextBox(); portNo = new MetroTextBox(); txtRemarks = new MetroTextBox(); txtPortNumber = new MetroTextBox();
            txtServiceURL = new MetroTextBox(); txtMachineName = new MetroTextBox(); metadataServiceUrlTxt = new MetroTextBox(); cliID = new MetroTextBox();
            clearTask = new MetroButton(); deleteTask = new MetroButton(); addTask = new MetroButton(); browse = new MetroButton();
            refreshDevs = new MetroButton(); reg_btn = new MetroButton(); browse4lic = new MetroButton(); copy2clipboard = new MetroButton();
            supportWebsiteBtn = new MetroButton(); billingPortalBtn = new MetroButton(); manage_license_btn = new MetroButton(); deactivate_lic = new MetroButton();
            activate_lic = new MetroButton(); cancel_btn_lic = new MetroButton(); btnCancel = new MetroButton(); btnSave = new MetroButton();
            getRemDevs = new MetroButton(); learnCompliance = new MetroButton(); increaseChannels = new MetroButton(); upgradeCloud = new MetroButton();
            stopsvc = new MetroButton(); strtsvc = new MetroButton();
            runatlogin = new MetroCheckBox(); displaytlmetro = new MetroCheckBox(); showGUIDs = new MetroCheckBox(); defPortbox = new MetroCheckBox(); ASIenable = new MetroCheckBox();
            error_semaphore = new MetroLink(); support_website_url = new MetroLink(); lblErrMsg = new MetroLink();
            settingsTile = new MetroTile(); dashboardTile = new MetroTile(); taskListTile = new MetroTile(); helpTile = new MetroTile();
            mainTabControl = new MetroTabControl(); taskListPage = new MetroTabPage(); homePage = new MetroTabPage(); settingsPage = new MetroTabPage();
            dashboardPage = new MetroTabPage(); licensePage = new MetroTabPage(); helpPage = new MetroTabPage(); recordingInstancesPage = new MetroTabPage();
            limit_numeric = new NumericUpDown(); startTime_picker = new DateTimePicker();
            outputFolderDialog = new FolderBrowserDialog(); REGFileDialog = new OpenFileDialog();
            startImage = new PictureBox(); support_logo = new PictureBox();
            dataTaskView = new DataGridView(); dgvMachineDetails = new DataGridView(); dgvInputDevices = new DataGridView(); dgvSelectedDevices = new DataGridView();
            remoteDeviceList = new ListView(); deviceHeader = new ColumnHeader(); nameHeader = new ColumnHeader(); channelsHeader = new ColumnHeader();
            storageMeter = new CircularProgressBar.CircularProgressBar(); channelsMeter = new CircularProgressBar.CircularProgressBar();
            transcriptionMeter = new CircularProgressBar.CircularProgressBar();
            storageMeterCalc = new Timer(components); billingCal = new MonthCalendar(); announcementsBox = new GroupBox(); announcementBrowser = new WebBrowser();

            // Top tiles and the tab control; the tiles and displayTL select pages by index:
            // 0 home, 1 task list, 2 settings, 3 help & support, 4 recording instances, 5 dashboard, 6 licence.
            foreach (var tile in new[] { dashboardTile, taskListTile, settingsTile, helpTile }) tile.Height = 70;
            Table(tilesLayout, 4, dashboardTile, taskListTile, settingsTile, helpTile);
            for (int i = 0; i < 4; i++) tilesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
            Table(mainLayout, 1, tilesLayout, mainTabControl);
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 80));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            mainTabControl.TabPages.AddRange(new TabPage[] { homePage, taskListPage, settingsPage, helpPage, recordingInstancesPage, dashboardPage, licensePage });
            string[] pageTexts = { "Home", "Task List", "Settings", "Help and Support", "Recording Instances", "Dashboard", "License" };
            string[] pageNames = { "homePage", "taskListPage", "settingsPage", "helpPage", "recordingInstancesPage", "dashboardPage", "licensePage" };
            for (int i = 0; i < 7; i++) { var p = mainTabControl.TabPages[i]; p.Name = pageNames[i]; p.Text = pageTexts[i]; p.Padding = new Padding(8); }

            // 0 Home
            startImage.Image = Properties.Resources.summit_mts_text_square;
            startImage.SizeMode = PictureBoxSizeMode.Zoom;
            startImage.Height = 160;
            expiresLBL.Text = "License expires:";
            clientIdLBL.Text = "Client ID";
            announcementsBox.Text = "Announcements";
            announcementsBox.Height = 200;
            announcementBrowser.Dock = DockStyle.Fill;
            announcementsBox.Controls.Add(announcementBrowser);
            homePage.Controls.Add(Table(homeLayout, 2, startImage, null, license_label, null, expiresLBL, exp_label, clientIdLBL, cliID, announcementsBox));
            homeLayout.SetColumnSpan(announcementsBox, 2);

            // 1 Task list: the task form, its buttons and the task grid
            format_combo.Items.AddRange(new object[] { "WAV", "MP3" });
            sampleRate_combo.Items.AddRange(new object[] { "8000", "11025", "16000", "22050", "44100", "48000" });
            channels_combo.Items.AddRange(new object[] { "1", "2", "3", "4", "5", "6", "7", "8" });
            format_combo.SelectedIndex = 0; sampleRate_combo.SelectedIndex = 4; channels_combo.SelectedIndex = 0;
            limit_numeric.Maximum = 86400;
            limit_numeric.Value = 60;
            browse.Text = "...";
            Table(limitLayout, 2, limit_numeric, min_sec_lbl);
            Table(filePathLayout, 2, filePath_txt, browse);
            filePathLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Table(taskFieldsLayout, 4,
                taskNameLBL, taskName_txt, audioDevLBL, audioDevice_combo,
                startTimeLBL, startTime_picker, formatLBL, format_combo,
                limitLBL, limitLayout, sampleRateLBL, sampleRate_combo,
                instanceLBL, cmbMachine, channelsLBL, channels_combo,
                portLBL, portNo, filePathLBL, filePathLayout);
            for (int i = 0; i < 4; i++) taskFieldsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, i % 2 == 0 ? 15 : 35));
            error_semaphore.Visible = false;
            Table(taskButtonsLayout, 4, addTask, deleteTask, clearTask, error_semaphore);
            Table(taskFormLayout, 1, taskFieldsLayout, taskButtonsLayout);
            taskListPage.Controls.Add(Table(taskListLayout, 1, taskFormLayout, Grid(dataTaskView)));
            taskListLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // 2 Settings, with the audio devices beside them
            language_selector.Items.AddRange(new object[] { "English", "Français", "Español", "Русский", "Deutsch" });
            ASIenable.Text = "ASI";
            strtsvc.Text = "Start scheduling service";
            stopsvc.Text = "Stop scheduling service";
            refreshDevs.Text = "Refresh devices";
            Table(languageLayout, 2, lang_lbl, language_selector);
            Table(serviceButtonsLayout, 1, strtsvc, stopsvc);
            settingsSplitContainer.Size = new Size(1060, 560);
            settingsSplitContainer.SplitterDistance = 380;
            settingsSplitContainer.Dock = DockStyle.Fill;
            settingsSplitContainer.Panel1.Controls.Add(Table(settingsubpanel, 1, runatlogin, displaytlmetro, showGUIDs, ASIenable, languageLayout, serviceButtonsLayout));
            settingsSplitContainer.Panel2.Controls.Add(Table(devicesLayout, 1, refreshDevs, Grid(dgvInputDevices), Grid(dgvSelectedDevices)));
            settingsPage.Controls.Add(settingsSplitContainer);

            // 3 Help & support
            support_logo.SizeMode = PictureBoxSizeMode.Zoom;
            support_logo.Height = 120;
            supportWebsiteBtn.Text = "Support website";
            Table(contactHeadersLayout, 2, sales_header, support_header);
            Table(contactPhonesLayout, 2, sales_telephone, support_telephone);
            Table(contactEmailsLayout, 2, sales_email, support_email);
            foreach (var t in new[] { contactHeadersLayout, contactPhonesLayout, contactEmailsLayout })
            { t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); }
            helpPage.Controls.Add(Table(helpLayout, 1, support_logo, contactHeadersLayout, contactPhonesLayout, contactEmailsLayout, support_website_url));

            // 4 Recording instances (machines) and a machine's devices
            metadataServiceUrlLBL.Text = "Metadata Service URL";
            btnSave.Text = "Save";
            remoteDeviceList.View = View.Details;
            remoteDeviceList.Height = 120;
            deviceHeader.Text = "Device"; nameHeader.Text = "Name"; channelsHeader.Text = "Channels";
            deviceHeader.Width = nameHeader.Width = 200;
            remoteDeviceList.Columns.AddRange(new[] { deviceHeader, nameHeader, channelsHeader });
            txtRemarks.Multiline = true;
            txtRemarks.Height = 40;
            recordingInstancesPage.Controls.Add(Table(recordingInstancesLayout, 4,
                instanceNameLBL, txtMachineName, availDevsLBL, getRemDevs,
                serviceAddressLBL, txtServiceURL, remoteDeviceList, null,
                metadataServiceUrlLBL, metadataServiceUrlTxt, null, null,
                instancePortLBL, txtPortNumber, defPortbox, null,
                notesLBL, txtRemarks, null, null,
                btnSave, btnCancel, lblErrMsg, null,
                Grid(dgvMachineDetails)));
            recordingInstancesLayout.SetRowSpan(remoteDeviceList, 4);
            recordingInstancesLayout.SetColumnSpan(remoteDeviceList, 2);
            recordingInstancesLayout.SetColumnSpan(lblErrMsg, 2);
            recordingInstancesLayout.SetColumnSpan(dgvMachineDetails, 4);
            foreach (float w in new float[] { 15, 35, 25, 25 }) recordingInstancesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, w));
            for (int i = 0; i < 6; i++) recordingInstancesLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // 5 Dashboard: storage and channel meters, billing date, upgrades
            foreach (var m in new[] { storageMeter, channelsMeter, transcriptionMeter }) m.Size = new Size(180, 180);
            transcriptionMeter.Text = "Transcription";
            billingLBL.Text = "Billing";
            billingPortalBtn.Text = "Billing portal";
            dashboardPage.Controls.Add(Table(dashboardLayout, 4,
                storageMeter, channelsMeter, transcriptionMeter, billingCal,
                learnCompliance, increaseChannels, upgradeCloud, billingPortalBtn, null, null, null, billingLBL));
            billingCal.Dock = DockStyle.None;

            // 6 Licence
            machineIdLBL.Text = "Machine ID";
            serialLBL.Text = "Serial";
            copy2clipboard.Text = "Copy";
            browse4lic.Text = "...";
            reg_btn.Text = "Register";
            activate_lic.Text = "Activate"; deactivate_lic.Text = "Deactivate"; manage_license_btn.Text = "Manage"; cancel_btn_lic.Text = "Cancel";
            licensePage.Controls.Add(Table(licenseLayout, 4,
                machineIdLBL, cpuid_box, copy2clipboard, null,
                serialLBL, serial_text, null, null,
                null, regfile_path, browse4lic, reg_btn,
                activate_lic, deactivate_lic, manage_license_btn, cancel_btn_lic));

            storageMeterCalc.Interval = 60000;
            storageMeterCalc.Enabled = true;

            Load += Form1_Load;
            settingsTile.Click += settingsTile_Click;
            dashboardTile.Click += dashboardTile_Click;
            taskListTile.Click += taskListTile_Click;
            helpTile.Click += helpTile_Click;
            addTask.Click += addTask_Click;
            clearTask.Click += clearTask_Click;
            deleteTask.Click += deleteTask_Click;
            error_semaphore.Click += error_semaphore_Click;
            browse.Click += browse_Click;
            btnSave.Click += btnSave_Click;
            btnCancel.Click += btnCancel_Click;
            getRemDevs.Click += getRemDevs_Click;
            dgvInputDevices.CellContentClick += dgvInputDevices_CellContentClick;
            dgvSelectedDevices.CellContentClick += dgvSelectedDevices_CellContentClick;
            dgvMachineDetails.CellContentClick += dgvMachineDetails_CellContentClick;
            defPortbox.CheckedChanged += defPortbox_CheckedChanged;
            displaytlmetro.DataBindings.Add(new Binding("Checked", Properties.Settings.Default, "displayTL", true, DataSourceUpdateMode.OnPropertyChanged));
            defPortbox.DataBindings.Add(new Binding("Checked", Properties.Settings.Default, "useDefPort", true, DataSourceUpdateMode.OnPropertyChanged));
            strtsvc.Click += strtsvc_Click;
            stopsvc.Click += stopsvc_Click;
            storageMeterCalc.Tick += storageMeterCalc_Tick;
            audioDevice_combo.SelectedIndexChanged += audioDevice_combo_SelectedIndexChanged;
            language_selector.SelectedIndexChanged += language_selector_SelectedIndexChanged;
            mainTabControl.Selected += mainTabControl_Selected;
            dataTaskView.CellClick += dataTaskView_CellClick;

            // Mono binds a grid again when its window is made (on a hidden tab page: when first shown),
            // which rebuilds its columns; the windows are made now.
            foreach (var g in new[] { dataTaskView, dgvMachineDetails, dgvInputDevices, dgvSelectedDevices }) g.Handle.ToString();

            Controls.Add(mainLayout);
            ClientSize = new Size(1100, 720);
            Name = "Form1";
            Text = "SideCAR Admin Console";
        }
    }
}
