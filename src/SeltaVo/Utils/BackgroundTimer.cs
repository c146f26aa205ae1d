/*
 * Keeps a shared per-id running total of seconds spent in the background, reached through the
 * static Instance. Callers start an id at zero, report each background interval so it is added to
 * every tracked id, read an id's total, and end tracking by removing it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
namespace SeltaVo.Utils
{
    public class BackgroundTimer
    {
        public static BackgroundTimer Instance
        {
            get
            {
                return _backgroundTimer;
            }

        }
        
        private static readonly BackgroundTimer _backgroundTimer = new BackgroundTimer(); 
        private Dictionary<string, double> totalSecondsInBackground = new Dictionary<string, double>();
        public BackgroundTimer()
        {
        }

        public double GetTotalSecondsInBackground(string id)
        {
            double totalSecs = 0;
            // TryGetValue leaves totalSecs at 0 for an untracked id, so such ids read as zero
            // seconds.
            totalSecondsInBackground.TryGetValue(id, out totalSecs);
            return totalSecs;
        }

        public void UpdateTotalSecondsInBackground(double secondsInBackground)
        {
            try{
                // Iterating a copied key list means the loop is not enumerating the dictionary it
                // writes to; with ids "a" and "b" tracked, passing 5 adds 5 to both.
                foreach (string id in totalSecondsInBackground.Keys.ToList())
                {
                    totalSecondsInBackground[id] += secondsInBackground;
                }
            }catch(Exception e){
                Service.ActivityLog.updateActionLog (string.Format ("UpdateTotalSecondsInBackground Exception {0}",e.Message), null, null, Service.ActivityLog.logid.Undefined);
            }

        }

        public void EndCalculateTotalSecondsInBackground(string id)
        {
            totalSecondsInBackground.Remove(id);
        }

        public void StartCalculateTotalSecondsInBackground(string id)
        {
            // Starting an id that is already tracked resets its total to zero.
            totalSecondsInBackground[id] = 0;
        }

        public void Clear()
        {
            totalSecondsInBackground.Clear();   
        }
    }
}
