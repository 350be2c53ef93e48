/*
 * Keeps projects in memory, keyed by project id, and builds each entry from a ProjectDto. Adding a
 * project with an id already held replaces the older entry. Lookups other than by id scan every
 * project. SaveToDisc writes the DTOs to a protobuf file, and RemoveAll clears memory and can also
 * delete the saved data. Permissions attach only to projects already added, so AddProject or
 * AddProjects must run before SetPermissions.
 */
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.API.Data;
using FileExtension.sdk.Tools;
using Newtonsoft.Json;
using Ru.Seltevel.Data.V2;
using UnityEngine;

#nullable enable
namespace PelraTro.SelteVelCore.Api2
{
    public class ProjectsCollection
    {
        /// <summary>
        /// Newtonsoft serializes this private field because of JsonProperty, and the id key allows
        /// at most one project per id.
        /// </summary>
        [JsonProperty] private Dictionary<int, ProjectData> projects = new();

        public List<ProjectData> GetProjectsCityId(int cityId)
        {
            var result = new List<ProjectData>();
            if (projects != null)
            {
                foreach (var project in projects.Values)
                {
                    // A project is included when any of its CityIds equals cityId, and results
                    // follow dictionary enumeration order.
                    if (project.ProjectDto.CityIds.Contains(cityId))
                    {
                        result.Add(project);
                    }
                }
            }

            return result;
        }

        public void AddProjects(IEnumerable<ProjectDto> projects)
        {
            if (projects == null) return;
            foreach (var projectDto in projects)
            {
                AddProject(projectDto);
            }
        }

        public void AddProject(ProjectDto projectDto)
        {
            try
            {
                // Assigning through the indexer overwrites. If id 5 is added twice, only the
                // second DTO remains.
                projects[projectDto.Id] = new ProjectData(projectDto, null);
            }
            catch (System.Exception e)
            {
                // The exception is logged rather than rethrown, so AddProjects goes on with the
                // remaining DTOs.
                Debug.LogError($"{e.Message} - {projectDto.Id}");
            }
        }

        public IEnumerable<ProjectData> GetProjects()
        {
            // This returns the dictionary's live value collection, so adding or removing projects
            // while a caller enumerates it throws InvalidOperationException.
            return projects.Values;
        }


        public void RemoveAll(bool deleteFromDisk = true)
        {
            projects.Clear();
            if (deleteFromDisk)
            {
                ProjectsCollectionSaveLoadTools.DeleteFromDisk();
            }
        }

        public void SaveToDisc()
        {
            var result = new ProjectDtoList();
            // The saved list order follows dictionary enumeration.
            result.Values.AddRange(projects.Select(x => x.Value.ProjectDto));
            API.DeserializerFileUtils.SaveObjectToFileGoogleProto(Paths.projectsFullPath, result);
        }

        public ProjectData? GetProjectById(int id)
        {
            if (projects.TryGetValue(id, out var value))
            {
                return value;
            }

            return null;
        }

        public ProjectData? GetProjectByProductId(int productId)
        {
            if (projects != null)
                foreach (var keyValuePair in projects)
                {
                    // If several projects contain the product, the first one met in enumeration
                    // order is returned.
                    if (keyValuePair.Value.IsContentProduct(productId)) return keyValuePair.Value;
                }

            return null;
        }

        public void RemoveProductById(int id)
        {
            if (projects != null)
            {
                // The loop runs over a snapshot array and calls RemoveProductById on every
                // project, not only the first project that holds the product.
                foreach (var project in projects.Values.ToArray())
                {
                    project.RemoveProductById(id);
                }
            }
        }

        public void SetPermissions(IEnumerable<ProjectPermissionsDto> arrayPermissions)
        {
            if (arrayPermissions != null)
            {
                foreach (var projectPermissionsDto in arrayPermissions)
                {
                    // Permission entries whose ProjectId has no loaded project are silently
                    // dropped.
                    if (projects.TryGetValue(projectPermissionsDto.ProjectId, out var p))
                    {
                        p.SetPermission(projectPermissionsDto.Permissions.ToArray());
                        p.AddPermission(projectPermissionsDto.Roles.ToArray());
                    }
                }
            }
        }

        public IReadOnlyCollection<ProjectDto> GetProjectsDto()
        {
            // ToArray copies the DTO references, so later changes to the dictionary do not affect
            // the returned collection.
            return projects.Values.Select(x => x.ProjectDto).ToArray();
        }
    }
}
