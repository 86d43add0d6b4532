using System.Windows.Forms;

namespace AMT_SW_GUI
{
    /// <summary>
    /// The message boxes the program shows.
    /// </summary>
    public static class MessageManager
    {
        public static void ShowErrorMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowInformationMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Gives true only when the user clicks Yes; No or any other dialog result gives false.
        /// </summary>
        public static bool ShowQuestion(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
