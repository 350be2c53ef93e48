/*
 * Test component that, from Start, loads an OBJ file from a fixed local path in an endless loop,
 * timing each load with PerformanceTools and waiting one second between rounds.
 */
using System;
using Dummiesman;
using FileExtension;
using UnityEngine;

namespace Wow.Common
{
    public class TestLoadObj : MonoBehaviour
    {
        private OBJLoaderAsync oBJLoaderAsync;
        private Func<float> onGet;
        
        private void Start()
        {
             Load();
        }

        private async void Load()
        {
            while (true)
            {
                string dataSourcePath = @"G:\WorkingProjects\SelteVel\flandria.obj";
                PerformanceTools.StartWatch("Load model");
                // A new loader is created for every round.
                oBJLoaderAsync = new OBJLoaderAsync();
                await oBJLoaderAsync.LoadAsync(dataSourcePath);
                PerformanceTools.Stopwatch();
                await Awaiters.Seconds(1);
            }
        }
    }
}
