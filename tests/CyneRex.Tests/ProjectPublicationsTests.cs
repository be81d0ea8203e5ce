using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using CyneRex.ProjectPublications;
using CyneRex.Stubs;
using Global;
using Global.SettingsManager;
using MessageBoxDialog;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("Settings")]
    public class ProjectPublicationsTests
    {
        [Fact]
        public void BotLoader_CreatesListsAndUploadsBots_WrongPasswordRefused()
        {
            using (var store = new BotStoreStandIn(0))
            {
                store.Users["author"] = "secret";
                var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                File.WriteAllLines(Path.Combine(folder, SettingsStore.FileName), new[] { "[ZennoPoster]", "BotStore.Url=" + store.Url + "BotStore.asmx" });
                var previous = SettingsLocationManager.Instance.BaseLocation;
                SettingsLocationManager.Instance.BaseLocation = folder;
                GlobalSettings.Settings = new SettingsStore();
                try
                {
                    var loader = BotLoader.Instance;
                    loader.SetCredentials("author", "secret");
                    var id = int.Parse(loader.CreateBotAsync("Parser", "parser.xmlz", "first").Result);
                    var created = Assert.Single(loader.GetBotsAsync().Result);
                    Assert.Equal((id, "Parser", "parser.xmlz", "first", 0), (created.Id, created.Name, created.FileName, created.Comment, created.Size));
                    Assert.True((DateTime.UtcNow - created.Created.ToUniversalTime()).TotalMinutes < 1);

                    Assert.Equal("OK", loader.UploadBotContentAsync(id, "<project/>", "second").Result);
                    var uploaded = Assert.Single(loader.GetBotsAsync().Result);
                    Assert.Equal((10, "second"), (uploaded.Size, uploaded.Comment));
                    Assert.True(uploaded.Modified >= created.Modified);

                    loader.SetCredentials("author", "wrong");
                    var refused = Assert.Throws<AggregateException>(() => loader.GetBotsAsync().Result);
                    Assert.Equal("Wrong login or password", Assert.IsType<FaultException>(refused.InnerException).Message);
                }
                finally
                {
                    SettingsLocationManager.Instance.BaseLocation = previous;
                    GlobalSettings.Settings = new SettingsStore();
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void MessageBoxForm_ShowsCaptionTextGradient_ButtonCloses()
        {
            using (var form = new MessageBoxForm())
            {
                form.MessageBoxCaption = "Publishing";
                form.MessageBoxText = "The bot was uploaded.";
                form.MessageBoxGradientBegin = Color.Red;
                form.MessageBoxGradientEnd = Color.Blue;
                Assert.Equal(("Publishing", "The bot was uploaded."), (form.MessageBoxCaption, form.MessageBoxText));
                Assert.Equal((Color.Red, Color.Blue), (form.MessageBoxGradientBegin, form.MessageBoxGradientEnd));

                form.Show();
                Application.DoEvents();
                var panel = form.Controls.Find("panel1", false).Single();
                Assert.Equal("Publishing", form.Controls.Find("label1", true).Single().Text);
                using (var image = new Bitmap(panel.Width, panel.Height))
                {
                    panel.DrawToBitmap(image, new Rectangle(0, 0, panel.Width, panel.Height));
                    var left = image.GetPixel(1, panel.Height / 2);
                    var right = image.GetPixel(panel.Width - 2, panel.Height / 2);
                    Assert.True(left.R > 200 && left.B < 50, left.ToString());
                    Assert.True(right.B > 200 && right.R < 50, right.ToString());
                }

                ((Button)form.Controls.Find("button1", true).Single()).PerformClick();
                Application.DoEvents();
                Assert.False(form.Visible);
            }
        }
    }
}
