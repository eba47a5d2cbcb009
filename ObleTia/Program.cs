/*
 * Starts the Windows Forms app, opening frmUpdateFW when any argument is given and frmObleTia
 * otherwise. An exception escaping Run is only shown in a message box before Main returns.
 */
using System;
using System.Windows.Forms;

namespace ObleTia
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                if (args.Length > 0)
                {
                    Application.Run(new frmUpdateFW());
                }
                else
                {
                    Application.Run(new frmObleTia());
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
