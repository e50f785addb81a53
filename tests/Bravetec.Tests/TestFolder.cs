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
}
