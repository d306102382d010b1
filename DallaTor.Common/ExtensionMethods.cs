/*
 * Helpers for flattening an exception chain into one line of text and for converting between plain
 * strings and SecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DallaTor.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the messages of the Exception and any Inner Exceptions
        /// </summary>
        public static string AllMessages(this Exception ex)
        {
            // Example: an exception "A" wrapping "B" gives "A Inner0: B"; with no inner exception
            // the trailing space is trimmed, leaving "A".
            return $"{ex.Message} {WalkInnerMessages(ex.InnerException, 0)}".Trim();
        }        

        /// <summary>
        /// Recurses down InnerException, labelling each level with its depth, and ends with an
        /// empty string when it reaches null.
        /// </summary>
        public static string WalkInnerMessages(Exception ex, int depth)
        {
            if (ex != null)
                return $"Inner{depth}: {ex.Message} {WalkInnerMessages(ex.InnerException, depth + 1)}";

            return string.Empty;
        }

        /// <summary>
        /// Convert a SecureString to a Regular String
        /// </summary>
        public static string UnpackString(this SecureString secureString)
        {
            if (secureString == null)
                throw new ArgumentNullException(nameof(secureString));

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // The copy goes to unmanaged memory; the finally block zeroes and frees it even
                // when reading it back fails.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Convert a Regular String to a SecureString
        /// </summary>
        public static SecureString ToSecureString(this string input)
        {
            SecureString secure = null;
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // Read-only from here; the caller owns the returned instance and its disposal.
            secure.MakeReadOnly();
            return secure;
        }
    }

}
