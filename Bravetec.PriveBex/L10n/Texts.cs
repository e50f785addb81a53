/*
 * Fixed English strings for messages, position descriptions and control captions; where a text
 * holds "%s", the caller puts one value in place of that marker.
 */
namespace Bravetec.PriveBex.L10n
{
    /// <summary>
    /// Texts of the application; "%s" is replaced by the caller.
    /// </summary>
    internal static class Texts
    {
        public const string LINE_X_ = "Line %s: ";
        public const string EXTRACTION_OF_FILE_X = "Extraction of file [%s]...";
        /// <summary>
        /// These two have no marker and name the positions before and after the route.
        /// </summary>
        public const string HLP_START = "Out of service before the route";
        public const string HLP_END = "Out of service after the route";
        public const string AT_DEPARTURE_X = "At departure %s";
        public const string BEFORE_X = "Before %s";
        public const string APPROACHING_X = "Approaching %s";
        public const string AT_X = "At %s";
        public const string BEFORE_TERMINUS_X = "Before terminus %s";
        public const string ARRIVING_AT_TERMINUS_X = "Arriving at terminus %s";
        public const string AT_TERMINUS_X = "At terminus %s";
        /// <summary>
        /// From here the texts are captions: two buttons, three column headers and a window title.
        /// </summary>
        public const string buttonImport = "Import";
        public const string buttonQuit = "Quit";
        public const string columnHeaderFiles = "Files";
        public const string columnHeaderFrom = "From";
        public const string columnHeaderTo = "To";
        public const string formLogsPeriods = "Logs periods";
    }
}
