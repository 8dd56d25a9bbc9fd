using System;
using Seagull.Security;
using Xunit;

namespace Seagull.Tests.Security
{
    public class AccountSearchTests
    {
        // No Active Directory domain exists here (and Mono lacks GC:// paths): the search stops at the domain look-up.
        [Fact]
        public void AccountSearch_NeedsADomain()
        {
            // Any exception passes, since where the look-up fails may differ between runtimes.
            Assert.False(ActiveDirectoryManager.CanConnect());
            Assert.ThrowsAny<Exception>(() => ActiveDirectoryManager.Find("Every"));
        }
    }
}
