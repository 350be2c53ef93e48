using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelraTro.Tests
{
    /// <summary>The player's data folder of the test run, as the host would set it before the app starts.</summary>
    internal static class TestEnvironment
    {
        public static string DataRoot { get; } = Path.Combine(Path.GetTempPath(), "pelratro-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Initialize()
        {
            UnityEngine.Application.DataRoot = DataRoot;
        }
    }
}
