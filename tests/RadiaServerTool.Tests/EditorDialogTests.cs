using System.Windows.Forms;
using TalbeNor.Radia.Server.GUI;
using TalbeNor.Radia.Server.RadDbUtil;
using Xunit;

namespace RadiaServerTool.Tests
{
    [Collection("GUI")]
    public class RadiaInstanceEditorDialogTests
    {
        static RadiaInstanceEditorDialog Edit(RDUInstance instance, int row, string value)
        {
            RadiaInstanceEditorDialog dialog = new RadiaInstanceEditorDialog(instance);
            dialog.Show();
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

            dialog = Edit(app, 2, "APP");
            Assert.False(FormParts.Get<TextBox>(dialog, "txtContains").Enabled);
            dialog.Close();
        }
    }
}
