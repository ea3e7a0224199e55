using Xunit;

namespace TorraRo.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal("12.50", TorraRo.FiscalFiles.miFiscalHelper.NumToStr(12.5m));
        }
    }
}
