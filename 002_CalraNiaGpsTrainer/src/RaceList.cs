/*
 * Holds races and answers two queries: the shortest elapsed time among them, and the lookup of one
 * race by elapsed time or by id. Each lookup builds a throwaway probe race that carries only the
 * key. It then runs List.BinarySearch with a nested comparer, so the list must already be sorted
 * by that same key for the result to be meaningful.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using GeoFramework;

namespace CalraNia.GpsTrainer
{
    public class RaceList : List<Race>
    {
        public RaceList() : base()
        {
        }

        /// <summary>
        /// Scans every race; an empty list yields zero rather than TimeSpan.MaxValue.
        /// </summary>
        public TimeSpan BestTime
        {
            get
            {
                TimeSpan bestTime = TimeSpan.MaxValue;
                foreach(Race r in this)
                {
                    if (r.ElapsedTime < bestTime)
                        bestTime = r.ElapsedTime;
                }
                if (bestTime == TimeSpan.MaxValue)
                    bestTime = new TimeSpan(0);                    
                return bestTime;
            }
        }

        /// <summary>
        /// The probe starts now and finishes ts later. Returns null when no race matches exactly.
        /// </summary>
        public Race Find(TimeSpan ts)
        {
            Race r = new Race(new Course());
            r.StartTime = DateTime.Now;
            r.FinishTime = r.StartTime.Add(ts);
            int i = BinarySearch(r, new TimeComparer());

            if (i>=0)
                return this[i];
            else
                return null;
        }

        public Race Find(Guid raceId)
        {
            // An empty id returns null without searching.
            if (raceId == Guid.Empty)
                return null;

            Race r = new Race(new Course());
            r.RaceId = raceId;
            
            int i = BinarySearch(r, new RaceIdComparer());
        
            if (i>=0)
                return this[i];
            else
                return null;
        }

       
        internal class TimeComparer : IComparer<Race>
        {
            #region IComparer<Race> Members

            /// <summary>
            /// Null sorts before everything. When both are null, x is checked first and -1 is
            /// returned.
            /// </summary>
            public int Compare(Race x, Race y)
            {
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;
                else
                    return x.ElapsedTime.CompareTo(y.ElapsedTime);
            }

            #endregion
        }


        private class RaceIdComparer : IComparer<Race>
        {
            #region IComparer<Race> Members

            /// <summary>
            /// Same null ordering as TimeComparer, keyed on RaceId.
            /// </summary>
            public int Compare(Race r1, Race r2)
            {
                if (r1 == null)
                    return -1;
                if (r2 == null)
                    return 1;
                else
                    return r1.RaceId.CompareTo(r2.RaceId);
            }

            #endregion
        }
    }
}
