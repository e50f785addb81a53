namespace Bravetec.Commons.Reporting
{
    using System;
    using System.IO;

    /// <summary>
    /// Log basique pour les appels en erreurs dans le code
    /// </summary>
    public class BasicLog
    {
        /// <summary>
        /// Log l'exception dans un fichier txt
        /// </summary>
        /// <param name="e">Exception à logger</param>
        /// <param name="Context">Contexte ayant abouti à l'exception</param>
        public static void LogException(Exception e,string Context)
        {
            // The path is relative, so the file is created in the current working directory.
            // AppendText creates it if missing and throws if it cannot be opened.
            using (StreamWriter w = File.AppendText("log.txt")) 
            {
                w.WriteLine("**************************************");
                // The timestamp uses the current culture's format, so the layout of the file
                // depends on the machine's settings.
                w.WriteLine(DateTime.Now);
                w.WriteLine(Context);
                w.WriteLine(e.GetType().FullName);
                w.WriteLine(e.Message);
                // StackTrace is null for an exception that was never thrown; WriteLine then writes
                // an empty line.
                w.WriteLine(e.StackTrace);
            }
        }
    }
}
