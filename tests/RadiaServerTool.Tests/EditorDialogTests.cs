/*
 * Drives the instance editor dialog as a user would. Edit shows it without blocking, selects a row
 * of its list and types into the value box. The tests then press buttons through FormParts and
 * check what reached the RDUInstance. One instance is reused across the steps, so each check also
 * shows that earlier restored or cancelled edits left ZOBJDATE as exported.
 */
using System.Windows.Forms;
using TalbeNor.Radia.Server.GUI;
using TalbeNor.Radia.Server.RadDbUtil;
using Xunit;

namespace RadiaServerTool.Tests
{
    /// <summary>
    /// The "GUI" collection keeps xUnit from running these tests in parallel with other tests in
    /// that collection, which also open forms.
    /// </summary>
    [Collection("GUI")]
    public class RadiaInstanceEditorDialogTests
    {
        static RadiaInstanceEditorDialog Edit(RDUInstance instance, int row, string value)
        {
            RadiaInstanceEditorDialog dialog = new RadiaInstanceEditorDialog(instance);
            dialog.Show();
            // The row is selected before the text is set, so the typed value goes to that row; row
            // 5 is the one the assertions read back as ZOBJDATE.
            FormParts.Get<ListView>(dialog, "listInstance").Items[row].Selected = true;
            FormParts.Get<TextBox>(dialog, "txtContains").Text = value;
            return dialog;
        }

        [Fact]
        public void EditorDialog_OkWritesBackWhileCancelAndRestoreDoNot()
        {
            RDUInstance app = new RDUFile(SampleExport.Write(SampleLogs.NewFolder())).getInstanceByFdci("SOFTWARE.PACKAGE.APP");

            RadiaInstanceEditorDialog dialog = Edit(app, 5, "20990101");
            Button restore = FormParts.Get<Button>(dialog, "btnRestore");
            Assert.True(restore.Enabled);
            // Restore puts back the loaded value and disables itself, so pressing OK afterwards
            // leaves the exported 20150102 in place.
            restore.PerformClick();
            Assert.False(restore.Enabled);
            FormParts.Get<Button>(dialog, "btnOk").PerformClick();
            Assert.Equal("20150102", app.getAttributeByName("ZOBJDATE"));

            dialog = Edit(app, 5, "20990101");
            FormParts.Get<Button>(dialog, "btnCancel").PerformClick();
            Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
            Assert.Equal("20150102", app.getAttributeByName("ZOBJDATE"));

            dialog = Edit(app, 5, "20990101");
            FormParts.Get<Button>(dialog, "btnOk").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.Equal("20990101", app.getAttributeByName("ZOBJDATE"));

            // For row 2 the dialog disables the value box, so no typing can reach that row.
            dialog = Edit(app, 2, "APP");
            Assert.False(FormParts.Get<TextBox>(dialog, "txtContains").Enabled);
            dialog.Close();
        }

        [Fact]
        public void EditorDialog_WithoutAnInstanceFirstKeepsTypedCharactersInOrder()
        {
            RadiaInstanceEditorDialog dialog = new RadiaInstanceEditorDialog();
            // The instance arrives through displayInstance after the parameterless constructor but
            // before Show, the other way of setting up from Edit.
            dialog.displayInstance = new RDUFile(SampleExport.Write(SampleLogs.NewFolder())).getInstanceByFdci("SOFTWARE.PACKAGE.APP");
            dialog.Show();
            ListView list = FormParts.Get<ListView>(dialog, "listInstance");
            list.Items[5].Selected = true;
            TextBox box = FormParts.Get<TextBox>(dialog, "txtContains");
            // With the caret at the end, each SelectedText assignment replaces an empty selection,
            // so "20150102" plus 3, 4 and 5 gives "20150102345". The list cell follows each
            // keystroke, and row 5 stays selected.
            box.SelectionStart = box.TextLength;
            foreach (char typed in "345")
                box.SelectedText = typed.ToString();
            Assert.Equal("20150102345", box.Text);
            Assert.Equal("20150102345", list.Items[5].SubItems[1].Text);
            Assert.True(list.Items[5].Selected);
            dialog.Close();
        }
    }
}
