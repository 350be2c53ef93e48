/*
 * Parses a JSON array on a thread-pool thread and converts its elements to T in parallel.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UniRx.Async;

namespace PelraTro.SelteVelCore.Common.Lib
{
    public static class MultiThreadJsonListParserTool
    {
        public static async UniTask<T[]> ParsingTest<T>(string json)
        {
            await UniTask.SwitchToThreadPool();
            var items = JArray.Parse(json);
            var result = new T[items.Count];
            // Each element writes only to its own index, so the source order is kept.
            Parallel.For(0, items.Count, i => result[i] = items[i].ToObject<T>());
            return result;
        }
    }
}
