using System;
using System.Security.Cryptography;

namespace RenneDex.Utilities
{
    public class PasswordUtility
    {
        /// <summary>
        /// .NET Standard does not have any much tools to make cryptographically random stuff more convenient. This takes some existing
        /// primitives - random byte generators - in .NET Standard, and creates a sort of pseudo-random alpha-numeric string out of it that can
        /// be used for passwords.
        /// </summary>
        public static string GeneratePassword(int length)
        {
            if (length < 1 || length > 128) 
            {
                throw new ArgumentException(nameof(length));
            }

            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                var randomBytes = new byte[length];

                // Generate a cryptographically secure random sequence of bytes
                generator.GetBytes(randomBytes);

                // Map each byte to an alphanumeric character
                // Must be a number between 0 and 9 or uppercase/lowercases letters
                char[] result = new char[length];

                for (int i = 0; i < length; i++)
                {
                    var selector = randomBytes[i] % 62;
                    if (selector < 10) 
                    {
                        result[i] = ((char)('0' + selector));
                    }
                    else if (selector < 36) {
                        result[i] = (char)('A' + selector - 10);
                    }
                    else
                    {
                        result[i] = (char)('a' + selector - 36);
                    }
                }
                
                return new string(result);
            }
        }
    }
}
