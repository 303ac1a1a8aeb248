/*
 * Shows a Windows Forms message box, which blocks until the user closes it.
 */
using System.Windows.Forms;

namespace Velneto.RISr2.r2Common.Controls
{
    public static class MessageBoxCS
    {
        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
