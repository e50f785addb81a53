/*
 * Parses route lines of the form "routeId:stops" into Route objects. Extract splits off the id and
 * collects the non-empty stop ids from a list separated by ';' or ','. It then hands both to the
 * constructor, which derives the line id and the way from the dash-separated id.
 */
using System;
using System.Collections.Generic;

namespace Bravetec.TilesProcessor.Engine
{
    /*
     * Route informations. 
     */
    public class Route
    {
        /*
         * Route ID. (A321-1-R)
         */
        public readonly string RouteId;
        /*
         * Line ID. (A321)
         */
        public readonly string LineId;
        /*
         * Way (R)
         */
        public readonly string Way;
        public readonly List<string> Stops;
        /// <summary>
        /// Every constructor run overwrites this field. It is true only when the way part is
        /// exactly "R", so "r" or "A" give false.
        /// </summary>
        public readonly bool Outward = true;

        public Route(string routeId, List<string> stops)
        {
            this.RouteId = routeId;
            // Both splits need at least two dashes in routeId. With fewer, indexing [2] throws
            // IndexOutOfRangeException.
            this.LineId = routeId.Split('-')[0];
            this.Way = routeId.Split('-')[2];
            if (this.Way == "R")
            {
                this.Outward = true;
            }
            else
            {
                this.Outward = false;
            }
            this.Stops = stops;
        }

        public static Route Extract(string fileLine)
        {
            string[] datasArray = fileLine.Split(':');
            // The line must contain exactly one colon. A line with no colon or with extra colons
            // yields null rather than an exception.
            if(datasArray.Length != 2)
            {
                return null;
            }

            string routeId = datasArray[0];

            List<string> stops = new List<string>();
            string[] stopsArray = datasArray[1].Split(';', ',');
            foreach (string stop in stopsArray)
            {
                // A single "0" entry anywhere in the stop list rejects the whole line with null,
                // even when the other stops are present.
                if(stop == "0")
                {
                    return null;
                }
                // Empty entries from doubled or trailing separators, as in "a;;b;", are skipped.
                if (stop.Length > 0)
                {
                    stops.Add(stop);
                }
            }

            Route route = new Route(routeId, stops);
            return route;
        }
    }
}
