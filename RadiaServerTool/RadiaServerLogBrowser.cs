/*
 * Browses server and Radish log files from the local install and from locations listed in the
 * registry, in two tree views beside a syntax-highlighted text pane. At start-up and after the
 * location editor closes, _readUserLocations fills the two location dictionaries, connecting once
 * per remote host, and the two build methods turn them into root and log nodes. Deeper levels are
 * built lazily: a node's BeforeSelect fills its children from the log, and its AfterSelect shows
 * the matching lines and expands it. Every node level is told apart by the runtime type of its Tag
 * or of its parent's or grandparent's Tag, so node creation and the select handlers must agree on
 * those Tag types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalbeNor.Radia.Server.LogFiles;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using TalbeNor.Radia.Server;
using TalbeNor.Windows.File;
using System.Security.Cryptography;


namespace RadiaServerTool {
    public partial class RadiaServerLogBrowser : Form {
        /// <summary>
        /// Location name to its server logs, sorted by start time. "Local RCS" is the reserved name
        /// for the local install; a registry location with that name replaces it.
        /// </summary>
        Dictionary<string, List<ServerLog>> _logLocations = new Dictionary<string, List<ServerLog>>();
        /// <summary>
        /// Same location names as _logLocations, mapped to the Radish logs of the same directory;
        /// both dictionaries are filled and emptied together.
        /// </summary>
        Dictionary<string, List<RadishLog>> _radishLocations = new Dictionary<string, List<RadishLog>>();
        /// <summary>
        /// Open network sessions keyed by UNC host part, so each host is connected at most once per
        /// reload; the entries are disposed on reload and on form close.
        /// </summary>
        private Dictionary<string, NetworkShareAccesser> _connections = new Dictionary<string, NetworkShareAccesser>();

        /// <summary>
        /// The image list is built before InitializeComponent, and the keys added here are the
        /// image keys every node creator below assigns.
        /// </summary>
        public RadiaServerLogBrowser() {
            treeviewIcons = new ImageList();
            treeviewIcons.Images.Add("iconFolder", RadiaServerTool.Properties.Resources.iconFolder);
            treeviewIcons.Images.Add("iconLog", RadiaServerTool.Properties.Resources.iconLog);
            treeviewIcons.Images.Add("iconIP", RadiaServerTool.Properties.Resources.iconIP);
            treeviewIcons.Images.Add("iconProc", RadiaServerTool.Properties.Resources.iconProc);

            InitializeComponent();

            // build syntax highlighting rules to the main text control
            richTextMain.AddColorRule(new TalbeNor.Windows.Gui.SyntaxHighlightingRule("^.*--\\!.*$", SystemColors.WindowText, Color.IndianRed));
            // Lines containing "--?" are marked with LightYellow, alongside the "--!" rule above
            // with IndianRed.
            richTextMain.AddColorRule(new TalbeNor.Windows.Gui.SyntaxHighlightingRule("^.*--\\?.*$", SystemColors.WindowText, Color.LightYellow));
            // Lines that start with either message code and contain "--- REXX Method" are drawn in
            // DarkSlateBlue with no second colour.
            richTextMain.AddColorRule(new TalbeNor.Windows.Gui.SyntaxHighlightingRule("^(NVD8119I|NVD8115I) .*? --- REXX Method .*?$", Color.DarkSlateBlue, Color.Empty));

            treeMain.ImageList = treeviewIcons;
            treeRadish.ImageList = treeviewIcons;

            // main text in monospace font
            richTextMain.Font = new Font("Lucida Console", 9, FontStyle.Regular);

            // Must run after InitializeComponent, since the unclutter menu item and the status
            // strip used for progress exist only then.
            setDefaults();
            // read user defined Log locations
            _readUserLocations();
            // build the treeview of logFiles
            _buildTreeView();
            // Radish view is built from _radishLocations in the same way, and needs
            // _readUserLocations to have run first.
            _buildRadishView();
        }

        /// <summary>
        /// Restores the Unclutter menu check from the current user's registry; a missing key or a
        /// stored value of 0 leaves it unchecked, any other integer checks it.
        /// </summary>
        private void setDefaults()
        {
            string sRegKey = "SOFTWARE\\TalbeNor GmbH\\RadiaServerLogBrowser";
            RegistryKey hkcu = Registry.CurrentUser;
            RegistryKey oKey = hkcu.OpenSubKey(sRegKey);

            if (oKey == null)
            {
                unclutterLogToolStripMenuItem.Checked = false;
                return;
            }

            // Missing value defaults to 0, so the option is off unless it has been written by
            // unclutterLogToolStripMenuItem_Click.
            int iUnclutter = Convert.ToInt32(oKey.GetValue("Unclutter", 0));
            oKey.Close();
            if (iUnclutter == 0)
            {
                unclutterLogToolStripMenuItem.Checked = false;
                return;
            }

            unclutterLogToolStripMenuItem.Checked = true;
        }


        /// <summary>
        /// Rebuilds both location dictionaries and the network sessions: the local install comes
        /// first under "Local RCS", then each registry subkey with a Path value becomes a location
        /// of the same name. UNC paths get a session for their host before the directory is read,
        /// using stored credentials when present. A location is added even if the connection fails;
        /// it then simply lists no logs because the directory check fails. Progress is reported per
        /// subkey, e.g. the third of five reports position 3 with count 5.
        /// </summary>
        private void _readUserLocations() {
            // first clear previsous logFile locations
            _logLocations.Clear();
            _radishLocations.Clear();

            // lets logoff all remote connections
            foreach(var key in _connections.Keys)
            {
                // Disposing each accesser ends its session before the dictionary is cleared, so no
                // session outlives a reload.
                var networkAccesser = _connections[key];
                if (networkAccesser != null)
                    networkAccesser.Dispose();
            }
            _connections.Clear();

            // Only when the local install is present does the reserved "Local RCS" entry exist;
            // its logs are read from that install's log directory.
            if (RCS.isInstalled()) {
                RCS rcs = new RCS();
                if (!_logLocations.ContainsKey("Local RCS")) {
                    _logLocations.Add("Local RCS", _getLogFilesByDirectory(rcs.logDir));
                    _radishLocations.Add("Local RCS", _getRadishLogsByDirectory(rcs.logDir));
                }
            }

            string sRegKey = "SOFTWARE\\TalbeNor GmbH\\RadiaServerLogBrowser\\LogLocations";
            RegistryKey hkcu = Registry.CurrentUser;
            RegistryKey oKey = hkcu.OpenSubKey(sRegKey);
            if (oKey != null) {
                string[] keyNames = oKey.GetSubKeyNames();
                for (int i = 0; i < keyNames.Length; i++)
                {
                    string keyName = keyNames[i];
                    // Position is one-based, so the bar reaches full on the last subkey.
                    curLog_reportProgress("Checking location: " + keyName, (i + 1), keyNames.Length);

                    // Removing first lets a registry location replace an entry of the same name,
                    // such as "Local RCS", instead of the Add below throwing on a duplicate key.
                    if (_logLocations.ContainsKey(keyName)) {
                        _logLocations.Remove(keyName);
                        _radishLocations.Remove(keyName);
                    }
                    RegistryKey rk = oKey.OpenSubKey(keyName);
                    // A subkey without Path is skipped entirely and adds no location.
                    object oValue = rk.GetValue("Path");
                    if (oValue != null) {
                        string logDir = oValue.ToString();

                        // if this is a UNC path, we have to go through some things first
                        if (UNCPath.isUNCPath(logDir))
                        {
                            // Connect only once per host: a second location on the same host
                            // reuses the session, and a host that failed earlier is not in the
                            // dictionary, so it is tried again.
                            if (!_connections.ContainsKey(UNCPath.getHostPart(logDir)))
                            {
                                object oUserName = rk.GetValue("User");
                                object oPassword = rk.GetValue("Pass");
                                // Domain defaults to an empty string so the ToString comparison
                                // below never sees null.
                                object oDomain = rk.GetValue("Domain", "");

                                // we have to enter credentials
                                if (oUserName != null && !oUserName.ToString().Equals("") && oPassword != null)
                                {

                                    // Credentials are used only with a non-empty user and a stored
                                    // password; otherwise no session is opened and the directory
                                    // is accessed with the current user's rights.
                                    string sPassword = string.Empty;
                                    // password has to be decrypted
                                    try
                                    {
                                        // Stored password is Base64 text of data protected with
                                        // DPAPI for the current user; bad Base64 or data protected
                                        // for another user throws, and the catch falls back to an
                                        // empty password.
                                        byte[] unprotectedPassword = ProtectedData.Unprotect(Convert.FromBase64String(oPassword.ToString()), null, DataProtectionScope.CurrentUser);
                                        sPassword = System.Text.Encoding.UTF8.GetString(unprotectedPassword);
                                    }
                                    catch (Exception) 
                                    { 
                                        sPassword = string.Empty;
                                    }

                                    try
                                    {
                                        curLog_reportProgress("Connecting to remote location: " + keyName, (i + 1), keyNames.Length);
                                        NetworkShareAccesser nsa = null;
                                        // A non-empty domain selects the four-argument overload;
                                        // otherwise the host is accessed with user and password
                                        // only.
                                        if (!oDomain.ToString().Equals(""))
                                        {
                                            nsa = NetworkShareAccesser.Access(UNCPath.getHostPart(logDir), oUserName.ToString(), sPassword, oDomain.ToString());
                                        }
                                        else
                                        {
                                            nsa = NetworkShareAccesser.Access(UNCPath.getHostPart(logDir), oUserName.ToString(), sPassword);
                                        }
                                        _connections.Add(UNCPath.getHostPart(logDir), nsa);
                                    }
                                    catch(Win32Exception winex)
                                    {
                                        // Win32 errors with native code 1219 are dropped silently;
                                        // any other Win32 error shows the system message for that
                                        // host.
                                        if (winex.NativeErrorCode != 1219)
                                        {
                                            MessageBox.Show(this, "Could not connect to " + UNCPath.getHostPart(logDir) + ": " + winex.Message, "Logon Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }
                                    }
                                    catch (Exception) 
                                    { 
                                        MessageBox.Show(this, "Could not connect to " + UNCPath.getHostPart(logDir) + ": Internal Error", "Logon Error", MessageBoxButtons.OK, MessageBoxIcon.Error); 
                                    }

                                }
                            }
                        }

                        // Both lists come from the same directory, so the two dictionaries always
                        // hold the same location names.
                        _logLocations.Add(keyName, _getLogFilesByDirectory(logDir));
                        _radishLocations.Add(keyName, _getRadishLogsByDirectory(logDir));

                    }
                    rk.Close();
                }
                oKey.Close();
            }

            // A count of 0 with position 0 leaves the progress bar empty once loading is done.
            curLog_reportProgress("Initialization complete", 0, 0);

        }

        /// <summary>
        /// Collects Radish logs directly inside the directory, from the numbered "radish.*.log"
        /// pattern and the plain "radish.log" name, and orders them by start time; a missing
        /// directory yields an empty list rather than an error.
        /// </summary>
        private List<RadishLog> _getRadishLogsByDirectory(string directoryPath) {
            List<RadishLog> lst = new List<RadishLog>();
            if (!Directory.Exists(directoryPath))
                return lst;

            string[] radishLogs;
            radishLogs = Directory.GetFiles(directoryPath, "radish.*.log", SearchOption.TopDirectoryOnly);
            foreach (string radishLog in radishLogs) {
                lst.Add(new RadishLog(radishLog));
            }

            radishLogs = Directory.GetFiles(directoryPath, "radish.log", SearchOption.TopDirectoryOnly);
            foreach (string radishLog in radishLogs) {
                lst.Add(new RadishLog(radishLog));
            }

            // sort this list
            lst.Sort(delegate(RadishLog x, RadishLog y) {
                return x.startDateTime.CompareTo(y.startDateTime);
            });

            return lst;
        }



        /// <summary>
        /// Collects the server logs matching "nvdmr*.log" and "nvdms*.log" directly inside the
        /// directory and orders them by start time, so both file families are interleaved
        /// chronologically in the tree.
        /// </summary>
        private List<ServerLog> _getLogFilesByDirectory(string directoryPath) {
            List<ServerLog> lst = new List<ServerLog>();

            if (!Directory.Exists(directoryPath))
                return lst; // no such directory

            string[] logFiles;
            logFiles = Directory.GetFiles(directoryPath, "nvdmr*.log", SearchOption.TopDirectoryOnly);
            foreach (string logFile in logFiles) {
                lst.Add(new ServerLog(logFile));
            }

            logFiles = Directory.GetFiles(directoryPath, "nvdms*.log", SearchOption.TopDirectoryOnly);
            foreach (string logFile in logFiles) {
                lst.Add(new ServerLog(logFile));
            }

            // sort this list
            lst.Sort(delegate(ServerLog x, ServerLog y) {
                return x.startDateTime.CompareTo(y.startDateTime);
            });

            return lst;
        }



        /// <summary>
        /// Root node Tag is the location's whole log list; its type List&lt;ServerLog&gt; is what
        /// treeMain_BeforeSelect and treeMain_AfterSelect test to recognise a location node.
        /// </summary>
        private TreeNode _createRootNode(string Name, List<ServerLog> logList) {
            TreeNode myNode = new TreeNode(Name);
            myNode.SelectedImageKey = myNode.ImageKey = "iconFolder";
            myNode.Tag = logList;
            return myNode;
        }

        /// <summary>
        /// Radish counterpart of _createRootNode; the List&lt;RadishLog&gt; Tag marks it as a
        /// location node in the Radish handlers.
        /// </summary>
        private TreeNode _createRootRadishNode(string Name, List<RadishLog> logList) {
            TreeNode myNode = new TreeNode(Name);
            myNode.SelectedImageKey = myNode.ImageKey = "iconFolder";
            myNode.Tag = logList;
            return myNode;
        }


        /// <summary>
        /// Tag holds the ServerLog itself, which identifies log nodes and lets IP and process nodes
        /// reach the log through Parent and Parent.Parent.
        /// </summary>
        private TreeNode _createLogFileNode(ServerLog logFile) {
            TreeNode myNode = new TreeNode(logFile.logName);
            myNode.SelectedImageKey = myNode.ImageKey = "iconLog";
            myNode.Tag = logFile;
            return myNode;
        }

        private TreeNode _createRadishFileNode(RadishLog logFile) {
            TreeNode myNode = new TreeNode(logFile.logName);
            myNode.SelectedImageKey = myNode.ImageKey = "iconLog";
            myNode.Tag = logFile;
            return myNode;
        }

        /// <summary>
        /// Location nodes need no preparation before selection; their children already exist from
        /// the tree build.
        /// </summary>
        private void _beforeSelectUserNode(TreeNode expandNode) {
        }

        private void _beforeSelectRadishListNode(TreeNode expandNode) {
        }

        /// <summary>
        /// Reads the log on first selection and rebuilds its IP child nodes each time, applying the
        /// IP filter. BeginUpdate and the wait cursor cover the possibly long read and are restored
        /// at the end. txtIPFilter_Leave also calls this for already loaded logs to reapply the
        /// filter.
        /// </summary>
        private void _beforeSelectLogFileNode(TreeNode logfileNode) {
            treeMain.BeginUpdate();
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            ServerLog log = (ServerLog)(logfileNode.Tag);
            // Reading happens only once per ServerLog object; the unclutter setting is copied just
            // before that read, so toggling the option later does not change logs already loaded.
            if (!log.loaded) {
                // cust log and build process dictionary
                log.unclutterLog = unclutterLogToolStripMenuItem.Checked;
                // Progress handler is attached only for the duration of readLog so the status bar
                // tracks this read and the log keeps no reference to the form afterwards.
                log.reportProgress += new ServerLogProgress(curLog_reportProgress);
                log.readLog();
                log.reportProgress -= new ServerLogProgress(curLog_reportProgress);
            }

            // remove existing sub-nodes
            logfileNode.Nodes.Clear();

            // now get ip-addresses used in this log and add them as subnodes to exapandNode
            List<string> ipList = log.getIps();

            foreach (string curIPAddress in ipList) {
                if (txtIPFilter.Text != String.Empty) {
                    if (!curIPAddress.Contains(txtIPFilter.Text)) continue; // not to be added because of filter setting
                }
                TreeNode ipNode = new TreeNode(curIPAddress);
                ipNode.SelectedImageKey = ipNode.ImageKey = "iconIP";
                // String Tag is not used to recognise IP nodes; the handlers detect them through
                // the parent's ServerLog Tag instead.
                ipNode.Tag = "IPNode";
                logfileNode.Nodes.Add(ipNode);
            }

            Cursor.Current = oldCursor;
            treeMain.EndUpdate();
        }


        /// <summary>
        /// Radish counterpart of _beforeSelectLogFileNode with the same load-once and filter rules,
        /// except that no unclutter flag is passed to the log.
        /// </summary>
        private void _beforeSelectRadishFileNode(TreeNode radishNode) {
            treeRadish.BeginUpdate();
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            RadishLog log = (RadishLog)(radishNode.Tag);
            if (!log.loaded) {
                // cust log and build process dictionary
                log.reportProgress += new ServerLogProgress(curLog_reportProgress);
                log.readLog();
                log.reportProgress -= new ServerLogProgress(curLog_reportProgress);
            }

            // remove existing sub-nodes
            radishNode.Nodes.Clear();

            // now get ip-addresses used in this log and add them as subnodes to exapandNode
            List<string> ipList = log.getIps();

            foreach (string curIPAddress in ipList) {
                if (txtIPFilter.Text != String.Empty) {
                    if (!curIPAddress.Contains(txtIPFilter.Text)) continue; // not to be added because of filter setting
                }
                TreeNode ipNode = new TreeNode(curIPAddress);
                ipNode.SelectedImageKey = ipNode.ImageKey = "iconIP";
                ipNode.Tag = "IPNode";
                radishNode.Nodes.Add(ipNode);
            }

            Cursor.Current = oldCursor;
            treeRadish.EndUpdate();
        }

        /// <summary>
        /// Rebuilds one process node per process key the parent log records for this IP address,
        /// labelling each with its intent and colouring abnormal terminations.
        /// </summary>
        private void _beforeSelectIPNode(TreeNode ipNode) {
            treeMain.BeginUpdate();
            ServerLog log = (ServerLog)(ipNode.Parent.Tag);
            string ipAddress = ipNode.Text;

            // remove existing sub-nodes
            ipNode.Nodes.Clear();

            // read proidkeys from log
            List<string> procIdList = log.getProcIdsByIp(ipAddress);

            foreach (string curProcId in procIdList) {
                string sValue = "";
                // For "Service Resolution" the connect message is appended, giving labels like
                // "Service Resolution (message)"; other intents are shown alone.
                if( log.getIntentFromLogByProcKey(curProcId) == "Service Resolution" ) {
                    sValue = string.Format("{0} ({1})", log.getIntentFromLogByProcKey(curProcId), log.getConnectMessageFromLogByProcKey(curProcId));
                }
                else {
                    sValue = log.getIntentFromLogByProcKey(curProcId);
                }

                TreeNode procNode = new TreeNode(sValue);

                // special treat for nodes with termination msg != normal logoff
                string sTermRea = log.getTerminationMessageFromLogByProcKey(curProcId);
                // Only a known termination message other than "NORMAL_LOGOFF" turns the node
                // IndianRed; "Unknown" is treated as normal.
                if (sTermRea != "Unknown" && sTermRea != "NORMAL_LOGOFF")
                    procNode.BackColor = Color.IndianRed;

                procNode.SelectedImageKey = procNode.ImageKey = "iconProc";
                // Tag keeps the full process key, which _afterSelectProcNode later splits into
                // address and id.
                procNode.Tag = curProcId;
                ipNode.Nodes.Add(procNode);
            }

            treeMain.EndUpdate();
        }

        /// <summary>
        /// Radish process nodes use the raw key both as label and Tag, with no intent lookup or
        /// colouring.
        /// </summary>
        private void _beforeSelectRadishIPNode(TreeNode ipNode) {
            treeRadish.BeginUpdate();
            RadishLog log = (RadishLog)(ipNode.Parent.Tag);
            string ipAddress = ipNode.Text;

            // remove existing sub-nodes
            ipNode.Nodes.Clear();

            // read proidkeys from log
            List<string> procIdList = log.getProcIdsByIp(ipAddress);

            foreach (string curProcId in procIdList) {
                TreeNode procNode = new TreeNode(curProcId);
                procNode.SelectedImageKey = procNode.ImageKey = "iconProc";
                procNode.Tag = curProcId;
                ipNode.Nodes.Add(procNode);
            }

            treeRadish.EndUpdate();
        }

        /// <summary>
        /// Selecting a location shows nothing and disables export, since no filtered line set is on
        /// screen.
        /// </summary>
        private void _afterSelectUserNode(TreeNode userNode) {
            ExportToolStripMenuItem.Enabled = false;
            richTextMain.Lines = new List<string>();
        }

        private void _afterSelectRadishUserNode(TreeNode userNode) {
            ExportToolStripMenuItem.Enabled = false;
            richTextMain.Lines = new List<string>();
        }

        /// <summary>
        /// Whole log is shown, but export stays disabled; only IP and process selections can be
        /// exported.
        /// </summary>
        private void _afterSelectLogFileNode(TreeNode logfileNode) {
            ServerLog log = (ServerLog)logfileNode.Tag;
            richTextMain.Lines = log.allLines;
            ExportToolStripMenuItem.Enabled = false;
        }

        private void _afterSelectRadishLogFileNode(TreeNode logfileNode) {
            RadishLog log = (RadishLog)logfileNode.Tag;
            richTextMain.Lines = log.allLines;
            ExportToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// IP nodes always sit directly under a log node, so Parent.Tag is the ServerLog; the
        /// displayed lines become what Export writes.
        /// </summary>
        private void _afterSelectIPNode(TreeNode ipNode) {
            ExportToolStripMenuItem.Enabled = true;
            ServerLog log = (ServerLog)ipNode.Parent.Tag;
            string ipAddress = ipNode.Text;
            richTextMain.Lines = log.getLinesByIpAddress(ipAddress);
        }

        private void _afterSelectRadishIPNode(TreeNode ipNode) {
            ExportToolStripMenuItem.Enabled = true;
            RadishLog log = (RadishLog)ipNode.Parent.Tag;
            string ipAddress = ipNode.Text;
            richTextMain.Lines = log.getLinesByIpAddress(ipAddress);
        }

        private void _afterSelectProcNode(TreeNode procNode) {
            ExportToolStripMenuItem.Enabled = true;
            ServerLog log = (ServerLog)procNode.Parent.Parent.Tag;
            // the procKey is stored in the node's tag value
            string[] keyParts = ((string)procNode.Tag).Split(new char[] { '/' });
            if (keyParts.Length == 2) {
                richTextMain.Lines = log.getLinesByIpAndId(keyParts[0], keyParts[1]);
            }
        }

        private void _afterSelectRadishProcNode(TreeNode procNode) {
            ExportToolStripMenuItem.Enabled = true;
            // Radish lines are looked up by the parent IP node's text plus the node name kept in
            // the Tag, rather than by splitting the key.
            RadishLog log = (RadishLog)procNode.Parent.Parent.Tag;
            // the node name is stored in the node's tag value
            string ip = procNode.Parent.Text;
            string nodename = (string)procNode.Tag;
            richTextMain.Lines = log.getLinesByIpAndNodeName(ip, nodename);
        }

        /// <summary>
        /// Rebuilds treeMain from _logLocations, placing "Local RCS" first when present and then
        /// the other locations; only root and log nodes are created here, deeper levels come from
        /// the BeforeSelect handlers.
        /// </summary>
        private void _buildTreeView() {
            treeMain.BeginUpdate();
            treeMain.Nodes.Clear();

            if (_logLocations.ContainsKey("Local RCS")) {
                TreeNode myNode = _createRootNode("Local RCS", this._logLocations["Local RCS"]);
                treeMain.Nodes.Add(myNode);
                foreach (ServerLog curLog in this._logLocations["Local RCS"]) {
                    myNode.Nodes.Add(_createLogFileNode(curLog));
                }
            }

            foreach (string key in this._logLocations.Keys) {
                if (!key.Equals("Local RCS")) {
                    TreeNode myNode = _createRootNode(key, this._logLocations[key]);
                    treeMain.Nodes.Add(myNode);
                    foreach (ServerLog curLog in this._logLocations[key]) {
                        myNode.Nodes.Add(_createLogFileNode(curLog));
                    }
                }
            }
            treeMain.EndUpdate();

            // empty display window
            richTextMain.Text = "";
            treeMain.SelectedNode = null;
        }

        /// <summary>
        /// Radish counterpart of _buildTreeView with the same ordering, built from
        /// _radishLocations; it clears the selection but leaves the text pane to _buildTreeView.
        /// </summary>
        private void _buildRadishView() {
            treeRadish.BeginUpdate();
            treeRadish.Nodes.Clear();

            if (_radishLocations.ContainsKey("Local RCS")) {
                TreeNode myNode = _createRootRadishNode("Local RCS", this._radishLocations["Local RCS"]);
                treeRadish.Nodes.Add(myNode);
                foreach (RadishLog curLog in this._radishLocations["Local RCS"]) {
                    myNode.Nodes.Add(_createRadishFileNode(curLog));
                }
            }

            foreach (string key in this._radishLocations.Keys) {
                if (!key.Equals("Local RCS")) {
                    TreeNode myNode = _createRootRadishNode(key, this._radishLocations[key]);
                    treeRadish.Nodes.Add(myNode);
                    foreach (RadishLog curLog in this._radishLocations[key]) {
                        myNode.Nodes.Add(_createRadishFileNode(curLog));
                    }
                }
            }
            treeRadish.EndUpdate();

            treeRadish.SelectedNode = null;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Shared progress sink for location loading, log reading and export; it matches the
        /// ServerLogProgress delegate so logs can call it directly. Value must lie between Minimum
        /// and Maximum or the progress bar throws, so callers pass position no greater than count.
        /// DoEvents lets the status strip repaint during long loops on the UI thread.
        /// </summary>
        private void curLog_reportProgress(string message, int position, int count) {
            toolStripLabelMessage.Text = message;
            toolStripProgressBar.Minimum = 0;
            toolStripProgressBar.Maximum = count;
            toolStripProgressBar.Value = position;
            Application.DoEvents();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e) {
            AboutDialog about = new AboutDialog();

            // Set the information text and version number.
            about.Product = "Radia Server Log Browser";
            // Version shown is the one of the executing assembly, so it follows the build.
            about.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            about.Copyright = "© 2015 TalbeNor GmbH";

            about.ShowDialog(this);
        }

        /// <summary>
        /// Writes the lines currently in the text pane to the chosen file, one per line. The menu
        /// item is enabled only after an IP or process node is selected, so the export is always a
        /// filtered subset. Progress is reported every hundred lines: for 250 lines, at 0, 100 and
        /// 200, then "saved file" clears the bar.
        /// </summary>
        private void ExportToolStripMenuItem_Click(object sender, EventArgs e) {
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Filter = "Log File|*.log|Text File|*.txt";
            fileDialog.Title = "Save current selection to File";
            if (fileDialog.ShowDialog() == DialogResult.OK) {
                if (fileDialog.FileName != "") {
                    Cursor.Current = Cursors.WaitCursor;
                    // StreamWriter overwrites an existing file; the using block closes it even if
                    // a write throws.
                    using (StreamWriter streamWriter = new StreamWriter(fileDialog.FileName)) {
                        for (int i = 0; i < richTextMain.Lines.Count; i++) {
                            streamWriter.WriteLine(richTextMain.Lines[i]);
                            if (i % 100 == 0)
                                curLog_reportProgress("saving to " + fileDialog.FileName, i, richTextMain.Lines.Count);
                        }
                        curLog_reportProgress("saved file", 0, 0);
                    }
                    Cursor.Current = Cursors.Default;
                }
                else
                    MessageBox.Show("You have to select a file name", "ooppss");
            }
        }

        /// <summary>
        /// Return moves focus to the tree, which raises Leave and so reapplies the filter; marking
        /// the key handled stops further processing of it by the text box.
        /// </summary>
        private void txtIPFilter_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyData == Keys.Return) {
                treeMain.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reapplies the IP filter to every server log that is already loaded by rebuilding its IP
        /// nodes; unloaded logs pick it up on first selection. Only treeMain is refreshed here, so
        /// Radish IP nodes change only when their log node is selected again.
        /// </summary>
        private void txtIPFilter_Leave(object sender, EventArgs e) {
            // check if user is in one of the Log nodes
            foreach (TreeNode userNode in treeMain.Nodes) {
                foreach (TreeNode nodeLog in userNode.Nodes) {
                    // Second-level nodes under each location are always log nodes, so their Tag is
                    // a ServerLog.
                    ServerLog log = (ServerLog)nodeLog.Tag;
                    if (log != null) {
                        // log was selected in some way
                        if (log.loaded) // it was loaded for sure
                            _beforeSelectLogFileNode(nodeLog); //expand
                    }
                }
            }
            // reset main text box
            if (treeMain.SelectedNode == null) richTextMain.Text = "";
        }

        /// <summary>
        /// Dispatches on Tag type before selection so children exist by the time AfterSelect
        /// expands the node; process nodes fall through every branch since they need no children.
        /// </summary>
        private void treeMain_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            // types to check: userNode, logFileNode, ipNode

            TreeNode curNode = e.Node;

            // Selected userNode ...
            if (e.Node.Tag.GetType().Equals(typeof(List<ServerLog>))) {
                _beforeSelectUserNode(curNode);
            }
            // Selected logFileNode...
            else if (e.Node.Tag.GetType().Equals(typeof(ServerLog))) {
                _beforeSelectLogFileNode(curNode);
            }
            // Selected ipNode...
            else if ((e.Node.Parent != null) &&
                               (e.Node.Parent.Tag.GetType().Equals(typeof(ServerLog)))) {
                _beforeSelectIPNode(curNode);
            }
        }


        /// <summary>
        /// Shows the lines for the selected level and then expands it. Tests run from the top level
        /// down: IP nodes are recognised by a ServerLog parent, process nodes by a ServerLog
        /// grandparent.
        /// </summary>
        private void treeMain_AfterSelect(object sender, TreeViewEventArgs e) {
            // types to check: userNode, logFileNode, ipNode

            TreeNode curNode = e.Node;
            // Selected userNode ...
            if (e.Node.Tag.GetType().Equals(typeof(List<ServerLog>))) {
                _afterSelectUserNode(curNode);
            }
            // Selected logFileNode...
            else if (e.Node.Tag.GetType().Equals(typeof(ServerLog))) {
                _afterSelectLogFileNode(curNode);
            }
            // Selected ipNode...
            else if ((e.Node.Parent != null) &&
                               (e.Node.Parent.Tag.GetType().Equals(typeof(ServerLog)))) {
                _afterSelectIPNode(curNode);
            }
            // Selected procNode...
            else if ((e.Node.Parent != null) && (e.Node.Parent.Parent != null) &&
                               (e.Node.Parent.Parent.Tag.GetType().Equals(typeof(ServerLog)))) {
                _afterSelectProcNode(curNode);
            }

            // Expanding after the BeforeSelect handler has filled the children makes them visible
            // on one click.
            if (!curNode.IsExpanded) {
                curNode.Expand();
            }
        }

        /// <summary>
        /// Radish counterpart of treeMain_BeforeSelect, using the RadishLog Tag types.
        /// </summary>
        private void treeRadish_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            // types to check: userNode, logFileNode, ipNode

            TreeNode curNode = e.Node;

            // Selected userNode ...
            if (e.Node.Tag.GetType().Equals(typeof(List<RadishLog>))) {
                _beforeSelectRadishListNode(curNode);
            }
            // Selected logFileNode...
            else if (e.Node.Tag.GetType().Equals(typeof(RadishLog))) {
                _beforeSelectRadishFileNode(curNode);
            }
            // Selected ipNode...
            else if ((e.Node.Parent != null) &&
                               (e.Node.Parent.Tag.GetType().Equals(typeof(RadishLog)))) {
                _beforeSelectRadishIPNode(curNode);
            }
        }

        /// <summary>
        /// Radish counterpart of treeMain_AfterSelect with the same top-down dispatch and
        /// expansion.
        /// </summary>
        private void treeRadish_AfterSelect(object sender, TreeViewEventArgs e) {
            // types to check: userNode, logFileNode, ipNode

            TreeNode curNode = e.Node;
            // Selected userNode ...
            if (e.Node.Tag.GetType().Equals(typeof(List<RadishLog>))) {
                _afterSelectRadishUserNode(curNode);
            }
            // Selected logFileNode...
            else if (e.Node.Tag.GetType().Equals(typeof(RadishLog))) {
                _afterSelectRadishLogFileNode(curNode);
            }
            // Selected ipNode...
            else if ((e.Node.Parent != null) &&
                               (e.Node.Parent.Tag.GetType().Equals(typeof(RadishLog)))) {
                _afterSelectRadishIPNode(curNode);
            }
            // Selected procNode...
            else if ((e.Node.Parent != null) && (e.Node.Parent.Parent != null) &&
                               (e.Node.Parent.Parent.Tag.GetType().Equals(typeof(RadishLog)))) {
                _afterSelectRadishProcNode(curNode);
            }

            if (!curNode.IsExpanded) {
                curNode.Expand();
            }
        }

        /// <summary>
        /// After the editor closes, whatever its result, all locations are reloaded from the
        /// registry and both trees rebuilt, which also disposes and reopens the network sessions.
        /// </summary>
        private void editLocationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LocationEditor location = new LocationEditor();
            location.ShowDialog(this);

            _readUserLocations();
            _buildTreeView();
            _buildRadishView();
        }

        /// <summary>
        /// Toggles the unclutter option and stores it as a DWORD of 1 or 0 under the user's
        /// application key, creating the key when it is missing; setDefaults reads it on the next
        /// start.
        /// </summary>
        private void unclutterLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            unclutterLogToolStripMenuItem.Checked = !unclutterLogToolStripMenuItem.Checked;

            string sRegKey = "SOFTWARE\\TalbeNor GmbH\\RadiaServerLogBrowser";
            RegistryKey oKey = Registry.CurrentUser.OpenSubKey(sRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (oKey == null)
                oKey = Registry.CurrentUser.CreateSubKey(sRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (unclutterLogToolStripMenuItem.Checked)
                oKey.SetValue("Unclutter", 1, RegistryValueKind.DWord);
            else
                oKey.SetValue("Unclutter", 0, RegistryValueKind.DWord);

            oKey.Flush();
            oKey.Close();
        }

        /// <summary>
        /// Ends every remote session on close; the dictionary is not cleared because the form is
        /// done.
        /// </summary>
        private void RadiaServerLogBrowser_FormClosed(object sender, FormClosedEventArgs e)
        {
            // lets logoff from all remote connections
            foreach (var key in _connections.Keys)
            {
                var networkAccesser = _connections[key];
                if (networkAccesser != null)
                    networkAccesser.Dispose();
            }
        }
    }
}
