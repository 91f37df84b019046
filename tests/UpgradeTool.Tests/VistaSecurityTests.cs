/*
 * Passes only when the tests run under an administrator account that is not a guest.
 */
using SolneRen;
using Xunit;

namespace UpgradeTool.Tests
{
    public class VistaSecurityTests
    {
        [Fact]
        public void RootIsAnAdminAndNoGuest()
        {
            Assert.True(VistaSecurity.IsAdmin());
            Assert.False(VistaSecurity.IsGuest());
        }
    }
}
