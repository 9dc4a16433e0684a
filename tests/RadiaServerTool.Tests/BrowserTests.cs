/*
 * Drives the log browser, the location editor and their controls through real shown WinForms
 * forms. Private controls and handlers are reached by name through FormParts. Modal dialogs are
 * handed to callbacks, and the captions of closed message boxes are compared. Each browser test
 * writes sample logs to fresh folders and points both the local RCS LogDir and a stored location
 * at them; Dispose restores both and removes every name in addedLocations. All classes share the
 * GUI collection, so xUnit runs them one after another, which the shared registry keys require.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using TalbeNor.Radia.Server;
using TalbeNor.Windows.File;
using TalbeNor.Windows.Gui;
using Xunit;

namespace RadiaServerTool.Tests
{
    /// <summary>
    /// Runs the browser on a stored location and a local RCS install of its own; what it stores
    /// in the registry is put back afterwards. Mono keeps registry key names in lower case, so
    /// the location names are lower case too.
    /// </summary>
    [Collection("GUI")]
    public class RadiaServerLogBrowserTests : IDisposable
    {
        const string AppKey = @"SOFTWARE\TalbeNor GmbH\RadiaServerLogBrowser";
        const string LocationsKey = AppKey + @"\LogLocations";
        /// <summary>
        /// The random suffix keeps each run's location apart from real locations and from leftovers
        /// of earlier runs.
        /// </summary>
        readonly string location = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Separate folders for the stored location and for local RCS let the tests tell the two
        /// tree branches apart.
        /// </summary>
        readonly string dir = SampleLogs.NewFolder();
        readonly string rcsDir = SampleLogs.NewFolder();
        /// <summary>
        /// Holds the value found before the test, or null if there was none; Dispose then deletes
        /// the value instead of restoring it.
        /// </summary>
        readonly object unclutterBefore;
        readonly object rcsLogDirBefore;
        readonly List<string> addedLocations = new List<string>();

        public RadiaServerLogBrowserTests()
        {
            SampleLogs.Write(dir, "nvdmr001.log", SampleLogs.ServerLines);
            // This log holds only the first two server lines, with their dates moved earlier. The
            // tests expect it to be listed before nvdmr001.log, an order that sorting the names
            // alone would not give.
            SampleLogs.Write(dir, "nvdms002.log", SampleLogs.ServerLines.Take(2)
                .Select(line => line.Replace("03/14/2015", "03/01/2015").Replace("03/15/2015", "03/01/2015")).ToArray());
            SampleLogs.Write(dir, "radish.log", SampleLogs.RadishLines);
            SampleLogs.Write(rcsDir, "nvdmr009.log", SampleLogs.ServerLines);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                unclutterBefore = key.GetValue("Unclutter");
                // Unclutter is forced off so the shown lines equal the sample lines exactly.
                key.SetValue("Unclutter", 0);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RCS"))
            {
                rcsLogDirBefore = key.GetValue("LogDir");
                // The local install is found through LogDir (see
                // RcsIsNotInstalledWithoutItsLogDir), so Local RCS gets exactly the one log in
                // rcsDir.
                key.SetValue("LogDir", rcsDir);
            }
            AddLocation(location, dir);
        }

        public void Dispose()
        {
            foreach (string name in addedLocations)
                Registry.CurrentUser.DeleteSubKeyTree(LocationsKey + @"\" + name, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                if (unclutterBefore == null) key.DeleteValue("Unclutter", false);
                else key.SetValue("Unclutter", unclutterBefore);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RCS"))
            {
                if (rcsLogDirBefore == null) key.DeleteValue("LogDir", false);
                else key.SetValue("LogDir", rcsLogDirBefore);
            }
        }

        RegistryKey AddLocation(string name, string path)
        {
            // The name is recorded before the key is created, so Dispose also removes a location
            // whose test fails partway.
            addedLocations.Add(name);
            RegistryKey key = Registry.CurrentUser.CreateSubKey(LocationsKey + @"\" + name);
            key.SetValue("Path", path);
            return key;
        }

        static RadiaServerLogBrowser Start()
        {
            RadiaServerLogBrowser browser = new RadiaServerLogBrowser();
            // The tests inspect the trees and the viewer right after Start returns.
            browser.Show();
            return browser;
        }

        static List<string> Shown(RadiaServerLogBrowser browser)
        {
            return FormParts.Get<SyntaxHighlightingTextBox>(browser, "richTextMain").Lines;
        }

        static bool ExportEnabled(RadiaServerLogBrowser browser)
        {
            // The tests use Export's Enabled state to tell whether an address or node is selected:
            // it is false for a whole log and true for an address.
            return FormParts.Get<ToolStripMenuItem>(browser, "ExportToolStripMenuItem").Enabled;
        }

        [Fact]
        public void Start_BuildsBothTreesFromLocalRcsAndTheStoredLocations()
        {
            RadiaServerLogBrowser browser = Start();
            TreeView tree = FormParts.Get<TreeView>(browser, "treeMain");
            // Local RCS is expected as the first root node. The stored location's server logs go
            // to treeMain, and radish.log goes only to treeRadish.
            Assert.Equal("Local RCS", tree.Nodes[0].Text);
            Assert.Equal(new[] { "nvdmr009.log" }, FormParts.Texts(tree.Nodes[0]));
            // nvdms002.log comes first, as arranged by its earlier dates in the constructor.
            Assert.Equal(new[] { "nvdms002.log", "nvdmr001.log" }, FormParts.Texts(FormParts.Node(tree, location)));
            Assert.Equal(new[] { "radish.log" }, FormParts.Texts(FormParts.Node(FormParts.Get<TreeView>(browser, "treeRadish"), location)));
            Assert.Equal("Initialization complete", FormParts.Get<ToolStripStatusLabel>(browser, "toolStripLabelMessage").Text);
            browser.Close();
        }

        [Fact]
        public void RcsTab_ShowsLogAddressAndTaskLines()
        {
            RadiaServerLogBrowser browser = Start();
            TreeView tree = FormParts.Get<TreeView>(browser, "treeMain");
            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log");
            // Selecting a log shows all its lines and lists the three client addresses found in it
            // as child nodes.
            Assert.Equal(SampleLogs.ServerLines, Shown(browser));
            Assert.False(ExportEnabled(browser));
            Assert.Equal(new[] { "10.0.0.2", "10.0.0.9", "10.0.0.10" }, FormParts.Texts(tree.SelectedNode));

            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log", "10.0.0.10");
            Assert.Equal(SampleLogs.ServerLines.Skip(2).Take(4), Shown(browser));
            Assert.True(ExportEnabled(browser));
            TreeNode task = tree.SelectedNode.Nodes[0];
            // The task text keeps its angle brackets literally. This task is expected on
            // IndianRed, while the next address's task has no colour (IsEmpty).
            Assert.Equal("Service Resolution (hello <world>)", task.Text);
            Assert.Equal(Color.IndianRed, task.BackColor);

            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log", "10.0.0.9");
            Assert.Equal("Object Resolution", tree.SelectedNode.Nodes[0].Text);
            Assert.True(tree.SelectedNode.Nodes[0].BackColor.IsEmpty);
            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log", "10.0.0.2");
            // The first address's only task node is expected to read Incomplete.
            Assert.Equal("Incomplete", tree.SelectedNode.Nodes[0].Text);

            // Selecting a task node keeps the address's lines rather than narrowing them further.
            tree.SelectedNode = task;
            Assert.Equal(SampleLogs.ServerLines.Skip(2).Take(4), Shown(browser));
            browser.Close();
        }

        [Fact]
        public void RadishTab_ShowsLogAddressAndNodeLines()
        {
            RadiaServerLogBrowser browser = Start();
            // Index 1 selects the second tab, which holds treeRadish.
            FormParts.Get<TabControl>(browser, "tabMain").SelectedIndex = 1;
            TreeView tree = FormParts.Get<TreeView>(browser, "treeRadish");
            tree.SelectedNode = FormParts.Node(tree, location, "radish.log");
            Assert.Equal(SampleLogs.RadishLines, Shown(browser));
            Assert.Equal(new[] { "10.0.0.3", "10.0.0.20" }, FormParts.Texts(tree.SelectedNode));

            tree.SelectedNode = FormParts.Node(tree, location, "radish.log", "10.0.0.20");
            Assert.Equal(3, Shown(browser).Count);
            Assert.True(ExportEnabled(browser));
            Assert.Equal(new[] { "SOFTWARE (123)" }, FormParts.Texts(tree.SelectedNode));

            tree.SelectedNode = tree.SelectedNode.Nodes[0];
            Assert.Equal(new[] { SampleLogs.RadishLines[0], SampleLogs.RadishLines[1], SampleLogs.RadishLines[4] }, Shown(browser));
            browser.Close();
        }

        [Fact]
        public void IpFilter_EnterNarrowsTheAddressesOfLoadedLogs()
        {
            RadiaServerLogBrowser browser = Start();
            TreeView tree = FormParts.Get<TreeView>(browser, "treeMain");
            TreeNode log = FormParts.Node(tree, location, "nvdmr001.log");
            // The log is selected once so that its addresses are loaded. Selection then moves to
            // the location node, so the filter has to act on a log that is not selected.
            tree.SelectedNode = log;
            tree.SelectedNode = FormParts.Node(tree, location);

            TextBox filter = FormParts.Get<TextBox>(browser, "txtIPFilter");
            filter.Focus();
            filter.Text = "10.0.0.1";
            // The handler is called directly with Return, because setting Text does not raise
            // KeyDown. Only one of the three addresses is expected to remain.
            FormParts.Call(browser, "txtIPFilter_KeyDown", filter, new KeyEventArgs(Keys.Return));
            Assert.Equal(new[] { "10.0.0.10" }, FormParts.Texts(log));
            browser.Close();
        }

        [Fact]
        public void Export_WritesTheShownLinesToTheChosenFile()
        {
            RadiaServerLogBrowser browser = Start();
            TreeView tree = FormParts.Get<TreeView>(browser, "treeMain");
            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log");
            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log", "10.0.0.9");
            string target = Path.Combine(dir, "export.log");

            FormParts.Answer(() => FormParts.Get<ToolStripMenuItem>(browser, "ExportToolStripMenuItem").PerformClick(), dialog =>
            {
                // The file name box is taken as the topmost control whose type is exactly
                // ComboBox, so subclasses are excluded. Save is then found by its caption.
                FormParts.All(dialog).Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = target;
                FormParts.All(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });
            Assert.Equal(SampleLogs.ServerLines.Skip(6).Take(2), File.ReadAllLines(target));
            browser.Close();
        }

        [Fact]
        public void Unclutter_IsKeptAcrossStartsAndAlignsLogsLoadedAfterwards()
        {
            RadiaServerLogBrowser browser = Start();
            // The click turns Unclutter on. Closing is expected to store 1, and the next Start to
            // show the item as Checked.
            FormParts.Get<ToolStripMenuItem>(browser, "unclutterLogToolStripMenuItem").PerformClick();
            browser.Close();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppKey))
                Assert.Equal(1, key.GetValue("Unclutter"));

            browser = Start();
            Assert.True(FormParts.Get<ToolStripMenuItem>(browser, "unclutterLogToolStripMenuItem").Checked);
            TreeView tree = FormParts.Get<TreeView>(browser, "treeMain");
            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log");
            tree.SelectedNode = FormParts.Node(tree, location, "nvdmr001.log", "10.0.0.10");
            // With Unclutter on, the second shown line is expected to begin with a fixed-width,
            // padded address field.
            Assert.StartsWith("NVD9312I 10:00:01 <10.0.0.10      /  12>", Shown(browser)[1]);
            browser.Close();
        }

        static void EditLocation(Form editor, string name, string path, string user, string password)
        {
            FormParts.Get<TextBox>(editor, "txtName").Text = name;
            FormParts.Get<TextBox>(editor, "txtPath").Text = path;
            FormParts.Get<TextBox>(editor, "txtUser").Text = user;
            FormParts.Get<TextBox>(editor, "txtPassword").Text = password;
            // Domain is left unchanged, and Save checks and writes at once.
            FormParts.Get<Button>(editor, "btnSave").PerformClick();
        }

        [Fact]
        public void EditLocations_AddsChangesAndDeletesALocationShownInBothTrees()
        {
            string other = SampleLogs.NewFolder();
            SampleLogs.Write(other, "nvdms005.log", SampleLogs.ServerLines);
            string name = location + "-new";
            // The name is recorded before it exists, so Dispose removes it even if an assertion
            // fails midway.
            addedLocations.Add(name);
            RadiaServerLogBrowser browser = Start();
            ToolStripMenuItem editLocations = FormParts.Get<ToolStripMenuItem>(browser, "editLocationsToolStripMenuItem");
            TreeView tree = FormParts.Get<TreeView>(browser, "treeMain");

            FormParts.Answer(editLocations.PerformClick, editor =>
            {
                Assert.Contains(location, FormParts.Get<ListBox>(editor, "lstLocations").Items.Cast<string>());
                EditLocation(editor, name, dir, "", "");
                editor.Close();
            });
            // The new location points at dir, so both trees show the same logs as the first
            // location.
            Assert.Equal(new[] { "nvdms002.log", "nvdmr001.log" }, FormParts.Texts(FormParts.Node(tree, name)));
            Assert.Equal(new[] { "radish.log" }, FormParts.Texts(FormParts.Node(FormParts.Get<TreeView>(browser, "treeRadish"), name)));

            FormParts.Answer(editLocations.PerformClick, editor =>
            {
                FormParts.Get<ListBox>(editor, "lstLocations").SelectedItem = name;
                // Selecting the item loads the stored values, so the Path box must show the stored
                // folder.
                Assert.Equal(dir, FormParts.Get<TextBox>(editor, "txtPath").Text);
                // Saving under the same name overwrites Path, after which the tree lists only the
                // other folder's log.
                EditLocation(editor, name, other, "", "");
                editor.Close();
            });
            Assert.Equal(new[] { "nvdms005.log" }, FormParts.Texts(FormParts.Node(tree, name)));

            FormParts.Answer(editLocations.PerformClick, editor =>
            {
                FormParts.Get<ListBox>(editor, "lstLocations").SelectedItem = name;
                FormParts.Get<Button>(editor, "btnDelete").PerformClick();
                editor.Close();
            });
            Assert.DoesNotContain(name, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            browser.Close();
        }

        [Fact]
        public void LocationEditor_RefusesEmptyNameOrPathAndTheLocalRcsName()
        {
            LocationEditor editor = new LocationEditor();
            editor.Show();
            // Each entry fails a different check: an empty name, a path of one space (empty once
            // trimmed), and the reserved name.
            foreach (string[] entry in new[] { new[] { "", dir }, new[] { location + "-x", " " }, new[] { "Local RCS", dir } })
            {
                List<string> messages = FormParts.Dismiss(() => EditLocation(editor, entry[0], entry[1], "", ""));
                // Exactly one warning, with the editor's caption, is expected per attempt.
                Assert.Equal(new[] { "Edit Locations" }, messages);
            }
            // Refused entries must leave nothing in the registry.
            Assert.Null(Registry.CurrentUser.OpenSubKey(LocationsKey + @"\" + location + "-x"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(LocationsKey + @"\Local RCS"));
            editor.Close();
        }

        [Fact]
        public void ShareLocation_TriesTheLogonReportsItsFailureAndStillListsTheLocation()
        {
            string share = location + "-share";
            LocationEditor editor = new LocationEditor();
            editor.Show();
            addedLocations.Add(share);
            // Giving a user and a password makes Save store credentials. The UNC path then leads
            // the browser to try a share logon at start.
            EditLocation(editor, share, @"\\fileserver\logs", "bob", "s3cret");
            editor.Close();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LocationsKey + @"\" + share))
            {
                // Pass is Base64 of DPAPI data. Unprotecting it as the current user must give back
                // the typed password.
                byte[] stored = Convert.FromBase64String((string)key.GetValue("Pass"));
                Assert.Equal("s3cret", Encoding.UTF8.GetString(ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser)));
            }

            RadiaServerLogBrowser browser = null;
            // browser is assigned inside the lambda because Start runs under Dismiss, which closes
            // the single expected Logon Error box.
            List<string> reports = FormParts.Dismiss(() => browser = Start());
            Assert.Equal(new[] { "Logon Error" }, reports);
            // The location is still listed but has no log nodes.
            Assert.Empty(FormParts.Node(FormParts.Get<TreeView>(browser, "treeMain"), share).Nodes);
            browser.Close();
        }

        [Fact]
        public void AboutAndExit()
        {
            RadiaServerLogBrowser browser = Start();
            AboutDialog about = null;
            FormParts.Answer(FormParts.Get<ToolStripMenuItem>(browser, "aboutToolStripMenuItem").PerformClick, dialog =>
            {
                about = (AboutDialog)dialog;
                FormParts.Get<Button>(about, "btnOk").PerformClick();
            });
            Assert.Equal("Radia Server Log Browser", about.Product);
            // The expected version is read from the assembly, so this check does not depend on a
            // fixed number.
            Assert.Equal(typeof(RadiaServerLogBrowser).Assembly.GetName().Version.ToString(), about.Version);
            Assert.Equal("© 2015 TalbeNor GmbH", about.Copyright);

            FormParts.Get<ToolStripMenuItem>(browser, "exitToolStripMenuItem").PerformClick();
            // Exit is expected to close and dispose the main form.
            Assert.True(browser.IsDisposed);
        }
    }

    [Collection("GUI")]
    public class RulesTests
    {
        [Fact]
        public void UncPath_TakesTheHostOfAShare()
        {
            Assert.True(UNCPath.isUNCPath(@"\\fileserver\logs\rcs"));
            Assert.Equal("fileserver", UNCPath.getHostPart(@"\\fileserver\logs\rcs"));
            Assert.False(UNCPath.isUNCPath(@"C:\logs"));
            Assert.False(UNCPath.isUNCPath("/var/log"));
            // Two backslashes with no host after them do not form a UNC path.
            Assert.False(UNCPath.isUNCPath(@"\\"));
        }

        [Fact]
        public void RcsIsNotInstalledWithoutItsLogDir()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RCS"))
            {
                object before = key.GetValue("LogDir");
                key.DeleteValue("LogDir", false);
                // Without LogDir, RCS is reported as not installed; once LogDir is set it is
                // reported as installed, and logDir returns the set value.
                Assert.False(RCS.isInstalled());
                key.SetValue("LogDir", "/var/log/rcs");
                Assert.True(RCS.isInstalled());
                Assert.Equal("/var/log/rcs", new RCS().logDir);
                // When before is null, the value set just above exists, so DeleteValue without the
                // false argument cannot fail.
                if (before == null) key.DeleteValue("LogDir"); else key.SetValue("LogDir", before);
            }
        }
    }

    [Collection("GUI")]
    public class SyntaxHighlightingTextBoxTests
    {
        [Fact]
        public void ColourRules_LaterMatchesWinAndEmptyKeepsTheColourAndTheSelectionIsHighlighted()
        {
            SyntaxHighlightingTextBox box = new SyntaxHighlightingTextBox();
            box.Size = new Size(300, 200);
            box.BackColor = Color.White;
            box.HighlightColor = Color.LightBlue;
            box.AddColorRule(new SyntaxHighlightingRule("^.*--!.*$", Color.Black, Color.IndianRed));
            box.AddColorRule(new SyntaxHighlightingRule("^.*--\\?.*$", Color.Black, Color.LightYellow));
            box.AddColorRule(new SyntaxHighlightingRule("^X.*$", Color.DarkSlateBlue, Color.Empty));
            box.Lines = new List<string> { "X --! red", "--! --? yellow", "X plain", "other", "picked" };
            // The row height in pixels, used to place the click and the sample points.
            int row = box.Font.Height;
            // OnMouseDown is protected, so it is invoked through reflection. y = 4 * row + 2
            // selects row 4, "picked".
            box.GetType().GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(box, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, row * 4 + 2, 0) });

            using (Bitmap bitmap = new Bitmap(300, 200))
            {
                box.DrawToBitmap(bitmap, new Rectangle(0, 0, 300, 200));
                // Samples the middle of each row at x 250, right of the short texts, where only
                // the filled background shows.
                Func<int, Color> background = line => bitmap.GetPixel(250, line * row + row / 2);
                Assert.Equal(Color.IndianRed.ToArgb(), background(0).ToArgb());
                Assert.Equal(Color.LightYellow.ToArgb(), background(1).ToArgb());
                Assert.Equal(Color.White.ToArgb(), background(2).ToArgb());
                Assert.Equal(Color.White.ToArgb(), background(3).ToArgb());
                Assert.Equal(Color.LightBlue.ToArgb(), background(4).ToArgb());
                // Row 6 lies past the five lines, so only the cleared background is painted there.
                Assert.Equal(Color.White.ToArgb(), background(6).ToArgb());
            }
            // Empty Text gives no lines, not one empty line.
            box.Text = "";
            Assert.Empty(box.Lines);
        }
    }
}
