/*
 * Small wrappers over UniTask: a delay given in seconds and a one-frame yield.
 */
using UniRx.Async;

namespace PelraTro.SelteVelCore
{
    public static class UniTaskExtensions
    {
        public static UniTask DelaySeconds(
            float     secondsDelay, 
            bool      ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Seconds become whole milliseconds by truncation, e.g. 1.5 gives 1500 and 0.0009
            // gives 0.
            int pollingDelayTime = (int)(secondsDelay * 1000f);
            return UniTask.Delay(pollingDelayTime, ignoreTimeScale, delayTiming, cancellationToken);
        }

        public static YieldAwaitable WaitForUpdate()
        {
            return UniTask.Yield();
        }
    }
}
