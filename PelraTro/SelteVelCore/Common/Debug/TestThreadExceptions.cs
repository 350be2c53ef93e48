/*
 * Debug component that, on start, reads the device identifier and the system language inside the
 * delegate passed to ThreadHelper.StartThread, and logs and rethrows any exception raised there.
 */
using PelraTro.SelteVelCore.Sdk.Tools;
using UnityEngine;

namespace PelraTro.SelteVelCore.Common.Debug
{
    public class TestThreadExceptions : MonoBehaviour
    {
        void Start()
        {
            Run();
        }

        private async void Run()
        {
            await ThreadHelper.StartThread(() =>
            {
                
                try
                {
                    string tempSystemInfo1 = SystemInfo.deviceUniqueIdentifier;
                    SystemLanguage tempSystemInfo2 = Application.systemLanguage;
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    // Rethrown after logging so the failure also reaches the awaiting Run method.
                    throw;
                }
            });
        }


        void Update()
        {

        }
    }
}
