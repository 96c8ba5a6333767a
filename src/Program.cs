using System;
using System.Windows.Forms;

namespace NortaLio
{
    internal static class Program
    {
        // Exit code 0: the terms are accepted and the program may go on; 1: declined, the program ends.
        [STAThread]
        internal static int Main()
        {
            if (TermsForm.AlreadyAccepted()) return 0;
            using (var terms = new TermsForm())
            {
                // Any dialog result other than OK, including closing the window, counts as
                // declining.
                return terms.ShowDialog() == DialogResult.OK ? 0 : 1;
            }
        }
    }
}
