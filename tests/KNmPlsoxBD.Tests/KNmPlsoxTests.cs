using System.Runtime.InteropServices;
using KNmPlsoxBD;
using Xunit;

namespace KNmPlsoxBD.Tests
{
    public class KNmPlsoxTests
    {
        [Fact]
        public void CallBeforeSetAppserverIsNullReferenceComException()
        {
            var ex = Assert.Throws<COMException>(() => new KNmPlsox().AS_GetProviderNames());
            Assert.StartsWith(typeof(System.NullReferenceException).FullName, ex.Message);
        }
    }
}
