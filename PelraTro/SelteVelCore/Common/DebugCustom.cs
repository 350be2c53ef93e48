/*
 * Forwards exceptions to Unity's Debug.LogException so they appear in the console.
 */
using System;

namespace PelraTro.SelteVelCore.Common
{
    public static class DebugCustom
    {
        public static void LogException(Exception exception)
        {
            UnityEngine.Debug.LogException(exception);
        }
    }
}
