/*
 * Exercises two forms directly. The information dialog is built from a NetworkInfo list. The
 * upgrade dialog sends a file to the Rig's device process and reports the outcome. The first test
 * checks grouping and column text in the list view; the second awaits the upload, then reads the
 * status label and progress bar.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;

namespace ZalveRex.Genius.AG.Utility.Tests
{
    public class DialogTests
    {
        [Fact]
        public void InformationDialogListsEachItemUnderItsCategory()
        {
            var items = new NetworkInfo
            {
                new NetworkInfoItem { Category = "General", Name = "Name", Description = "Device name", Value = "Shack AG" },
                new NetworkInfoItem { Category = "Port A", Name = "Band", Description = "Port A band", Value = "20m" },
                new NetworkInfoItem { Category = "General", Name = "Serial number", Description = "Device serial number", Value = "AG-1" },
            };

            using (var form = new frmInfo("Device information", items))
            {
                Assert.Equal("Device information", form.Text);
                // Groups appear in order of first occurrence, and a category seen again later
                // joins its existing group instead of opening a new one.
                Assert.Equal(new[] { "General", "Port A" }, form.listView.Groups.Cast<ListViewGroup>().Select(g => g.Header));
                // Each row shows Name as its text, Value in the second column and Description as
                // its tooltip.
                Assert.Equal(new[] { ("Name", "Shack AG", "Device name"), ("Serial number", "AG-1", "Device serial number") },
                    form.listView.Groups[0].Items.Cast<ListViewItem>().Select(i => (i.Text, i.SubItems[1].Text, i.ToolTipText)));
                Assert.Equal("20m", form.listView.Groups[1].Items[0].SubItems[1].Text);
            }
        }

        [Fact]
        public async Task UpgradeSendsTheFileAndShowsTheDevicesAnswer()
        {
            using (var rig = new Rig())
            {
                // Line ends inside the firmware must travel as data, not as commands.
                string file = Path.GetTempFileName();
                // Even positions hold a newline and odd positions hold the low byte of i. The
                // 10000 bytes therefore carry 5000 line ends.
                File.WriteAllBytes(file, Enumerable.Range(0, 10000).Select(i => (byte)(i % 2 == 0 ? '\n' : i)).ToArray());

                // No message loop runs here to take the continuations a form's own context posts.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                // The form gets its own Device for the Rig's port, not the one Rig.Connect
                // creates.
                using (var form = new frmUpgrade(new Device($"ip=127.0.0.1 port={rig.Port}"), "Firmware upgrade"))
                {
                    await form.Upgrade(file);

                    Assert.Equal("Firmware upgrade", form.Text);
                    Assert.StartsWith("Upgrade complete", form.statusLabel.Text);
                    Assert.Contains("10000 bytes", form.statusLabel.Text);
                    // Progress counts bytes, so a complete upload of this file ends at 10000.
                    Assert.Equal(10000, form.progressBar.Value);
                }
                File.Delete(file);
            }
        }
    }
}
