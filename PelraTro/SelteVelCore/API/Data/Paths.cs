/*
 * Builds the full paths of the locally saved JSON files and the screenshot directory file by
 * joining fixed file names onto DataContainer.PathToConfigs().
 */
using System.IO;
using UnityEngine;

namespace PelraTro.SelteVelCore.API.Data
{
    public static class Paths
    {
        const string saveVersion = "V2";
        
        const string userDataJsonFileName = "user_data.json";
        const string projectsJsonFileName = "projects.json";
        const string productsJsonFileName = "products.json";
        const string permissionsProjectsJsonFileName = "permissions.json";

        static readonly string lastUpdateDataFileName = "lastUpdateData_V2.json";
        static readonly string lastUpdateDataFileProductName = "lastUpdateProjects_V2.json";

        /// <summary>
        /// Each property recomputes its path on every read, so it reflects what PathToConfigs
        /// returns at that moment rather than a cached value.
        /// </summary>
        public static string permissionsProjectsFullPath => Path.Combine(DataContainer.PathToConfigs(), permissionsProjectsJsonFileName);
        public static string projectsFullPath => Path.Combine(DataContainer.PathToConfigs(), projectsJsonFileName);
        public static string userDataFullPath => Path.Combine(DataContainer.PathToConfigs(), userDataJsonFileName);
        public static string productsFullPath => Path.Combine(DataContainer.PathToConfigs(), productsJsonFileName);
        public static string lastUpdateDataDataFullPath => Path.Combine(DataContainer.PathToConfigs(), lastUpdateDataFileName);
        public static string lastUpdateDataFileProductFullPath => Path.Combine(DataContainer.PathToConfigs(), lastUpdateDataFileProductName);
        public static string screenshotDirectoryFullPath => Path.Combine(DataContainer.PathToConfigs(), screenshotDirectoryName);
        /// <summary>
        /// Declared after its only user, which works because the property reads this field when
        /// called, by which time static initialisation has run.
        /// </summary>
        static string screenshotDirectoryName = "screenshotDirectory.txt";
    }
}
