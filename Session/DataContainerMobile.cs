/*
 * Saves the per-project last-update map to a fixed file path and reads it back. Both directions go
 * through the thread-based async file helpers.
 */
using System.Collections.Generic;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Api2;
using UniRx.Async;

namespace Session
{
    public static class DataContainerMobile
    {
        public static async UniTask SaveAllDataToDisc()
        {
            await DeserializerFileUtils.SaveObjectToFileThreadAsync(Paths.lastUpdateDataFileProductFullPath, LastUpdateProjects);
        }

        public static async UniTask ReadAllDataFromDisk()
        {
            LastUpdateProjects = await DeserializerFileUtils.LoadObjectFromThreadAsync<Dictionary<int,LastModifiedDateTime>>(Paths.lastUpdateDataFileProductFullPath);
            // If the file yields null, an empty dictionary takes its place, so callers can index
            // into LastUpdateProjects right after reading.
            if (LastUpdateProjects == null)
            {
                LastUpdateProjects = new Dictionary<int, LastModifiedDateTime>();
            }
        }

        public static Dictionary<int,LastModifiedDateTime> LastUpdateProjects = new Dictionary<int, LastModifiedDateTime>();
    }

    public class LastUpdateProjects : VirtualDictionary<int, Ru.Seltevel.Data.V2.ResourceChangesDto>
    {
        public LastUpdateProjects(string fileJsonName)
        {
        }
    }
}
