/*
 * Starts the WinForms application. With a first argument containing 'r', it opens the content
 * generation form with a routes file, a bounds JSON file and a comma-split corner list; otherwise
 * it opens the main form. Exceptions escaping the form loop are shown to the user and logged.
 */
using System;
using System.Windows.Forms;

namespace Bravetec.TilesProcessor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            
            /* 
             *  RUN PARAMATERS      -r [routes filepath] [Bounds Json filepath] [topleft,bottomright corners]
             */
            Application.EnableVisualStyles();
            // Must run before any window is created, so it stays ahead of Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);

            bool launchContentGeneration = false;
            string routesFilepath = null, geoImageBoundsPath = null;
            string[] topleftbottomright = null;
            if (args.Length > 0)
            {
                // A first argument without a leading dash ends the program with a console message.
                // One with a dash but no 'r' falls through to the main form.
                if(!args[0].StartsWith("-"))
                {
                    Console.WriteLine("Arguments should start by -.");
                    return;
                }
                // Any flag containing r, such as -r or -xr, selects content generation, which then
                // needs three more arguments.
                if (args[0].Contains("r"))
                {
                    launchContentGeneration = true;
                    if (args.Length < 4)
                    {
                        Console.WriteLine("Not enougth arguments for content generation (-r)");
                        return;
                    }
                    routesFilepath = args[1];
                    geoImageBoundsPath = args[2];
                    // Corners stay raw strings: "1,2,3,4" becomes four elements, with no parsing
                    // or count check here.
                    topleftbottomright = args[3].Split(',');
                }
            }

            try
            {
                if (launchContentGeneration)
                {
                    Application.Run(new FormCartoContentGeneration(routesFilepath, geoImageBoundsPath, topleftbottomright));
                }
                else
                {
                    Application.Run(new FormMain());
                }
            }
            catch(Exception e)
            {
                // Shows only the exception type to the user and writes the full exception to the
                // log.
                MessageBox.Show("Uncaught exception [" + e.GetType().FullName + "]. Check logs !", "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Bravetec.Commons.Reporting.BasicLog.LogException(e, "TilesProcessor Main");
            }
        }
    }
}
