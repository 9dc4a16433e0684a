/*
 * Maintains the per-user list of log locations in the registry. The constructor fills the list box
 * from the subkey names. Selecting an entry loads its values into the text boxes. Save checks the
 * boxes and writes them to the subkey named in the Name box, and Delete removes the selected
 * subkey with everything under it. Both rebuild the list from the registry afterwards, so the list
 * shows what is stored rather than what was typed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RadiaServerTool {
    /// <summary>
    /// Adds, changes and deletes the log locations stored under HKCU, one subkey per location name
    /// with "Path" and, for shares, "User", "Pass" and "Domain", as _readUserLocations of the
    /// browser reads them. Save stores the location under the name in the Name box; a Password
    /// left empty keeps the stored one.
    /// </summary>
    public class LocationEditor : Form {
        /// <summary>
        /// The tests build the same path by hand, so a change here must be made there too.
        /// </summary>
        private const string LocationsKey = "SOFTWARE\\TalbeNor GmbH\\RadiaServerLogBrowser\\LogLocations";

        private ListBox lstLocations;
        private Label lblName;
        private Label lblPath;
        private Label lblUser;
        private Label lblPassword;
        private Label lblDomain;
        private TextBox txtName;
        private TextBox txtPath;
        private TextBox txtUser;
        private TextBox txtPassword;
        private TextBox txtDomain;
        private Button btnSave;
        private Button btnDelete;
        private Button btnClose;

        public LocationEditor() {
            InitializeComponent();
            _listLocations();
        }

        /// <summary>
        /// Clearing first keeps repeated calls from listing entries twice. A missing key leaves the
        /// list empty instead of failing. Because the list box is Sorted, names appear
        /// alphabetically whatever order the registry returns them in.
        /// </summary>
        private void _listLocations() {
            lstLocations.Items.Clear();
            using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(LocationsKey)) {
                if (oKey != null)
                    lstLocations.Items.AddRange(oKey.GetSubKeyNames());
            }
        }

        private void lstLocations_SelectedIndexChanged(object sender, EventArgs e) {
            if (lstLocations.SelectedItem == null)
                return;
            string keyName = (string)lstLocations.SelectedItem;
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(LocationsKey + "\\" + keyName)) {
                txtName.Text = keyName;
                txtPath.Text = rk.GetValue("Path", "").ToString();
                txtUser.Text = rk.GetValue("User", "").ToString();
                txtDomain.Text = rk.GetValue("Domain", "").ToString();
                // The stored password is encrypted and never read back, so the box starts empty on
                // every selection.
                txtPassword.Text = "";
            }
        }

        /// <summary>
        /// Refuses an empty name or path and the name "Local RCS", which is kept for the local
        /// install.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e) {
            // The name is trimmed once and reused for the checks, the subkey name and the
            // reselection, so " a " and "a" address the same location.
            string keyName = txtName.Text.Trim();
            string refusal = null;
            // The checks run in order and only the first failure is reported. For example, "Local
            // RCS" with a blank path reports the missing path, not the reserved name.
            if (keyName.Equals(""))
                refusal = "Please enter a name for the location.";
            else if (txtPath.Text.Trim().Equals(""))
                refusal = "Please enter the path of the location's logs.";
            else if (keyName.Equals("Local RCS"))
                refusal = "\"Local RCS\" is the name of the local install; please choose another name.";
            if (refusal != null) {
                MessageBox.Show(this, refusal, "Edit Locations", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // CreateSubKey opens an existing subkey or creates a new one, so Save both adds and
            // overwrites. Changing the Name box therefore creates a second location and leaves the
            // old one in place.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(LocationsKey + "\\" + keyName)) {
                rk.SetValue("Path", txtPath.Text.Trim());
                // An empty User makes the location a plain path again, and all three credential
                // values are removed. The false argument stops DeleteValue from throwing when a
                // value is already absent.
                if (txtUser.Text.Trim().Equals("")) {
                    rk.DeleteValue("User", false);
                    rk.DeleteValue("Pass", false);
                    rk.DeleteValue("Domain", false);
                }
                else {
                    rk.SetValue("User", txtUser.Text.Trim());
                    // Domain is written even when its box is empty, as long as a user is given.
                    rk.SetValue("Domain", txtDomain.Text.Trim());
                    // Base64 of DPAPI data for the current user, as _readUserLocations reads it.
                    if (!txtPassword.Text.Equals("")) {
                        // Unlike the other fields, the password is not trimmed, so leading or
                        // trailing spaces become part of it.
                        byte[] protectedPassword = ProtectedData.Protect(Encoding.UTF8.GetBytes(txtPassword.Text), null, DataProtectionScope.CurrentUser);
                        rk.SetValue("Pass", Convert.ToBase64String(protectedPassword));
                    }
                }
            }
            // Setting SelectedItem after the relist selects the saved name again. This raises
            // SelectedIndexChanged, which reloads the boxes from what was just stored.
            _listLocations();
            lstLocations.SelectedItem = keyName;
        }

        private void btnDelete_Click(object sender, EventArgs e) {
            if (lstLocations.SelectedItem == null)
                return;
            // The subkey is removed together with all its values. The boxes are cleared
            // afterwards, so a later Save starts from empty fields rather than the deleted entry.
            Registry.CurrentUser.DeleteSubKeyTree(LocationsKey + "\\" + (string)lstLocations.SelectedItem);
            _listLocations();
            txtName.Text = txtPath.Text = txtUser.Text = txtPassword.Text = txtDomain.Text = "";
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.lstLocations = new System.Windows.Forms.ListBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblPath = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblDomain = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstLocations
            // 
            this.lstLocations.Location = new System.Drawing.Point(12, 12);
            this.lstLocations.Name = "lstLocations";
            this.lstLocations.Size = new System.Drawing.Size(200, 160);
            this.lstLocations.Sorted = true;
            this.lstLocations.SelectedIndexChanged += new System.EventHandler(this.lstLocations_SelectedIndexChanged);
            // 
            // labels
            // 
            this.lblName.Location = new System.Drawing.Point(224, 15);
            this.lblName.Size = new System.Drawing.Size(60, 20);
            this.lblName.Text = "Name";
            this.lblPath.Location = new System.Drawing.Point(224, 41);
            this.lblPath.Size = new System.Drawing.Size(60, 20);
            this.lblPath.Text = "Path";
            this.lblUser.Location = new System.Drawing.Point(224, 67);
            this.lblUser.Size = new System.Drawing.Size(60, 20);
            this.lblUser.Text = "User";
            this.lblPassword.Location = new System.Drawing.Point(224, 93);
            this.lblPassword.Size = new System.Drawing.Size(60, 20);
            this.lblPassword.Text = "Password";
            this.lblDomain.Location = new System.Drawing.Point(224, 119);
            this.lblDomain.Size = new System.Drawing.Size(60, 20);
            this.lblDomain.Text = "Domain";
            // 
            // text boxes
            // 
            this.txtName.Location = new System.Drawing.Point(290, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(280, 20);
            this.txtPath.Location = new System.Drawing.Point(290, 38);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(280, 20);
            this.txtUser.Location = new System.Drawing.Point(290, 64);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(280, 20);
            this.txtPassword.Location = new System.Drawing.Point(290, 90);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(280, 20);
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtDomain.Location = new System.Drawing.Point(290, 116);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(280, 20);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(290, 149);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(371, 149);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(495, 189);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // LocationEditor
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(582, 224);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lstLocations, this.lblName, this.lblPath, this.lblUser, this.lblPassword, this.lblDomain,
                this.txtName, this.txtPath, this.txtUser, this.txtPassword, this.txtDomain,
                this.btnSave, this.btnDelete, this.btnClose});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LocationEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Locations";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
