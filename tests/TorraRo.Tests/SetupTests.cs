using System.Windows.Forms;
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
            setup.EftSetup = new miEftPosSetting { Kind = miEftPosSetting.EftKind.EDPos, ConnectionType = miEftPosConnectionTypeEnum.Ethernet, IPAddress = "127.0.0.1", Port = 9801 };
            TestFiles.SaveSetup(setup);

            using (SetupF form = new SetupF())
            {
                form.Setup = miServiceHelper.GetSetup();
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
            Assert.Equal(0, saved.EftSetup.ComPort);
        }
    }
}
