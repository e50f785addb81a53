/*
 * Starts the main window, first preparing a simulation folder from the command line when asked.
 * The first argument holds flags after a leading "-", and the second is a path. With "f" a dataset
 * is generated from the given file, "t" selecting the modulo 7 variant. With "d" an existing
 * folder is used.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Bravetec.Commons.Reporting;
using Bravetec.PriveBex.Data;
using Bravetec.PriveBex.View;
using System.IO;

namespace Bravetec.PriveBex
{
    /// <summary>
    /// Classe de démarrage de l'application
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main méthode de l'application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            String initialSimulationFolder = null;

            // Flags are matched anywhere in the first argument, and "f" is checked before "d", so
            // "-fd log.txt" generates from a file. A first argument with neither flag opens the
            // window with no folder.
            if (args.Length > 0)
            {
                if (!args[0].StartsWith("-"))
                {
                    Console.WriteLine("Arguments should start by -.");
                    return;
                }
                if (args.Length == 1)
                {
                    Console.WriteLine("Not enough arguments.");
                    return;
                }
                if (args[0].Contains("f"))
                {
                    String filePath = args[1];
                    if (!File.Exists(filePath))
                    {
                        Console.WriteLine("No file [" + filePath + "]");
                        return;
                    }

                    bool isModulo7 = args[0].Contains("t");

                    try
                    {
                        SimulationGenerator simulationGenerator = new SimulationGenerator();
                        initialSimulationFolder = simulationGenerator.GenerateDataset(filePath, isModulo7);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error while generating simulation files: " + e.Message);
                        Console.WriteLine(e.StackTrace);
                        initialSimulationFolder = null;
                    }
                }
                else if (args[0].Contains("d"))
                {
                    String folder = args[1];
                    if (!Directory.Exists(folder))
                    {
                        Console.WriteLine("No directory [" + folder + "]");
                        return;
                    }
                    initialSimulationFolder = folder;

                }
            }


            try
            {
                Application.Run(new FormMain(initialSimulationFolder));
            }
            catch(Exception e)
            {
                MessageBox.Show("Uncaught exception [" + e.GetType().FullName  + "]. Check logs !", "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                BasicLog.LogException(e, "PriveBex Main");
            }
        }

    }
}
