/*
 * Reads the device's unique identifier from Unity's SystemInfo after moving to the main thread, so
 * callers on any thread can use it.
 */
using UniRx.Async;
using UnityEngine;

namespace SDK.Tools
{
    public static class DeviceManager
    {
        public static async UniTask<string> GetDeviceIdFromMainThreadAsync()
        {
            await UniTask.SwitchToMainThread();
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
