/*
 * Drives SetupF and MainF in-process on WinForms to check that the Setup dialog saves its edits
 * only when OK passes its checks, and that a language chosen in it reaches the main menu. Each
 * test saves a known miTorraRoSetup through TestFiles.SaveSetup, hands the dialog the copy read
 * back with miServiceHelper.GetSetup, and afterwards checks the cfg file or the settings read from
 * it. Message boxes and the Setup dialog are modal, so a WinForms Timer handles them: its Tick
 * runs on the UI thread while the modal loop pumps messages. Controls are found by their designer
 * names through Controls.Find with a search of all child controls.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using TorraRo.Efts;
using TorraRo.FiscalFiles;
using Xunit;

namespace TorraRo.Tests
{
    public class SetupTests
    {
        [Fact]
        public void SetupShowsTheSavedSettingsAndOKSavesThem()
        {
            miTorraRoSetup setup = new miTorraRoSetup { ServiceUrl = "http://localhost:9999/", LogLevel = 2, LanguageCode = "en-US" };
            setup.FiscalSetup.ConnectionType = miFiscalConnectionTypeEnum.Serial;
            setup.FiscalSetup.Port = 2;
            // An Ethernet EFT setting, so the test can check that its IP address and port come
            // back unchanged and that ComPort is saved as 0.
            setup.EftSetup = new miEftPosSetting { Kind = miEftPosSetting.EftKind.EDPos, ConnectionType = miEftPosConnectionTypeEnum.Ethernet, IPAddress = "127.0.0.1", Port = 9801 };
            TestFiles.SaveSetup(setup);

            using (SetupF form = new SetupF())
            {
                form.Setup = miServiceHelper.GetSetup();
                // The form is shown without being modal, so the click below runs and returns on
                // this thread.
                form.Show();
                ((Button)form.Controls.Find("button1", true)[0]).PerformClick();
                form.Close();
            }

            miTorraRoSetup saved = miServiceHelper.GetSetup();
            Assert.Equal("http://localhost:9999/", saved.ServiceUrl);
            Assert.Equal(2, saved.LogLevel);
            Assert.Equal(miFiscalConnectionTypeEnum.Serial, saved.FiscalSetup.ConnectionType);
            Assert.Equal(2, saved.FiscalSetup.Port);
            Assert.Equal(miEftPosConnectionTypeEnum.Ethernet, saved.EftSetup.ConnectionType);
            Assert.Equal("127.0.0.1", saved.EftSetup.IPAddress);
            Assert.Equal(9801, saved.EftSetup.Port);
            // The serial port, which an Ethernet connection does not use, is saved as 0.
            Assert.Equal(0, saved.EftSetup.ComPort);
        }

        /// <summary>
        /// The first row has an empty service URL and expects no message box; the second has a
        /// missing EFT IP address and expects a box whose caption is the title of the EFT setup
        /// tab.
        /// </summary>
        [Theory]
        [InlineData("", "127.0.0.1", null)]
        [InlineData("http://localhost:9998/", null, "tabEftSetup")]
        public void SetupOKWithAnIncompleteSettingStaysOpenAndSavesNothing(string serviceUrl, string eftIpAddress, string messageCaptionOf)
        {
            miTorraRoSetup setup = new miTorraRoSetup { ServiceUrl = "http://localhost:9999/", LanguageCode = "en-US" };
            setup.EftSetup = new miEftPosSetting { Kind = miEftPosSetting.EftKind.EDPos, ConnectionType = miEftPosConnectionTypeEnum.Ethernet, IPAddress = eftIpAddress, Port = 9801 };
            TestFiles.SaveSetup(setup);
            // The cfg text is kept so the end of the test can check that it did not change by a
            // single byte.
            string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(TestFiles.BaseDir, "TorraRo.cfg"));

            miTorraRoSetup given = miServiceHelper.GetSetup();
            using (SetupF form = new SetupF())
            using (Timer timer = new Timer { Interval = 100 })
            {
                form.Setup = given;
                form.Show();
                // A null messageCaptionOf means that no box is expected, so the expected caption
                // stays null.
                string expectedCaption = messageCaptionOf == null ? null : form.Controls.Find(messageCaptionOf, true)[0].Text;
                string messageCaption = null;
                // The check's message box is modal: the timer closes it.
                timer.Tick += (s, e) =>
                {
                    // Any other visible open form is taken to be the check's message box.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                    if (box != null)
                    {
                        messageCaption = box.Text;
                        box.Close();
                    }
                };
                timer.Start();
                form.Controls.Find("ctrlServiceUrl", true)[0].Text = serviceUrl;
                // Setting OK and then closing imitates an OK press; the dialog's check is expected
                // to cancel the close.
                form.DialogResult = DialogResult.OK;
                form.Close();
                timer.Stop();

                // The form is still visible, so the close was cancelled and the dialog stayed
                // open.
                Assert.True(form.Visible);
                Assert.Equal(expectedCaption, messageCaption);
                // Cancel closes the dialog without the check.
                form.DialogResult = DialogResult.Cancel;
                form.Close();
            }
            Assert.Equal(saved, System.IO.File.ReadAllText(System.IO.Path.Combine(TestFiles.BaseDir, "TorraRo.cfg")));
            // Nor does the Setup that the dialog was given keep the edits.
            Assert.Equal("http://localhost:9999/", given.ServiceUrl);
        }

        [Fact]
        public void SetupOKInTheOtherLanguageSwitchesTheMenu()
        {
            // Greek is saved first so that the later choice of English is a real change; the port
            // comes from FreePort as in ServiceTests.
            int port = ServiceTests.FreePort();
            TestFiles.SaveSetup(new miTorraRoSetup { ServiceUrl = "http://localhost:" + port + "/", LanguageCode = "el-GR" });
            // The thread cultures are restored in finally, so a culture set during the test does
            // not carry over into later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                using (MainF main = new MainF())
                using (Timer timer = new Timer { Interval = 100 })
                {
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                    ToolStripMenuItem miSetup = (ToolStripMenuItem)typeof(MainF).GetField("miSetup", flags).GetValue(main);
                    // Applies the saved el-GR setting so that greek holds the menu text in that
                    // language.
                    typeof(MainF).GetMethod("SetLanguage", flags).Invoke(main, null);
                    string greek = miSetup.Text;

                    // Setup is modal: the timer chooses English in it and presses OK.
                    timer.Tick += (s, e) =>
                    {
                        // Nothing happens until the modal SetupF has opened.
                        SetupF setupF = Application.OpenForms.OfType<SetupF>().FirstOrDefault();
                        if (setupF != null)
                        {
                            // The timer stops first so that Tick does not fire again while OK is
                            // being processed.
                            timer.Stop();
                            ((ComboBox)setupF.Controls.Find("ctrlLanguage", true)[0]).SelectedIndex = 0;
                            ((Button)setupF.Controls.Find("button1", true)[0]).PerformClick();
                        }
                    };
                    timer.Start();
                    // miSetup_Click opens Setup modally and returns only after the timer's OK
                    // press has closed it.
                    typeof(MainF).GetMethod("miSetup_Click", flags).Invoke(main, new object[] { null, EventArgs.Empty });
                    // Stops the service that the setup change leaves running, so that its port is
                    // released.
                    typeof(MainF).GetMethod("StopService", flags).Invoke(main, null);

                    // Index 0 of ctrlLanguage must have been saved as en-US.
                    Assert.Equal("en-US", miServiceHelper.GetSetup().LanguageCode);
                    Assert.NotEqual(greek, miSetup.Text);
                    // The expected text comes from MainF's resources for en-US, so the check does
                    // not depend on the exact English wording.
                    Assert.Equal(new System.ComponentModel.ComponentResourceManager(typeof(MainF)).GetString("miSetup.Text", new CultureInfo("en-US")), miSetup.Text);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
