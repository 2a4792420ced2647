using Xunit;

namespace KBpMzMarBD.Tests
{
    public class KBpMzMarTests
    {
        [Fact]
        public void SinSetAppserverLaLlamadaEsCOMException()
        {
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => new KBpMzMar().AS_GetProviderNames());
        }
    }
}
