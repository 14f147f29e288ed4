using System;
using System.Windows.Forms;

namespace zalvoRio
{
    static class Program
    {
        /// <summary>
        /// The first argument is the dialog's mode: 0 user name (the default), 1 PIN, 2 invite code.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1(args.Length > 0 ? int.Parse(args[0]) : 0));
        }
    }
}
