/*
 * Keeps the main form's remote-control boot and power choices, asset view, exports, language
 * switching and server login in step with the AmtSystem selected in mainTreeView. Each AmtSystem
 * carries an ISDUUtils.UserOptions object in its Tag: SetRemoteControlTabOptions writes radio
 * states into it, RefreshRemoteControlTabOptions copies them back onto the controls when a node is
 * shown, and InitialiseRemoteControlTabOptions fills in defaults. Menu handlers read the tree and
 * its AmtSystem objects to save settings, export motherboard data or open edit dialogs. The login
 * handler builds a MeshSwarmServer, attaches its events and then connects, or disconnects the
 * existing one.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.IO;

using ManageabilityStack;
using ManageabilityControls;
using MeshInterface;

namespace AMT_Info_Browser
{
    public partial class MainForm : Form
    {
        #region Remote Control

        /// <summary>
        /// Copies one control's state into the selected system's UserOptions, creating that object
        /// on first use. The index picks the control: 1 and 2 copy the boot-image radio's Checked
        /// and Enabled as they are, while 3–5 and 8–12 write only when their radio is checked.
        /// CheckedChanged fires on the radio being unchecked as well as on the one being checked,
        /// so this guard leaves the stored selection on the newly checked radio. Indexes with no
        /// case change nothing.
        /// </summary>
        private void SetRemoteControlTabOptions(uint optionIndex)
        {
            AmtSystem computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
            if (null == computer) return;
            // Lazy creation means every later cast of Tag to UserOptions in this method finds an
            // object.
            if (null == computer.Tag) computer.Tag = new ISDUUtils.UserOptions();

            switch (optionIndex)
            {
                case 1:
                    ((ISDUUtils.UserOptions)computer.Tag).IsBootImageChecked = this.remoteCmdBootImageRadioButton.Checked;
                    break;

                case 2:
                    ((ISDUUtils.UserOptions)computer.Tag).IsBootImageEnabled = this.remoteCmdBootImageRadioButton.Enabled;
                    break;

                case 3:
                    if (Floppyradio.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).ImageRebootOptionSelected = ISDUUtils.AmtImageRebootOptionSelected.FloppyImageSelected;
                    }
                    break;

                case 4:
                    if (CDradio.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).ImageRebootOptionSelected = ISDUUtils.AmtImageRebootOptionSelected.CDImageSelected;
                    }
                    break;

                case 5:
                    if (Imageradio.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).ImageRebootOptionSelected = ISDUUtils.AmtImageRebootOptionSelected.FileImageSelected;
                    }
                    break;

                case 8:
                    if (remoteCmdPowerOnRadioButton.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected =
                            ISDUUtils.AmtRemoteControlOptionSelected.PowerOnSelected;
                    }
                    break;

                case 9:
                    if (remoteCmdPowerOffRadioButton.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected =
                            ISDUUtils.AmtRemoteControlOptionSelected.PowerOffSelected;
                    }
                    break;

                case 10:
                    if (remoteCmdBootBiosRadioButton.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected =
                            ISDUUtils.AmtRemoteControlOptionSelected.BootWithBiosSelected;
                    }
                    break;

                case 11:
                    if (remoteCmdPowerCycleRadioButton.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected =
                            ISDUUtils.AmtRemoteControlOptionSelected.CyclePowerSelected;
                    }
                    break;

                case 12:
                    if (remoteCmdWarmResetRadioButton.Checked)
                    {
                        ((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected =
                            ISDUUtils.AmtRemoteControlOptionSelected.WarmResetSelected;
                    }
                    break;
            }
        }

        /// <summary>
        /// Restores the remote-control tab from the selected system's saved UserOptions, so each
        /// system keeps its own choices as the user moves between nodes. Without a saved Tag the
        /// radios keep whatever state they already had.
        /// </summary>
        private void RefreshRemoteControlTabOptions()
        {
            AmtSystem computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
            if (null == computer) return;
            
            // The image group is usable only while the system is connected.
            SettargetimageGrp.Enabled = ((computer.State == AmtSystemObjState.Connected));

            if (computer.Tag != null)
            {
                Floppyradio.Checked = (((ISDUUtils.UserOptions)computer.Tag).ImageRebootOptionSelected == ISDUUtils.AmtImageRebootOptionSelected.FloppyImageSelected);
                CDradio.Checked = (((ISDUUtils.UserOptions)computer.Tag).ImageRebootOptionSelected == ISDUUtils.AmtImageRebootOptionSelected.CDImageSelected);
                Imageradio.Checked = (((ISDUUtils.UserOptions)computer.Tag).ImageRebootOptionSelected == ISDUUtils.AmtImageRebootOptionSelected.FileImageSelected);

                remoteCmdBootImageRadioButton.Checked = ((ISDUUtils.UserOptions)computer.Tag).IsBootImageChecked;
                remoteCmdPowerOnRadioButton.Checked = (((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected ==
                                                       ISDUUtils.AmtRemoteControlOptionSelected.PowerOnSelected);

                remoteCmdPowerOffRadioButton.Checked = (((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected ==
                                                        ISDUUtils.AmtRemoteControlOptionSelected.PowerOffSelected);

                remoteCmdBootBiosRadioButton.Checked = (((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected ==
                                                        ISDUUtils.AmtRemoteControlOptionSelected.BootWithBiosSelected);

                remoteCmdPowerCycleRadioButton.Checked = (((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected ==
                                                         ISDUUtils.AmtRemoteControlOptionSelected.CyclePowerSelected);

                remoteCmdWarmResetRadioButton.Checked = (((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected ==
                                                         ISDUUtils.AmtRemoteControlOptionSelected.WarmResetSelected);

            }

            // Called after the radios are restored, so the handler sees the saved selection rather
            // than that of the previously shown system.
            RemoteControl_CheckedChanged(this, null);
            // Runs last, so a disconnected system always ends with the image controls disabled and
            // boot-image unchecked, whatever the saved options say.
            if (computer.State != AmtSystemObjState.Connected)
            {
                this.SettargetimageGrp.Enabled = false;
                this.remoteCmdBootImageRadioButton.Enabled = false;
                this.remoteCmdBootImageRadioButton.Checked = false;
            }
        }

        /// <summary>
        /// Sets first-use defaults: boot image checked and enabled, floppy image, power on and
        /// console off. The Tag must already hold a UserOptions, since it is cast without a check.
        /// </summary>
        private void InitialiseRemoteControlTabOptions(AmtSystem computer)
        {
            if (null == computer) return;
            ((ISDUUtils.UserOptions)computer.Tag).IsBootImageChecked = true;
            ((ISDUUtils.UserOptions)computer.Tag).IsBootImageEnabled = true;
            ((ISDUUtils.UserOptions)computer.Tag).ImageRebootOptionSelected = ISDUUtils.AmtImageRebootOptionSelected.FloppyImageSelected;
            ((ISDUUtils.UserOptions)computer.Tag).RemoteControlOptionSelected = ISDUUtils.AmtRemoteControlOptionSelected.PowerOnSelected;
            ((ISDUUtils.UserOptions)computer.Tag).IsShowConsoleChecked = false;
        }

        //Event to set the the floppy option in radio button
        private void RadioFloppy_CheckedChanged(object sender, EventArgs e)
        {
            SetRemoteControlTabOptions(3);
        }

        //Event to set the CD option in radio button
        private void RadioCD_CheckedChanged(object sender, EventArgs e)
        {
            SetRemoteControlTabOptions(4);
        }

        private void radTCPPort_CheckedChanged(object sender, EventArgs e)
        {
            SetRemoteControlTabOptions(6);
        }

        private void radTLSPort_CheckedChanged(object sender, EventArgs e)
        {
            SetRemoteControlTabOptions(7);
        }

        #endregion

        /// <summary>
        /// Enables the floppy and CD radios only when the local machine has such a drive, and
        /// unchecks and disables a radio when none is found. Drive letters that do not exist report
        /// DriveType.NoRootDirectory, so they match neither test.
        /// </summary>
        private void CheckForExternalDrives()
        {
            bool floppy = false;
            bool cdRom = false;
            for (char c = 'A'; c <= 'Z'; c++)
            {
                DriveInfo drive = new DriveInfo(c.ToString());
                // Only a removable drive at A or B counts as a floppy, so a USB stick at E leaves
                // floppy false.
                if (((drive.DriveType == DriveType.Removable) && ((c == 'A') || (c == 'B'))))
                {
                    floppy = true;
                }
                if (drive.DriveType == DriveType.CDRom)
                {
                    cdRom = true;
                }
            }
            if (!floppy)
            {
                Floppyradio.Checked = false;
                Floppyradio.Enabled = false;
            }
            else
            {
                Floppyradio.Enabled = true;
            }
            if (!cdRom)
            {
                CDradio.Checked = false;
                CDradio.Enabled = false;
            }
            else
            {
                CDradio.Enabled = true;
            }
        }

        #region Save Settings

        /// <summary>
        /// Stores the systems added by hand in the application settings. Only direct children of
        /// rootNode whose Tag is exactly AmtSystem are looked at, and those with a MeshId are
        /// skipped, so systems that came from a server are not saved. The list is SOAP-serialized,
        /// turned to hex text, stored in MainSettings and saved.
        /// </summary>
        public void SaveSettings()
        {
            if (rootNode == null) return;

            // Save systems
            ArrayList systemsInfo = new ArrayList();
            foreach (TreeNode node in rootNode.Nodes)
            {
                // GetType equality needs the exact type, so a Tag of a type derived from AmtSystem
                // is not saved.
                if (node.Tag.GetType() == typeof(AmtSystem))
                {
                    AmtSystem computer = ((AmtSystem)node.Tag);
                    if (computer.MeshId == null) systemsInfo.Add(new AmtSerialSystemSettings(computer));
                }
            }
            AMT_Info_Browser.Properties.Settings.Default.MainSettings = ISDUUtils.BytesToHex(Utils.SerializeSoap(systemsInfo));
            AMT_Info_Browser.Properties.Settings.Default.Save();
        }

        #endregion

        #region Event Handlers

        #region Context Menus

        /// <summary>
        /// Removes the selected system from the tree; the root itself cannot be removed. The system
        /// is disconnected and its details cleared before its node goes, so the detail panes show
        /// nothing for a node that is no longer in the tree.
        /// </summary>
        private void removeComputerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = mainTreeView.SelectedNode;
            if ((treeNode == null) || (treeNode == rootNode)) return;

            AmtSystem computer = (AmtSystem)treeNode.Tag;
            computer.Disconnect();
            RemoveDetails();
            rootNode.Nodes.Remove(treeNode);
            // The root is selected then, as on Windows, so that the discovery panel shows.
            mainTreeView.SelectedNode = rootNode;
        }
        /// <summary>
        /// Switches the UI culture of the current thread to the given culture name after the user
        /// confirms, then closes the form. Asking for the culture already in use returns without a
        /// prompt, and choosing No leaves the culture unchanged.
        /// </summary>
        private void ChangeLanguage(string lang)
        {
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Equals(new System.Globalization.CultureInfo(lang))) return;
            if (MessageBox.Show(this, AMT_Info_Browser.Properties.Resources.LanguagesChanging, AMT_Info_Browser.Properties.Resources.LanguagesTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);
                this.Close();
            }
        }
        private void englishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("en");
        }

        private void franceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("fr");
        }

        private void germanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("de");
        }

        private void spanishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("es");
        }

        private void italianToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("it");
        }

        private void russianToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("ru");
        }

        private void japaneseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("ja-JP");
        }

        private void chineseToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ChangeLanguage("zh-CHS");
        }

        private void brazilianPortugueseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguage("pt");
        }
        #endregion

        #region Event Log
        /// <summary>
        /// Stretches the last column to fill the width left by the others, less a margin that
        /// alternates between 0x17 and 0x16 on each call. With a width of 500 and two other columns
        /// of 100 and 150, the last column becomes 227, and a second call with nothing changed sets
        /// it to 228. A list with one column or none is left alone.
        /// </summary>
        private void UpdateListViewSize(ListView control)
        {
            int sizewidth = 0;
            if (control.Columns.Count <= 1)
            {
                return;
            }
            for (int i = 0; i < (control.Columns.Count - 1); i++)
            {
                sizewidth += control.Columns[i].Width;
            }
            if (control.Columns[control.Columns.Count - 1].Width == (control.Width - sizewidth) - 0x17)
            {
                control.Columns[control.Columns.Count - 1].Width = (control.Width - sizewidth) - 0x16;
            }
            else
            {
                control.Columns[control.Columns.Count - 1].Width = (control.Width - sizewidth) - 0x17;
            }
        }

        //Export motherboard data of activated AMT systems
        private void exportMotherBoardSeriToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Collects the AmtSystem tags under rootNode; the export needs at least one connected
            // system, and either no systems or none connected shows the same no-data message.
            ArrayList arrComputers = ISDUUtils.GetNodeTagsofTypeRec(rootNode, typeof(AmtSystem));
            if ((arrComputers == null) || (arrComputers.Count == 0))
            {
                System.Windows.Forms.MessageBox.Show(AMT_Info_Browser.Properties.Resources.Nodatamsg, AMT_Info_Browser.Properties.Resources.Nodatamsgtle);
                return;
            }
            int arrComputersCount = 0;
            foreach (AmtSystem computer in arrComputers)
            {
                if (computer.State == AmtSystemObjState.Connected) arrComputersCount++;
            }
            if (arrComputersCount == 0)
            {
                System.Windows.Forms.MessageBox.Show(AMT_Info_Browser.Properties.Resources.Nodatamsg, AMT_Info_Browser.Properties.Resources.Nodatamsgtle);
                return;
            }
            saveFileDialog.Title = "Export data";
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.FileName = "ExportMotherBoardData.csv";
            saveFileDialog.Filter = "Comma Seperated Values (*.csv)|*.csv";
            if (saveFileDialog.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // Any file already at the chosen path is deleted before writing, so nothing from
                // an earlier file stays there; a failure to delete ends the export with a message.
                if (File.Exists(saveFileDialog.FileName))
                {
                    File.Delete(saveFileDialog.FileName);
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(AMT_Info_Browser.Properties.Resources.Filenotopenmsg);
                return;
            }
            // The shared row counter in ISDUUtils is reset before every export, so each export
            // starts counting rows afresh for ExportMBCofig.
            ISDUUtils.iRowCount = 0;
            foreach (AmtSystem computer in arrComputers)
            {
                if (computer.State == AmtSystemObjState.Connected)
                {
                    // Only connected systems are exported, and the first false result from
                    // ExportMBCofig stops the loop, leaving later systems out.
                    if (!ISDUUtils.ExportMBCofig(computer, saveFileDialog.FileName)) break;
                }
            }
        }

        /// <summary>
        /// Lays the form out first so the list views have their new widths, then refits the last
        /// column of the event, asset and discovery lists.
        /// </summary>
        private void eventLogListView_SizeChanged(object sender, EventArgs e)
        {
            this.PerformLayout();
            UpdateListViewSize(eventLogListView);
            UpdateListViewSize(assetListView);
            UpdateListViewSize(discoveryListView);
        }

        /// <summary>
        /// Opens the remote desktop settings editor only for a connected system that has a
        /// RemoteDesktop object. On OK the tree's selection handler is run again so the panes show
        /// the changed settings.
        /// </summary>
        private void kvmSettingsButton_Click(object sender, EventArgs e)
        {
            if (mainTreeView.SelectedNode == null) return;
            if ((mainTreeView.SelectedNode.Tag != null) && (mainTreeView.SelectedNode.Tag.GetType() == typeof(AmtSystem)))
            {
                AmtSystem computer = (AmtSystem)mainTreeView.SelectedNode.Tag;
                if ((computer.State == AmtSystemObjState.Connected) && (computer.RemoteDesktop != null))
                {
                    if (new RemoteDesktopEditForm(computer).ShowDialog(this) == DialogResult.OK)
                    {
                        mainTreeView_AfterSelect(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the alarm dialog only for a connected system whose CoreVersion is 6 or higher;
        /// otherwise the click does nothing.
        /// </summary>
        private void alarmClockButton_Click(object sender, EventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;
            AmtSystem computer = (AmtSystem)node.Tag;
            if ((computer == null) || (computer.State != AmtSystemObjState.Connected) || (computer.CoreVersion < 6)) return;
            new SetAlarmForm(computer).ShowDialog(this);
        }
        #endregion

        #region Application Menus

        /// <summary>
        /// Ticks the language item matching the current UI culture. Most items compare only the
        /// first two letters, so "fr-CA" ticks French and "pt-BR" ticks Brazilian Portuguese, while
        /// Japanese and Chinese need the whole name to be "ja-JP" or "zh-CHS".
        /// </summary>
        private void languageToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            englishToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Substring(0, 2).Equals("en");
            franceToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Substring(0, 2).Equals("fr");
            germanToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Substring(0, 2).Equals("de");
            spanishToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Substring(0, 2).Equals("es");
            italianToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Substring(0, 2).Equals("it");
            russianToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Substring(0, 2).Equals("ru");
            japaneseToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Equals("ja-JP");
            chineseToolStripMenuItem1.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Equals("zh-CHS");
            brazilianPortugueseToolStripMenuItem.Checked = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Substring(0, 2).Equals("pt");
        }
        #endregion

        private void mainContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // "Add computer" is shown only while at least one discovery list entry is selected.
            addComputerToolStripMenuItem1.Visible = (discoveryListView.SelectedItems.Count > 0);
        }

        #endregion

        #region Utility and UI Functions

        /// <summary>
        /// Fills the asset list from the system's cached hardware data, grouped into computer
        /// system, motherboard, processors, memory and media. Without a cache it shows a single
        /// loading entry and returns before BeginUpdate, so no EndUpdate is owed on that path. Each
        /// section appears only when its getter returns non-null.
        /// </summary>
        private void UpdateAssetLog(AmtSystem computer)
        {
            if (!computer.Assets.IsCached())
            {
                assetListView.Items.Clear();
                assetListView.Groups.Clear();
                assetListView.Items.Add(new ListViewItem(Properties.Resources.Loading, 21));
                return;
            }

            assetListView.BeginUpdate();
            assetListView.Items.Clear();
            assetListView.Groups.Clear();

            ListViewGroup group = null;
            AmtHardwareComputerSystem computerSystem = computer.Assets.GetComputerSystem();
            int imageIndex = GetIconIndex(computer);
            if (computerSystem != null)
            {
                group = new ListViewGroup(Properties.Resources.AssetComputerSystem);
                assetListView.Groups.Add(group);
                // Computer-system fields equal to the NotSpecified resource text are left out; the
                // UUID is always shown, and the serial number is shown without FilterStrEx, unlike
                // the other fields.
                if (!computerSystem.Manufacturer.Equals(Properties.Resources.NotSpecified))
                {
                    ListViewItem item = new ListViewItem(new string[2] {Properties.Resources.AssetManufacturer,
                        ISDUUtils.FilterStrEx(computerSystem.Manufacturer)}, imageIndex);
                    item.Group = group;
                    assetListView.Items.Add(item);
                }
                if (!computerSystem.Product.Equals(Properties.Resources.NotSpecified))
                {
                    ListViewItem item = new ListViewItem(new string[2] {Properties.Resources.AssetProduct,
                        ISDUUtils.FilterStrEx(computerSystem.Product)}, imageIndex);
                    item.Group = group;
                    assetListView.Items.Add(item);
                }
                if (!computerSystem.SerialNumber.Equals(Properties.Resources.NotSpecified))
                {
                    ListViewItem item = new ListViewItem(new string[2] {Properties.Resources.AssetSerialNumber,
                        computerSystem.SerialNumber}, imageIndex);
                    item.Group = group;
                    assetListView.Items.Add(item);
                }
                if (!computerSystem.Version.Equals(Properties.Resources.NotSpecified))
                {
                    ListViewItem item = new ListViewItem(new string[2] {Properties.Resources.AssetVersion,
                        ISDUUtils.FilterStrEx(computerSystem.Version)}, imageIndex);
                    item.Group = group;
                    assetListView.Items.Add(item);
                }
                {
                    ListViewItem item = new ListViewItem(new string[2] {Properties.Resources.AssetIdentifier,
                        computerSystem.UUID.ToString()}, imageIndex);
                    item.Group = group;
                    assetListView.Items.Add(item);
                }
            }

            // Base Board
            AmtHardwareBaseBoard baseBoard = computer.Assets.GetBaseBoard();
            // All four motherboard fields are listed whenever the board data exists, with no
            // NotSpecified test.
            if (baseBoard != null)
            {
                group = new ListViewGroup(Properties.Resources.AssetMotherboard);
                assetListView.Groups.Add(group);
                ListViewItem item = new ListViewItem(new string[2] { Properties.Resources.AssetManufacturer,
                    ISDUUtils.FilterStrEx(baseBoard.Manufacturer) }, imageIndex);
                item.Group = group;
                assetListView.Items.Add(item);
                item = new ListViewItem(new string[2] { Properties.Resources.AssetProduct,
                    ISDUUtils.FilterStrEx(baseBoard.Product) }, imageIndex);
                item.Group = group;
                assetListView.Items.Add(item);
                item = new ListViewItem(new string[2] { Properties.Resources.AssetVersion, 
                    ISDUUtils.FilterStrEx(baseBoard.Version) }, imageIndex);
                item.Group = group;
                assetListView.Items.Add(item);
                item = new ListViewItem(new string[2] { Properties.Resources.AssetSerialNumber, 
                    ISDUUtils.FilterStrEx(baseBoard.SerialNumber) }, imageIndex);
                item.Group = group;
                assetListView.Items.Add(item);
            }

            // Processors
            AmtHardwareProcessor[] processors = computer.Assets.GetProcessors();
            if (processors != null)
            {
                group = new ListViewGroup(Properties.Resources.AssetProcessors);
                assetListView.Groups.Add(group);
                // n advances for every processor, including those with no Version, so labels
                // follow slot positions: if the second of three has no Version, the entries read 1
                // and 3.
                int n = 1;
                if (processors != null)
                {
                    foreach (AmtHardwareProcessor processor in processors)
                    {
                        if (processor.Version != null)
                        {
                            ListViewItem item = new ListViewItem(new string[2] {string.Format(Properties.Resources.AssetProcessorNumber, n),
                        ISDUUtils.FilterStrEx(processor.Version.ToString()) }, 8);
                            item.Group = group;
                            assetListView.Items.Add(item);
                        }
                        n++;
                    }
                }
            }

            // Memory Modules
            AmtHardwareMemoryModule[] memoryModules = computer.Assets.GetMemoryModules();
            if (memoryModules != null)
            {
                group = new ListViewGroup(Properties.Resources.AssetMemory);
                assetListView.Groups.Add(group);
                int n = 1;
                foreach (AmtHardwareMemoryModule memoryModule in memoryModules)
                {
                    ListViewItem item;
                    // Size is divided by 1024 to give the MB figure, so 2097152 is shown as 2048
                    // MB; modules of size 0 are still listed, marked with the empty text.
                    if (memoryModule.Size != 0)
                    {
                        item = new ListViewItem(new string[2] {string.Format(Properties.Resources.AssetMemoryNumber, n),
                        memoryModule.Type + ", " + (memoryModule.Size / 1024) + " MB, " + memoryModule.Speed} , 9);
                    }
                    else
                    {
                        item = new ListViewItem(new string[2] {string.Format(Properties.Resources.AssetMemoryNumber, n),
                        Properties.Resources.AssetEmpty} , 9);
                    }
                    n++;
                    item.Group = group;
                    assetListView.Items.Add(item);
                }
            }

            // Media
            AmtHardwareMediaDevice[] mediaDevices = computer.Assets.GetMediaDevices();
            if (mediaDevices != null)
            {
                group = new ListViewGroup(Properties.Resources.AssetMediaDevices);
                assetListView.Groups.Add(group);
                int n = 1;
                foreach (AmtHardwareMediaDevice mediaDevice in mediaDevices)
                {
                    ListViewItem item;
                    if (mediaDevice.MaxMediaSize != 0)
                    {
                        // Integer division by 1048576 (1024 × 1024) rounds down, so 1073741824
                        // shows as 1024 and any size below 1048576 shows as 0.
                        UInt64 mediaSizeInMegabytes = mediaDevice.MaxMediaSize;
                        mediaSizeInMegabytes = (mediaSizeInMegabytes / 1048576);
                        string str = string.Format(Properties.Resources.AssetMegabytes, mediaSizeInMegabytes);
                        item = new ListViewItem(new string[2] {string.Format(Properties.Resources.AssetMediaNumber, n),
                    mediaDevice.ModelNumber.ToString() + ", " + str} , 11);
                    }
                    else
                    {
                        item = new ListViewItem(new string[2] {string.Format(Properties.Resources.AssetMediaNumber, n),
                        mediaDevice.ModelNumber.ToString() } , 11);
                    }
                    n++;
                    item.Group = group;
                    assetListView.Items.Add(item);
                }
            }
            // Pairs with BeginUpdate above, so the list redraws once after all groups are added.
            assetListView.EndUpdate();
        }

        #endregion

        #region Server Login

        /// <summary>
        /// Acts as logout while a server object exists: it disconnects and returns without opening
        /// the dialog. Otherwise it builds the login dialog according to ServerRestrictionMode.
        /// With 0 only serverinfo is offered and server choice is hidden; with 1 the second and
        /// first known services are offered, the second preselected, and an empty user name
        /// defaults to the current Windows account; any other value offers all known services with
        /// the first preselected.
        /// </summary>
        private void loginMeshCentralcomToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (swarmserver != null)
            {
                swarmserver.Disconnect();
                return;
            }

            // Login to server
            ServerLoginForm dialog;

            // Select server and login to a specific one
            if (ServerRestrictionMode == 0)
            {
                dialog = new ServerLoginForm(new MeshServiceInfo[] { serverinfo }, serverinfo);
            }
            // Either use Intel mesh, or let the user setup their own, with server authentication
            else if (ServerRestrictionMode == 1)
            {
                dialog = new ServerLoginForm(new MeshServiceInfo[] { MeshServiceInfo.KnownServices[1], MeshServiceInfo.KnownServices[0] }, MeshServiceInfo.KnownServices[1]);
                if ((dialog.Username == null) || (dialog.Username.Length == 0)) dialog.Username = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            }
            // Login normally
            else
            {
                dialog = new ServerLoginForm(MeshServiceInfo.KnownServices, MeshServiceInfo.KnownServices[0]);
            }


            using (dialog)
            {
                dialog.ShowServerSelection = (ServerRestrictionMode != 0);

                // Connect to selected server
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Network credentials are kept only for servers that use domain login. A name
                    // such as "lab\operator" is split at the first backslash into user "operator"
                    // and domain "lab"; a name without one gives a credential with no domain.
                    if (!dialog.Server.DomainAuth) { Credentials = null; }
                    else
                    {
                        int i = dialog.Username.IndexOf('\\');
                        if (i < 0) { Credentials = new NetworkCredential(dialog.Username, dialog.Password); }
                        else { Credentials = new NetworkCredential(dialog.Username.Substring(i + 1), dialog.Password, dialog.Username.Substring(0, i)); }
                    }

                    // The automatic update and load flags and every event handler are set before
                    // Connect, so events raised as the connection starts reach this form.
                    swarmserver = new MeshSwarmServer(dialog.Server, dialog.Username, dialog.Password);
                    swarmserver.AutoUpdateMeshs = true;
                    swarmserver.AutoUpdateNodes = true;
                    swarmserver.AutoLoadMeshBlocks = true;
                    swarmserver.AutoLoadNodeBlocks = true;
                    swarmserver.OnConnectionStateChanged += new MeshSwarmServer.OnServerChangedHandler(server_OnConnectionStateChanged);
                    swarmserver.OnDebug += new MeshSwarmServer.OnDebugHandler(server_OnDebug);
                    swarmserver.OnError += new MeshSwarmServer.OnErrorCodeHandler(server_OnError);
                    swarmserver.OnMeshInfoChanged += new MeshSwarmServer.OnMeshChangedHandler(server_OnMeshInfoChanged);
                    swarmserver.OnNodeInfoChanged += new MeshSwarmServer.OnNodeInfoChangedHandler(swarmserver_OnMeshNodeInfoChanged);
                    swarmserver.OnFullTunnelListChange += new MeshSwarmServer.OnFullTunnelListChangeHandler(swarmserver_OnFullTunnelListChange);
                    // Proxy use is turned off only for that one known service; any other server
                    // keeps the MeshSwarmServer default.
                    if (dialog.Server == MeshServiceInfo.MeshCentralIntel) swarmserver.AutoUseProxy = false;
                    swarmserver.Connect();
                }
            }
        }
        #endregion
    }
}
