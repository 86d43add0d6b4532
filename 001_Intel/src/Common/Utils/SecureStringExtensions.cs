using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Common.Utils
{
    /// <summary>
    /// Contains extension methods for the SecureString class.
    /// </summary>
    /// <remarks>
    /// Placed in Common to be easily shared between different projects.
    /// </remarks>
    internal static class SecureStringExtensions
    {
        /// <summary>
        /// Both directions use this encoding, so bytes from ConvertToByteArray turn back into the
        /// same characters in ConvertByteArrayToSecureString.
        /// </summary>
        public static readonly Encoding ENCODING = Encoding.UTF8;

        /// <summary>
        /// Converts SecureString to byte array.
        /// </summary>
        /// <param name="password">The object to convert.</param>
        /// <exception cref="SecureStringConversionException">Throws if the password is null.</exception>
        /// <returns> Value as byte array, otherwise return null.</returns>
        public static byte[] ConvertToByteArray(this SecureString password)
        {
            if (password == null)
            {
                throw new SecureStringConversionException("Cannot convert a null password");
            }

            var bstr = IntPtr.Zero;
            try
            {
                bstr = Marshal.SecureStringToGlobalAllocUnicode(password);
                var valueAsString = Marshal.PtrToStringUni(bstr);

                // The bytes are UTF-8, so their count can differ from the character count: "é"
                // gives 2 bytes.
                return valueAsString != null ? ENCODING.GetBytes(valueAsString) : null;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(bstr);
            }
        }

        /// <summary>
        /// Converts the byte array to SecureString.
        /// </summary>
        /// <param name="arrayToConvert">Byte array to convert.</param>
        /// <exception cref="ArgumentException">Thrown when the byte array is empty.</exception>
        /// <returns>SecureString.</returns>
        public static SecureString ConvertByteArrayToSecureString(this byte[] arrayToConvert)
        {
            var bstr = IntPtr.Zero;
            // A null array fails here with NullReferenceException; only a zero-length array gets
            // the ArgumentException.
            if (arrayToConvert.Length == 0)
            {
                throw new ArgumentException("Password is empty");
            }

            bstr = Marshal.StringToBSTR(ENCODING.GetString(arrayToConvert));
            try
            {
                return ConvertToSecureString(Marshal.PtrToStringBSTR(bstr));
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
                GC.Collect();
            }
        }

        /// <summary>
        /// Converts SecureString to char array.
        /// </summary>
        /// <param name="password">The object to convert.</param>
        /// <returns>Result char array.</returns>
        public static char[] ConvertToCharArray(this SecureString password)
        {
            // The caller owns the returned array and nothing here clears it. A null password fails
            // at Length before any unmanaged memory is allocated.
            var charArray = new char[password.Length];
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToCoTaskMemUnicode(password);
                Marshal.Copy(valuePtr, charArray, 0, password.Length);
                return charArray;
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeCoTaskMemUnicode(valuePtr);
                }
            }
        }

        /// <summary>
        /// Converts SecureString to string.
        /// </summary>
        /// <param name="password">The object to convert.</param>
        /// <exception cref="ArgumentNullException">Thrown when the password is null.</exception>
        /// <returns>String representation of the password.</returns>
        public static string ConvertToString(this SecureString password)
        {
            var bstr = IntPtr.Zero;
            if (password == null)
            {
                throw new ArgumentNullException("Password is empty");
            }
            bstr = Marshal.SecureStringToBSTR(password);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }

        /// <summary>
        /// Converts string to SecureString.
        /// </summary>
        /// <param name="password">The password to convert.</param>
        /// <returns>SecureString object.</returns>
        public static SecureString ConvertToSecureString(this string password)
        {
            var securePass = new SecureString();
            foreach (var c in password)
            {
                securePass.AppendChar(c);
            }
            // The result is read-only, so a later AppendChar on it throws
            // InvalidOperationException. An empty string gives an empty read-only instance.
            securePass.MakeReadOnly();
            return securePass;
        }

        /// <summary>
        /// Compares SecureString to SecureString char by char. 
        /// </summary>
        /// <param name="password">Caller SecureString.</param>
        /// <param name="value">SecureString to be compared.</param>
        /// <returns> true if the given value has the same value as the current value created by instance of SecureString. </returns>
        public static bool ValueEquals(this SecureString password, SecureString value)
        {
            var passwordPtr = IntPtr.Zero;
            var valuePtr = IntPtr.Zero;

            try
            {
                // marshal
                passwordPtr = Marshal.SecureStringToBSTR(password);
                valuePtr = Marshal.SecureStringToBSTR(value);

                // A BSTR stores its length in bytes in the four bytes before the pointer, so "abc"
                // gives 6. The loop therefore compares the UTF-16 data byte by byte.
                int bstr1_len = Marshal.ReadInt32(passwordPtr, -4);
                int bstr2_len = Marshal.ReadInt32(valuePtr, -4);

                if (bstr1_len != bstr2_len)
                {
                    return false;
                }

                for (int x = 0; x < bstr1_len; x++)
                {
                    byte b1 = Marshal.ReadByte(passwordPtr, x);
                    byte b2 = Marshal.ReadByte(valuePtr, x);

                    if (b1 != b2)
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                // Either pointer can still be zero if marshalling the second string threw after
                // the first succeeded. Each buffer is zeroed before it is freed.
                if (passwordPtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(passwordPtr);
                }

                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(valuePtr);
                }
            }
        }
    }
}
