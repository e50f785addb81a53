using System;
using Bravetec.Commons.Reporting;
using System.Windows.Forms;

namespace Bravetec.PriveBex.Data
{
    /// <summary>
    /// Messages configuration of a route, for now only if the message shall be skipped before they arrive at the configured stop number (Bug 9701)
    /// </summary>
    struct MessageData
    {
        /// <summary>
        /// Start and End are stop numbers bounding where the message applies.
        /// </summary>
        public int Start, End;
        public string Text;
    }

    /// <summary>
    /// Route configuration
    /// </summary>
    struct RouteData
    {
        public string LineNumber;
        public string StopsListId;
        public string Way;
        /// <summary>
        /// Times here are ints. Their unit comes from the route configuration, not from this
        /// struct.
        /// </summary>
        public int MeanTimeBetweenStops;
        public int MeanTimeArrivingAtStop;
        public int MeanTimeAtStop;
        public int HLPTimeBefore;
        public int HLPTimeAfter;
        public DateTime Start;
        public int MessagesCount;


        /// <summary>
        /// Bug 9700: latest position information used for calculating forecasts at stops
        /// </summary>
        public int DeviationLagInformation;
    }

    /// <summary>
    /// Values are stored in the order they appear in the stop CSV status column; Normal is 0, so a
    /// default StopStatus is Normal.
    /// </summary>
    enum StopStatus { Normal = 0, PlannedDeviation, ManualDeviation, Transfer };

    /// <summary>
    /// CSV data for each stop, arranged by columns:
    /// Number(stop number as a string), Name, TimeToNext, TimeArrivingAtStop, TimeAtStop, Distance to Next, NumTD, Status (Normal, PlannedDeviation, ManualDeviation, Transfer) (bug 9698)
    /// </summary>
    struct StopData
    {
        public string Number, Name;
        public int TimeToNext, TimeArrivingAtStop, TimeAtStop, DistanceToNext;
        public string NumTD;
        public StopStatus Status;
    }

}
