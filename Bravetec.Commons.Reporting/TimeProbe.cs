namespace Bravetec.Commons.Reporting
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Sonde de mesure de temps
    /// </summary>
    public class TimeProbe
    {
        /// <summary>
        /// The no-argument constructor leaves values null, so End must check history before adding
        /// to the list.
        /// </summary>
        private bool history;
        private DateTime start;
        /// <summary>
        /// Stays 0 until the first End call; Average then gives 0/0, which is NaN for doubles and
        /// does not throw.
        /// </summary>
        private int measuresCount;
        private double total;
        private List<double> values;

        /// <summary>
        /// Mesure le temps moyen sans garder l'historique des durées
        /// </summary>
        public TimeProbe()
        {
            this.history = false;
        }

        /// <summary>
        /// Option pour garder l'historique de chaque durée.
        /// </summary>
        /// <param name="keepHistory">Mettre vrai si l'on souhaite une analyse en détail</param>
        public TimeProbe(bool keepHistory)
        {
            this.history = keepHistory;
            if(keepHistory)
            {
                this.values = new List<double>();
            }
        }

        /// <summary>
        /// Durée totale du processus 
        /// </summary>
        public double Total
        {
            get
            {
               return this.total;
            }
        }

        /// <summary>
        /// Temps moyen des opérations
        /// </summary>
        public double Average
        {
            get
            {
                // Example: three End calls lasting 10, 20 and 30 ms give total 60 and Average 20.
                return this.total/this.measuresCount;
            }
        }

        /// <summary>
        /// Initaliser l'horloge de la sonde(début du calcul à mesurer)
        /// </summary>
        public void Start()
        {
            // DateTime.Now is wall-clock time, so a clock change during a measure affects its
            // duration; its resolution is coarser than a millisecond.
            this.start = DateTime.Now;
        }

        /// <summary>
        /// Fin de l'opération à mesuerer.
        /// </summary>
        public void End()
        {
            // Calling End without Start measures from DateTime.MinValue and gives a very large
            // duration.
            TimeSpan temp = DateTime.Now - start;
            // Each End counts as one measure, even if Start was not called again, so repeated Ends
            // all measure from the same start.
            this.measuresCount++;
            this.total += temp.TotalMilliseconds;
            if(this.history)
            {
                this.values.Add(temp.TotalMilliseconds);
            }      
        }

        /// <summary>
        /// Durée totale du processus 
        /// </summary>
        /// <param name="decimals">Nombre de chiffre après la virgule</param>
        public double GetTotal(int decimals)
        {
            // Math.Round uses banker's rounding by default: 2.5 with 0 decimals gives 2.
            return Math.Round(this.total,decimals);
        }

        /// <summary>
        /// Temps moyen des opérations
        /// </summary>
        /// <param name="decimals">Nombre de chiffre après la virgule</param>
        public double GetAverage(int decimals)
        {
            return Math.Round(this.Average,decimals);
        }
    }
}
