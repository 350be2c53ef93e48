/*
 * Times one labelled section at a time through a shared static stopwatch. StartWatch stops and
 * logs any running measurement before it starts a new one. Stopwatch logs the elapsed seconds in
 * red, then clears the stopwatch, so calling it again does nothing.
 */
using System.Diagnostics;
using UnityEngine;

namespace FileExtension
{
    public class PerformanceTools
    {
        static Stopwatch stopwatch;
        static string text;
        
        public static void StartWatch(string text)
        {
            if (stopwatch != null && stopwatch.IsRunning)
            {
                Stopwatch();
            }

            PerformanceTools.text = text;
            stopwatch = System.Diagnostics.Stopwatch.StartNew();
        }

        public static void Stopwatch()
        {
            if (stopwatch != null)
            {
                stopwatch.Stop();

                UnityEngine.Debug.Log($"<color=red>{text}: {stopwatch.Elapsed.TotalSeconds}</color>");

                stopwatch = null;
            }
        }
    }
}
