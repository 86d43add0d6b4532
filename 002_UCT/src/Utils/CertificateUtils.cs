/*
 * Asks the user whether to go on when the configuration reports a hostname mismatch.
 * ValidateCertificate resets UnsecureConnection, stores the warning text in static fields, then
 * calls DisplayWarningWindow, which shows a modal CertWarning and sets the flag only if the user
 * accepts.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using UCT.Forms;

namespace UCT.Utils
{
    public static class CertificateUtils
    {
        public static string header;
        public static string description;
        /// <summary>
        /// True only after the user answers Yes to the warning, and reset to false on every
        /// ValidateCertificate call.
        /// </summary>
        public static bool UnsecureConnection;
        public static X509Certificate2 ServerCert;

        // Checks whether the certificate was issued to a different address.
        // If so, open a window allowing user to proceed.
        public static bool ValidateCertificate()
        {
            //Identify if certificate verification failed
            UnsecureConnection = false;
            // With no mismatch, the method returns true without showing any dialog.
            if (Configuration.HostNameMismatch)
            {
                header = "Hostname Mismatch";          
                description = "Mismatched Address.\nThe certificate you are using to connect is issued to a different address.";
                // description must be set before this call, because the warning form is built from
                // it.
                if (DisplayWarningWindow())
                {
                    return true;
                }
                return false;
            }
            return true;

        }


        /// <summary>
        /// Displays a warning window 
        /// </summary>
        private static bool DisplayWarningWindow()
        {
            bool userSelectedOk;
            using (var warnForm = new CertWarning(description))
            {
                // Only DialogResult.Yes counts as acceptance; closing the window or any other
                // result returns false.
                var result = warnForm.ShowDialog();
                if (result == DialogResult.Yes)
                {
                    userSelectedOk = true;
                    UnsecureConnection = true;
                }
                else
                {
                    userSelectedOk = false;
                }
            }

            return userSelectedOk;
        }

    }
}
