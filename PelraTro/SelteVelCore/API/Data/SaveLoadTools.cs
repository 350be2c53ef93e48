/*
 * Binds UserData and ProjectsCollection persistence to their files. Each path is read from Paths
 * once, when the base class creates its single static handle of that type.
 */
using PelraTro.SelteVelCore.Api2;
using UnityEngine;

namespace PelraTro.SelteVelCore.API.Data
{
    public class UserDataSaveLoadTools : SaveSerializationDataBase<UserData, UserDataSaveLoadTools>
    {
        protected override string fullFileNameSerialize { get; } = Paths.userDataFullPath;
    }
    
    public class ProjectsCollectionSaveLoadTools : SaveSerializationDataBase<ProjectsCollection, ProjectsCollectionSaveLoadTools>
    {
        protected override string fullFileNameSerialize { get; } = Paths.projectsFullPath;
    }
}
