using System;
using System.Windows.Forms;
using RobotOM;

namespace Mergingbars
{
    /// <summary>
    /// Holds the one Robot application that the form attaches to.
    /// </summary>
    public static class RobotClass
    {
        public static RobotApplication Robot;
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
