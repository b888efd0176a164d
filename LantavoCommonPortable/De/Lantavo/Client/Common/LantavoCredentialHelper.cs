namespace De.Lantavo.Client.Common
{
    /// <summary>Reads the parts of the user identifiers the log-on shows ("DOMAIN\user", "user@domain").</summary>
    public static class LantavoCredentialHelper
    {
        /// <summary>
        /// The user name without its domain: "DOMAIN\user" and "user@domain.local" both give "user",
        /// a plain "user" stays as it is, null stays null.
        /// </summary>
        public static string GetUserNameFromIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return identifier;
            }

            var userName = identifier;
            var backslash = userName.LastIndexOf('\\');
            if (backslash >= 0)
            {
                userName = userName.Substring(backslash + 1);
            }

            var at = userName.IndexOf('@');
            if (at >= 0)
            {
                userName = userName.Substring(0, at);
            }

            return userName;
        }
    }
}
