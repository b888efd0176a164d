/*
 * Checks that GetUserNameFromIdentifier drops a domain written before a backslash, after an at
 * sign, or both; it must leave a bare name unchanged and pass null through as null.
 */
using De.Lantavo.Client.Common;
using Xunit;

namespace Lantavo.Tests.Wpf.Client
{
    /// <summary>The user name part of log-on identifiers (008; joins with the client part).</summary>
    public class LantavoCredentialHelperTests
    {
        [Theory]
        [InlineData(@"OFFICE\jdoe", "jdoe")]
        [InlineData("jdoe@office.local", "jdoe")]
        [InlineData(@"OFFICE\jdoe@office.local", "jdoe")]
        [InlineData("jdoe", "jdoe")]
        [InlineData(null, null)]
        public void UserNameLosesItsDomain(string identifier, string userName)
        {
            Assert.Equal(userName, LantavoCredentialHelper.GetUserNameFromIdentifier(identifier));
        }
    }
}
