using System.IO;
using System.Text;
using Xunit;

namespace ConfigurationStudio.Tests
{
    /// <summary>
    /// SerialCaptureViewModel holds a FlowDocument and does not load under Mono; its saves read
    /// the capture through Utilities.DelimitedStreamReader, which is run here.
    /// </summary>
    public class SerialCaptureTests
    {
        [Fact]
        public void CaptureIsReadLineByLineUpToItsLastLine()
        {
            byte[] capture = Encoding.ASCII.GetBytes("TX [   1.000001]: 55 FF\r\nRX [   1.000002]: 01");
            using (Utilities.DelimitedStreamReader reader = new Utilities.DelimitedStreamReader(new MemoryStream(capture)) { NewLine = "\r\n" })
            {
                Assert.Equal("TX [   1.000001]: 55 FF", reader.ReadLine());
                Assert.Equal("RX [   1.000002]: 01", reader.ReadLine());
                Assert.Null(reader.ReadLine());
            }
        }
    }
}
