/*
 * Checks that LM.LoadKey returns false for a key string it does not accept, and that a new LM
 * reports LicenseVersion "0.0".
 */
using DG.LM;
using Xunit;

namespace Enterprise.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void AKeyNotSignedByTheMakerIsRefused()
        {
            LM lm = new LM { Major = 8, Minor = 1 };
            Assert.False(lm.LoadKey("QUJDREVGR0hJSktMTU5PUFFSU1RVVldYWVo=-010-c2lnbmF0dXI" + "AAAAAAAAAAAAAAAAAAAAAA"));
            Assert.Equal("0.0", new LM().LicenseVersion);
        }
    }
}
