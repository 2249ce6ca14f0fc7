/*
 * Keeps the accounts as rows of accountListView, each row's Tag holding its AmtUserAcl, and the
 * list itself is the only working copy. The constructor loads the given accounts through SetItem,
 * and the Add / Change button builds a new entry from the three fields to go through SetItem
 * again. Selecting a row copies its entry back into the fields. UpdateButtons runs after each
 * change, and the OK click gathers the Tags into aclArray. The realm check boxes and RealmNames
 * are matched by position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ManageabilityStack;

namespace ManageabilityControls
{
    /// <summary>
    /// Shows a firmware's user accounts and, when editable, changes them: an account is added or,
    /// under a name already listed, changed with the name, password and realms below the list,
    /// and the selected one is removed. The firmware never gives a password back, and the list is
    /// written whole, so OK needs a password for every account. The result is aclArray.
    /// </summary>
    public class AccessControlSetupForm : Form
    {
        // The realms, the groups of calls that an account may make.
        static readonly Dictionary<uint, string> RealmNames = new Dictionary<uint, string>
        {
            { 2, "Redirection" }, { 3, "Administration" }, { 4, "Hardware asset" }, { 5, "Remote control" }, { 6, "Storage" },
            { 7, "Event manager" }, { 8, "Storage administration" }, { 9, "Agent presence (local)" }, { 10, "Agent presence (remote)" },
            { 11, "System defense" }, { 12, "Network time" }, { 13, "General information" }, { 14, "Firmware update" },
            { 15, "Endpoint information" }, { 16, "Local user notification" }, { 17, "Endpoint access control" },
            { 18, "Endpoint access control administration" }, { 19, "Event log reader" }, { 20, "Audit log" }, { 21, "Access control" }
        };

        /// <summary>
        /// Stays null unless OK is clicked, and OK is only ever enabled when the form is editable.
        /// </summary>
        public AmtSecurityAdmin.AmtUserAcl[] aclArray;
        private bool editable;

        /// <summary>
        /// MultiSelect off leaves at most one row selected for ShowSelected and Remove, and
        /// HideSelection off keeps that row marked while the fields below have focus.
        /// </summary>
        private ListView accountListView = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private TextBox nameTextBox = new TextBox(), passwordTextBox = new TextBox { UseSystemPasswordChar = true };
        private CheckedListBox realmListBox = new CheckedListBox { CheckOnClick = true };
        private Button setButton = new Button { Text = "Add / Change" }, removeButton = new Button { Text = "Remove" };
        private Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK }, cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public AccessControlSetupForm(AmtSecurityAdmin.AmtUserAcl[] acl, bool editable)
        {
            this.editable = editable;
            Text = "User Accounts";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 420);
            accountListView.SetBounds(12, 12, 436, 140);
            accountListView.Columns.Add("User name", 140);
            accountListView.Columns.Add("Realms", 290);
            // A null list gives an empty form. Entries sharing a user name end up in one row,
            // holding the later entry, since SetItem matches by name.
            foreach (AmtSecurityAdmin.AmtUserAcl entry in acl ?? new AmtSecurityAdmin.AmtUserAcl[0]) SetItem(new AmtSecurityAdmin.AmtUserAcl(entry.Username, entry.Password, entry.Realms));
            Controls.Add(new Label { Text = "User name:", Location = new Point(12, 165), AutoSize = true });
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 195), AutoSize = true });
            Controls.Add(new Label { Text = "Realms:", Location = new Point(12, 225), AutoSize = true });
            nameTextBox.SetBounds(100, 162, 200, 20);
            passwordTextBox.SetBounds(100, 192, 200, 20);
            realmListBox.SetBounds(100, 222, 348, 150);
            // Both this loop and RealmNames.Keys enumerate the same unchanged dictionary, so check
            // box i stands for key i; ShowSelected and CheckedRealms rely on that.
            foreach (KeyValuePair<uint, string> realm in RealmNames) realmListBox.Items.Add(realm.Value);
            setButton.SetBounds(318, 160, 130, 23);
            removeButton.SetBounds(318, 190, 130, 23);
            okButton.SetBounds(292, 385, 75, 23);
            cancelButton.SetBounds(373, 385, 75, 23);
            Controls.AddRange(new Control[] { accountListView, nameTextBox, passwordTextBox, realmListBox, setButton, removeButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            accountListView.SelectedIndexChanged += delegate { ShowSelected(); };
            // The name is trimmed but the password is kept as typed; an empty password is accepted
            // here and leaves OK disabled.
            setButton.Click += delegate { SetItem(new AmtSecurityAdmin.AmtUserAcl(nameTextBox.Text.Trim(), passwordTextBox.Text, CheckedRealms())); };
            // UpdateButtons runs after removal because taking out an account without a password
            // can enable OK again.
            removeButton.Click += delegate { foreach (ListViewItem item in accountListView.SelectedItems) accountListView.Items.Remove(item); UpdateButtons(); };
            nameTextBox.TextChanged += delegate { UpdateButtons(); };
            // The button's DialogResult closes the form after this handler, and the accounts keep
            // the list's row order.
            okButton.Click += delegate { aclArray = accountListView.Items.Cast<ListViewItem>().Select(i => (AmtSecurityAdmin.AmtUserAcl)i.Tag).ToArray(); };
            nameTextBox.Enabled = passwordTextBox.Enabled = realmListBox.Enabled = editable;
            UpdateButtons();
        }

        // Adds the account, or replaces the one of the same name.
        private void SetItem(AmtSecurityAdmin.AmtUserAcl entry)
        {
            // The match is by exact, case-sensitive text, so "admin" and "Admin" become two rows.
            ListViewItem item = accountListView.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == entry.Username) ?? accountListView.Items.Add(entry.Username);
            item.Tag = entry;
            // Clearing the sub-items also empties the row's own text, which is why the name is set
            // again before the realms column is added.
            item.SubItems.Clear();
            item.Text = entry.Username;
            // Known realms show by name and others by number, for example {3, 99} gives
            // "Administration, 99"; null realms give an empty column.
            item.SubItems.Add(string.Join(", ", (entry.Realms ?? new uint[0]).Select(r => RealmNames.ContainsKey(r) ? RealmNames[r] : r.ToString())));
            UpdateButtons();
        }

        private void ShowSelected()
        {
            // Losing the selection also raises the change event, and then the fields keep what
            // they held.
            if (accountListView.SelectedItems.Count == 0) return;
            AmtSecurityAdmin.AmtUserAcl entry = (AmtSecurityAdmin.AmtUserAcl)accountListView.SelectedItems[0].Tag;
            nameTextBox.Text = entry.Username;
            passwordTextBox.Text = entry.Password;
            uint[] realms = RealmNames.Keys.ToArray();
            // Realm numbers outside RealmNames have no box, so applying Add / Change to this
            // account keeps only its known realms.
            for (int i = 0; i < realms.Length; i++) realmListBox.SetItemChecked(i, entry.Realms != null && entry.Realms.Contains(realms[i]));
            UpdateButtons();
        }

        private uint[] CheckedRealms()
        {
            uint[] realms = RealmNames.Keys.ToArray();
            // CheckedIndices come in ascending order, so checking boxes 0 and 2 gives keys {2, 4}.
            return realmListBox.CheckedIndices.Cast<int>().Select(i => realms[i]).ToArray();
        }

        private void UpdateButtons()
        {
            setButton.Enabled = editable && nameTextBox.Text.Trim().Length > 0;
            removeButton.Enabled = editable && accountListView.SelectedItems.Count > 0;
            okButton.Enabled = editable && accountListView.Items.Cast<ListViewItem>().All(i => !string.IsNullOrEmpty(((AmtSecurityAdmin.AmtUserAcl)i.Tag).Password));
        }
    }
}
