/*
 * Wraps a project record from the server, building a set of product ids, an attribute lookup and
 * texture storages for the project image and an export image when constructed. Later queries on
 * products, attributes and permissions read that cached state. RemoveProductById keeps the id set
 * and the record's own product list in step. A static helper picks a logo texture for a project by
 * trying named attachments in a fixed priority order, then falls back to the project image and
 * passes the result through a 128 by 128 resize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Data.Entry;
using Newtonsoft.Json;
using Ru.Seltevel.Data.V2;
using Session;
using UnityEngine;
using UnityEngine.UI;
using Windows.DescriptionWindow;

namespace PelraTro.SelteVelCore.Api2
{
    public class ProjectData
    {
        [JsonProperty]
        public ProjectDto ProjectDto { get; }
        [JsonIgnore]
        public int Id => ProjectDto.Id;
        /// <summary>
        /// Filled from ProjectDto.Products in the constructor; AddProduct adds only to this set and
        /// leaves the record's list unchanged.
        /// </summary>
        public HashSet<int> Products { get; }
        [JsonIgnore]
        public string Name => ProjectDto.Name;
        [JsonIgnore]
        public bool Disabled => ProjectDto.Disabled;
        private ImagesProjectLoadTasks _imagesProjectLoadTasks = new ImagesProjectLoadTasks();
        [JsonProperty]
        public PermissionsList PermissionsList { get; } = new PermissionsList();

        /// <summary>
        /// Copied from projectDto.Attributes; stays null when the record has no attributes.
        /// </summary>
        private readonly Dictionary<string, string> _attributes;
        private readonly TextureStorage _projectImage;
        private readonly TextureStorage _exportProjectImage;

        public ProjectData(ProjectDto projectDto, ICollection<string> permissions = null)
        {
            ProjectDto = projectDto;
            Products = new HashSet<int>();
            
            if (projectDto.Image != null)
                _projectImage = LoadImageUtil.CreateTextureStorageFromUrl(projectDto.Image.Url, "projects");
            
            if (projectDto.Attachments != null)
            {
                // Every attachment whose url contains "project" replaces the previous storage, so
                // with several matches the last one is kept.
                foreach(var image in projectDto.Attachments)
                    if (image.Url.Contains("project"))
                        _exportProjectImage = LoadImageUtil.CreateTextureStorageFromUrl(image.Url, "projects");
            }

            if (projectDto.Attributes != null)
            {
                _attributes = projectDto.Attributes.ToDictionary(pair => pair.Key, pair => pair.Value);
            }
        
            // Routed through AddProduct, so duplicate product ids in the record collapse into one
            // set entry.
            foreach (var product in projectDto?.Products)
                AddProduct(product);

            // With null permissions, PermissionsList stays as freshly constructed.
            SetPermission(permissions);
        }

        public UniRx.Async.UniTask<TextureStorage> GetLoadingTask(string url)
        {
            return _imagesProjectLoadTasks.GetTaskLoadTexture(url);
        }

        public void ClearTasks()
        {
            _imagesProjectLoadTasks.CleatAll();
        }

        public void AddProduct(ProductIdDto productIdDto)
        {
            Products.Add(productIdDto.ProductId);
        }
        
        public bool IsContentProduct(int? productId)
        {
            // A null id never counts as part of the project.
            if (!productId.HasValue)
                return false;
            return Products.Contains(productId.Value);
        }

        public void RemoveProductById(int id)
        {
            // The record's list is searched only when the id was in the set.
            if (Products.Remove(id))
            {
                foreach (var product in ProjectDto.Products)
                {
                    if (product.ProductId == id)
                    {
                        ProjectDto.Products.Remove(product);
                        // Only the first record entry with this id is removed, and the loop stops
                        // right after the removal so the changed collection is not enumerated
                        // again.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get the project creation date
        /// </summary>
        public DateTime GetProjectDate()
        {
            return ProjectDto.CreatedAt.ToDateTime();
        }

        public bool IsSofaProject()
        {
            // False when the Type attribute is absent as well as when it holds another value.
            return TryGetAttribute(ProjectAttributesKeys.Type, out var result) && result == ProjectAttributesValues.Sofas;
        }
        
        public bool IsFabricProject()
        {
            return TryGetAttribute(ProjectAttributesKeys.Type, out var result) && result == ProjectAttributesValues.Fabrics;
        }

        public bool IsShowAllFabrics()
        {
            // Only the exact string "1" counts as true.
            return TryGetAttribute(ProjectAttributesKeys.ShowAllFabricsBool, out var value) && value.Equals("1");
        }

        /// <summary>
        /// Gets the boolean value of an attribute that is stored in project data
        /// </summary>
        /// <param name="key">Name of attribute</param>
        /// <param name="value">Value of attribute</param>
        public bool TryGetAttributeBool(string key, out bool value)
        {
            if (_attributes.TryGetValue(key, out var stringValue))
            {
                // A present key yields true even for values like "0" or "true"; those give value
                // false, since only "1" maps to true.
                value = stringValue == "1";
                return true;
            }

            value = false;
            return false;
        }

        public bool TryGetAttribute(string key, out string value)
        {
            return _attributes.TryGetValue(key, out value);
        }

        public bool ContentAttribute(string key)
        {
            return _attributes.ContainsKey(key);
        }

        public void SetPermission(ICollection<string> permissions)
        {
            if(permissions != null)
                PermissionsList.SetPermissions(permissions);
        }
        
        public void AddPermission(ICollection<string> permissions)
        {
            if (permissions != null)
                PermissionsList.AddPermissions(permissions);
        }

        public async Task<Sprite> LoadProjectSprite()
        {
            // _projectImage is null when the record had no Image.
            return await LoadImageUtil.LoadImageAsync(_projectImage);
        }

        public async Task<Texture2D> LoadTextureExport()
        {
            if (_exportProjectImage != null)
            {
                Texture2D texture = null;
                // The texture stays null if the storage never invokes the callback.
                await _exportProjectImage.LoadTexture((texture2D => { texture = texture2D; }));
                return texture;
            }
            return null;
        }
    }

    public class ProjectUtils
    {
        public static async Task<Texture2D> GetTextureSofaProject(SofaEntry sofa)
        {
            // Finds the project that lists the sofa's product id in the session's project
            // collection.
            return await GetTextureSofaProject(SessionInfo.ProjectsCollection.GetProjectByProductId(sofa.productId));
        }

        public static async Task<Texture2D> GetTextureSofaProject(ProjectData project)
        {
            Texture2D logoTexture = null;
            
            if (project != null)
            {
                // The array order is the priority: the first name that yields a usable texture
                // wins.
                string[] imagesNames = new[] { ImagesNames.OrderLogoExportImage,ImagesNames.LogoImage, ImagesNames.AndroidImage, ImagesNames.IosImage };

                foreach (var imageName in imagesNames)
                {
                    logoTexture = await GetAttachmentsImage(imageName, project.ProjectDto);

                    if (logoTexture != null)
                    {
                        // A texture 8 pixels or smaller in either dimension is discarded, for
                        // example a 64 by 8 image, and the next name is tried.
                        if (logoTexture.width > 8 && logoTexture.height > 8)
                            break;

                        logoTexture = null;
                    }
                }

                // Reached when no attachment name produced a usable texture, so the project's main
                // image is used instead.
                if (logoTexture == null)
                {
                    var loadedProjectImage = await project.LoadProjectSprite();
                    if (loadedProjectImage != null)
                        logoTexture = loadedProjectImage.texture;
                }
            }

            if (logoTexture != null)
                logoTexture = TexturesUtilities.ResizeTextureIfNeed(logoTexture, 128, 128);

            return logoTexture;
        }

        private static async Task<Texture2D> GetAttachmentsImage(string name, ProjectDto project)
        {
            Texture2D texture = null;
            
            foreach (var attachment in project.Attachments)
            {
                // Case-insensitive substring match, so any attachment whose name contains the
                // requested name is a candidate.
                if (!attachment.Name.ToLower().Contains(name.ToLower())) 
                    continue;
                
                await LoadImageUtil
                    .CreateTextureStorageFromUrl(attachment.Url, "projects")
                    .LoadTexture(texture2D => { texture = texture2D; });

                // The first matching attachment that loads to a non-null texture is returned;
                // failed loads move on to the next match.
                if (texture != null)
                    return texture;
            }

            return texture;
        }
    }
}
