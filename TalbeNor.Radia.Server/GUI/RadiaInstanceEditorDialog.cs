/*
 * Shows an instance's attributes as name/value rows and lets the user edit values on a working
 * copy. cloneList copies the attributes into _displayList, and UpdateView draws one row per entry
 * in the same order. Selecting a row loads its value into txtContains. Typing there replaces the
 * entry in the copy and in that row, and sets changes, which enables Restore. OK writes differing
 * values back into the instance by index, and Restore re-copies from the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TalbeNor.Radia.Server.GUI
{
    /// <summary>
    /// Edits a copy of the instance's attributes. Only OK writes changes back; Cancel and Restore
    /// leave the instance untouched.
    /// </summary>
    public class RadiaInstanceEditorDialog : Form
    {
        /// <summary>
        /// Backing field for changes. It is true once a typed value has altered the copy since the
        /// last cloneList.
        /// </summary>
        private Boolean             _changes;
        /// <summary>
        /// Stays null after the parameterless constructor. Only btnOk_Click writes into its
        /// attributes.
        /// </summary>
        private RadDbUtil.RDUInstance   _displayInstance;
        /// <summary>
        /// Working copy in the order of the instance's attributes. Row i of listInstance and index
        /// i of attributes both correspond to entry i, and txtContains_TextChanged and btnOk_Click
        /// depend on that.
        /// </summary>
        private List<KeyValuePair<string, string>>  _displayList = new List<KeyValuePair<string, string>>();
        private System.ComponentModel.IContainer components;
        private GroupBox grpContains;
        private TextBox txtContains;
        private Button btnRestore;
        private Button btnCancel;
        private Button btnOk;
        private ListView listInstance;
        private ColumnHeader headerName;
        private ColumnHeader headerValue;

        /// <summary>
        /// No instance is set here, so the list stays empty until displayInstance is assigned.
        /// </summary>
        public RadiaInstanceEditorDialog()
        {
            InitializeComponent();
            UpdateView();
        }

        /// <summary>
        /// cloneList runs before InitializeComponent, and UpdateView needs listInstance, so it must
        /// come after.
        /// </summary>
        public RadiaInstanceEditorDialog(RadDbUtil.RDUInstance instance)
        {
            _displayInstance = instance;
            cloneList();
            InitializeComponent();
            UpdateView();
        }

        public RadDbUtil.RDUInstance displayInstance
        {
            get { return _displayInstance; }
            // Replaces the working copy and redraws, so edits made against the previous instance
            // are dropped without being written.
            set
            {
                this._displayInstance = value;
                cloneList();
                this.UpdateView();
            }
        }

        public bool changes
        {
            get
            {
                return _changes;
            }

            set
            {
                _changes = value;
                // cloneList is called from the constructor before btnRestore exists, and the catch
                // lets that first call pass.
                try
                {
                    btnRestore.Enabled = value;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Dereferences _displayInstance, so calling it while no instance is set throws
        /// NullReferenceException.
        /// </summary>
        private void cloneList()
        {
            // KeyValuePair is a struct, so the array holds copies and edits to _displayList do not
            // reach the instance.
            KeyValuePair<string, string>[] array = new KeyValuePair<string, string>[_displayInstance.attributes.Count];
            _displayInstance.attributes.CopyTo(array);

            _displayList = array.ToList<KeyValuePair<string, string>>();
            // The copy now equals the instance, so there is nothing to restore.
            changes = false;
        }

        /// <summary>
        /// Rebuilds every row from _displayList. Rows are added in list order, so row index equals
        /// list index.
        /// </summary>
        private void UpdateView()
        {
            listInstance.Items.Clear();

            foreach (KeyValuePair<string, string> attr in _displayList)
            {
                ListViewItem item = new ListViewItem(attr.Key);
                // The Tag holds the pair as displayed. txtContains_TextChanged finds its index in
                // _displayList by comparing key and value.
                item.Tag = attr;

                // The value goes in the second column, the one txtContains_TextChanged updates
                // through SubItems[1].
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, attr.Value));

                listInstance.Items.Add(item);
            }
        }

        /// <summary>
        /// Updates the ListView and marks the item of the index as selected.
        /// </summary>
        /// <param name="selectIndex">index to select after update</param>
        private void UpdateView(int selectIndex)
        {
            UpdateView();
            // Any previous selection is cleared before adding, so exactly one row ends up
            // selected.
            listInstance.SelectedIndices.Clear();
            listInstance.SelectedIndices.Add(selectIndex);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Writes back by position, which relies on _displayList keeping the order cloneList
            // copied. An entry is only written where the key at the same index matches.
            for (int i = 0; i < _displayList.Count; i++)
            {
                if (_displayList[i].Key.Equals(_displayInstance.attributes[i].Key))
                {
                    // Only entries whose value differs are assigned. If row 4 went from "a" to
                    // "b", only attributes[4] is overwritten.
                    if (!_displayList[i].Value.Equals(_displayInstance.attributes[i].Value))
                    {
                        _displayInstance.attributes[i] = _displayList[i];
                    }
                }
            }

            // The caller of ShowDialog reads OK from this to know the instance was updated.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void listInstance_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listInstance.SelectedIndices.Count > 0)
            {
                // MultiSelect is off, so index 0 is the only selected row.
                int index = listInstance.SelectedIndices[0];
                ListViewItem item = listInstance.Items[index];
                // The first three rows are shown but cannot be edited.
                if (index < 3)
                {
                    txtContains.Enabled = false;
                }
                else
                    txtContains.Enabled = true;
                // Setting Text raises txtContains_TextChanged, but the text equals the Tag's
                // value, so no change is recorded.
                txtContains.Text = ((KeyValuePair<string, string>)item.Tag).Value;
            }
            else
                txtContains.Text = "";
        }

        private void RadiaInstanceEditorDialog_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the Value column filling the list beside the 100-pixel Name column. A
            // 993-pixel list gives a Value column 893 pixels wide.
            if (listInstance.Columns.Count >= 2)
                listInstance.Columns[listInstance.Columns.Count - 1].Width = listInstance.Width - 100;
        }

        /// <summary>
        /// Runs on every keystroke and copies the box text into the selected entry.
        /// </summary>
        private void txtContains_TextChanged(object sender, EventArgs e)
        {
            if (listInstance.SelectedIndices.Count < 1)
                return;
            int selectedIndex = listInstance.SelectedIndices[0];
            KeyValuePair<string, string> oldEntry = (KeyValuePair<string, string>)listInstance.Items[selectedIndex].Tag;
            // This comparison keeps a programmatic Text set from a row selection from being
            // counted as an edit.
            if (!txtContains.Text.Equals(oldEntry.Value))
            {
                KeyValuePair<string, string> newEntry = new KeyValuePair<string, string>(oldEntry.Key, txtContains.Text);
                // IndexOf compares both key and value, so if two entries are identical the first
                // one is updated.
                int oldIndex = _displayList.IndexOf(oldEntry);
                _displayList[oldIndex] = newEntry;
                changes = true;
                // Only the edited row is updated: a rebuild would drop the selection, which
                // empties the box and moves the caret while the user types.
                listInstance.Items[oldIndex].Tag = newEntry;
                listInstance.Items[oldIndex].SubItems[1].Text = newEntry.Value;
            }
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            // Re-copies from the instance and sets changes to false, which disables Restore again.
            cloneList();
            UpdateView();
            // After the rebuild no row is selected, so clearing the box changes no attribute.
            txtContains.Text = "";
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpContains = new System.Windows.Forms.GroupBox();
            this.txtContains = new System.Windows.Forms.TextBox();
            this.btnRestore = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.listInstance = new System.Windows.Forms.ListView();
            this.headerName = new System.Windows.Forms.ColumnHeader();
            this.headerValue = new System.Windows.Forms.ColumnHeader();
            this.grpContains.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpContains
            // 
            this.grpContains.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpContains.Controls.Add(this.txtContains);
            this.grpContains.Location = new System.Drawing.Point(12, 12);
            this.grpContains.Name = "grpContains";
            this.grpContains.Size = new System.Drawing.Size(1005, 63);
            this.grpContains.TabIndex = 0;
            this.grpContains.TabStop = false;
            this.grpContains.Text = "Contains";
            // 
            // txtContains
            // 
            this.txtContains.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtContains.Location = new System.Drawing.Point(6, 19);
            this.txtContains.Name = "txtContains";
            this.txtContains.Size = new System.Drawing.Size(993, 20);
            this.txtContains.TabIndex = 0;
            this.txtContains.TextChanged += new System.EventHandler(this.txtContains_TextChanged);
            // 
            // btnRestore
            // 
            this.btnRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRestore.Enabled = false;
            this.btnRestore.Location = new System.Drawing.Point(942, 601);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(75, 23);
            this.btnRestore.TabIndex = 1;
            this.btnRestore.Text = "Restore";
            this.btnRestore.UseVisualStyleBackColor = true;
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(861, 601);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(780, 601);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // listInstance
            // 
            this.listInstance.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listInstance.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.headerName,
            this.headerValue});
            this.listInstance.FullRowSelect = true;
            this.listInstance.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listInstance.HideSelection = false;
            this.listInstance.Location = new System.Drawing.Point(18, 81);
            this.listInstance.MultiSelect = false;
            this.listInstance.Name = "listInstance";
            this.listInstance.Size = new System.Drawing.Size(993, 514);
            this.listInstance.TabIndex = 4;
            this.listInstance.UseCompatibleStateImageBehavior = false;
            this.listInstance.View = System.Windows.Forms.View.Details;
            this.listInstance.SelectedIndexChanged += new System.EventHandler(this.listInstance_SelectedIndexChanged);
            // 
            // headerName
            // 
            this.headerName.Text = "Name";
            this.headerName.Width = 100;
            // 
            // headerValue
            // 
            this.headerValue.Text = "Value";
            this.headerValue.Width = 890;
            // 
            // RadiaInstanceEditorDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(1029, 636);
            this.Controls.Add(this.listInstance);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRestore);
            this.Controls.Add(this.grpContains);
            this.Name = "RadiaInstanceEditorDialog";
            this.Text = "RadiaInstanceEditorDialog";
            this.SizeChanged += new System.EventHandler(this.RadiaInstanceEditorDialog_SizeChanged);
            this.grpContains.ResumeLayout(false);
            this.grpContains.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
