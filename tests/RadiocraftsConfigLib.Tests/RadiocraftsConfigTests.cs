using System.Net;
using Xunit;

namespace RadiocraftsConfigLib.Tests
{
    public class RadiocraftsConfigTests
    {
        readonly Repeater.Repeater _Repeater = new Repeater.Repeater(0);

        RadiocraftsConfig Connect(bool pressButton)
        {
            RadiocraftsConfig rc = new RadiocraftsConfig(new IPEndPoint(IPAddress.Loopback, _Repeater.Port));
            if (pressButton) _Repeater.PressConfigButton();
            return rc;
        }

        [Fact]
        public void ReadSID()
        {
            RadiocraftsConfig rc = Connect(true);
            Assert.True(rc.WaitForPromt(5000));
            Assert.Equal(Repeater.Repeater.START_SID, rc.GetSID());
            rc.ExitConfigMode(100);
            rc.Close();
        }

        [Fact]
        public void WriteSID()
        {
            RadiocraftsConfig rc = Connect(true);
            Assert.True(rc.WaitForPromt(5000));
            rc.SetSID(0x89ABCDEF);
            // Reading back checks that SetSID writes the bytes in the order GetSID reads them.
            Assert.Equal(0x89ABCDEFu, rc.GetSID());
            rc.Close();
        }

        [Fact]
        public void NoPromptWithoutButton()
        {
            RadiocraftsConfig rc = Connect(false);
            Assert.False(rc.WaitForPromt(300));
            rc.Close();
        }
    }
}
