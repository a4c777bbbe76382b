/*
 * Starts the demo form on an STA thread and runs its message loop.
 */
using System;
using System.Windows.Forms;

namespace MiraTro
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Augusta_Simple_Demo());
        }
    }
}
