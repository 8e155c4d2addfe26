using System.Linq;

namespace RenneDex.Extensions
{
    public static class EmailExtensions
    {
        private static readonly string[] DemoDomains = { "nymbldemo", "nymbltest", "nymblscience" };

        public static bool IsDemoUserEmail(this string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            //every email must contain at least one '@' symbol. We're only interested in user email domains, so the last part of our
            //email address split is what needs to be checked.
            var emailSplit = email.Split('@');
            if (emailSplit.Length < 2)
            {
                return false;
            }

            //we will compare with StartsWith, so that any extra suffixes are ignored, if any. 
            //thus "nymbldemo" value itself can have any number of extensions, or none, and will be a valid email for demo purposes.
            //for example: "nymbldemo", "nymbldemo1", "nymbldemo123456", "nymbldemo123bugfix", "nymbldemoany", is same thing
            return DemoDomains.Any(dDomain => emailSplit.Last().StartsWith(dDomain, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
