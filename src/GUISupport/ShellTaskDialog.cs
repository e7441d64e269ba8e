using System.Windows.Forms;
using ValleTia.InstructionTemplates;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Shows information and error messages to the user in a message box.
    /// </summary>
    public static class ShellTaskDialog
    {
        public static void ShowInfoMessage(string message)
        {
            MessageBox.Show(message, InstructionTemplateStrings.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowErrorMessage(string message)
        {
            MessageBox.Show(message, InstructionTemplateStrings.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
