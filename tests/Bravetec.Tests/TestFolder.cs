using System;
using System.IO;
using System.Windows.Forms;

namespace Bravetec.Tests
{
    /// <summary>
    /// A new empty folder under the temp folder for one test.
    /// </summary>
    static class TestFolder
    {
        public static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bravetec-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Lets the message loop run until the condition holds, or fails after the timeout.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Condition not met in " + seconds + " s");
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }

    static class ProgramOutput
    {
        /// <summary>
        /// Runs the Main of the program's assembly and returns what it printed.
        /// </summary>
        public static string Run(System.Reflection.Assembly program, params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                program.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Replace("\r\n", "\n");
        }
    }
}
