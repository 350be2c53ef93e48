/*
 * Shows the session's projects as tiles. Opening the window hides the other windows, clears the
 * filters and the sofa, and unloads non-local fabric and collection assets. Tiles are created a
 * few per frame, and then their preview images load one at a time. The project-to-tile dictionary
 * is shared by building, image loading, filtering and deletion. When it is null, the tiles must be
 * rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Api2;
using Crosstales.FB;
using DefaultNamespace.Controllers;
using UnityEngine;
using UnityEngine.UI;
using PelraTro.SelteVelCore;

public class UiProjectsListWindow : UIListItemsWindow
{
    private Dictionary<ProjectData, UIItemTile> _projectsItems;

    public override void ShowWindow()
    {
        base.ShowWindow();
        
        Manager.HideWindow(UIWindow.ListSofas);
        Manager.HideWindow(UIWindow.CategoriesFilter);
        Manager.HideWindow(UIWindow.AdditionalMenu);
        Manager.HideWindow(UIWindow.ChangeProject);

        Manager.ShowWindow(UIWindow.MapWindow);

        Manager.ActionClearFilter();
        Manager.ShowUiElements(UiElementsEnum.SearchInput|UiElementsEnum.ButtonExit);
        Manager.HideButtonInfo();
        SofaController.HideSofa();
        _tileSample.Init(string.Empty, string.Empty, null, null);
        
        // Tiles are rebuilt when the export window flags sofas as stale or when none exist.
        // Otherwise, if disabledOnce is set, SpawnItemTiles skips building and only resumes
        // loading images for the existing tiles.
        if (UIExportWindow.IsNeedsToUpdateSofas || _projectsItems == null)
        {
            DeleteItemTiles();
            SpawnItemTiles();
            UIExportWindow.IsNeedsToUpdateSofas = false;
        }
        else if (disabledOnce)
        {
            disabledOnce = false;
            SpawnItemTiles();
        }

        Manager.SetStackWindows(new[] { UIWindow.ResetFilters });
        
        RemoveAllFabrics();

        Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
    }


    private void RemoveAllFabrics()
    {
        // Local fabrics are skipped, while the other fabrics and every collection are unloaded.
        // Unused assets are then released and a garbage collection is forced, so the memory is
        // freed.
        foreach (var fabric in DataContainer.Fabrics.Values)
        {
            if (fabric.IsLocalFabric) 
                continue;
            
            fabric.UnloadUnsafe();
        }
        foreach (var collectionEntry in DataContainer.Collections.Values)
        {
            collectionEntry.UnloadUnsafe();
        }
            
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    protected override void DeleteItemTiles()
    {
        if (_projectsItems == null)
            return;

        foreach (var tile in _projectsItems.Values.ToList())
        {
            Destroy(tile.gameObject);
        }            
        _projectsItems.Clear();
        // Nulling the dictionary is what makes ShowWindow and MakeItemsTiles rebuild later.
        _projectsItems = null;
    }

    private string CutString(string text)
    {
        int maxLength = 50;
        string s = text;
        // A text of 50 or more characters keeps its first 49 and gains "...", so a 60-character
        // name becomes 52 characters; shorter texts are unchanged.
        if (text.Length >= maxLength)
        {
            s = s.Substring(0, maxLength - 1);
            s += "...";
        }
        return s;
    }

    protected override async void SpawnItemTiles()
    {
        await MakeItemsTiles();

        // Each pass re-sorts the queue and loads the image of the first entry. If the window goes
        // inactive, the loop stops and the remaining tiles stay queued for a later resume.
        while (itemTilesForLoading != null && itemTilesForLoading.Count > 0)
        {
            if (!gameObject.activeSelf) return;
            
            SortingTilesForBetterVisuals();
            
            int loadingIndex = 0;
            
            var loadingTile = itemTilesForLoading[loadingIndex];

            // A linear reverse lookup finds the project that owns the tile; a tile with no owner
            // gets no image and is only dropped from the queue.
            var key = _projectsItems.FirstOrDefault(f => f.Value == loadingTile).Key;

            if (key != null)
            {
                var sprite = await GetSpriteProject(key);
                loadingTile.SetSmallImage(sprite);
            }

            if (itemTilesForLoading.Count > 0)
                itemTilesForLoading.RemoveAt(loadingIndex);
        }
    }

    private async Task<Sprite> GetSpriteProject(ProjectData projectDto)
    {
        // Returns null when the collection holds no project with this id.
        ProjectData storageProject = Session.SessionInfo.ProjectsCollection.GetProjectById(projectDto.Id);

        if (storageProject != null)
        {
            return await storageProject.LoadProjectSprite();
        }

        return null;
    }

    private void OnPressProjectItem(ProjectData projectData, UIItemTile tile)
    {
        Session.SessionInfo.CurrentProject = projectData;
        Manager.SelectProject(projectData);
    }

    private async UniRx.Async.UniTask MakeItemsTiles()
    {
        if (_projectsItems == null)
        {
            var projects = GetProjects();
            _projectsItems = new Dictionary<ProjectData, UIItemTile>();
            _tileSample.gameObject.SetActive(true);

            int index = 0;
            foreach (var projectDto in projects)
            {
                if (!projectDto.Disabled)
                {
                    UIItemTile tile = Instantiate(_tileSample, _tilesContainer);
                    tile.transform.localScale = Vector3.one;

                    tile.name = $"UIItemTileSampleSofa {projectDto.Id}";
                    // The press callback captures this project, so tapping the tile makes it the
                    // current session project.
                    tile.Init(CutString(projectDto.Name), string.Empty, null, pressedTile => OnPressProjectItem(projectDto, tile),
                        state => { }, false, a => { }, false);
                    _projectsItems.Add(projectDto, tile);
                    index++;

                    // One frame is yielded after every fifth tile; for example, 12 projects yield
                    // twice, at 5 and at 10.
                    if (index % 5 == 0)
                    {
                        await UniRx.Async.UniTask.Yield();
                    }

                    // If the window was deactivated during a yield, the partial tiles are
                    // destroyed and the dictionary is nulled, so the next show builds from
                    // scratch.
                    if (!gameObject.activeSelf)
                    {
                        DeleteItemTiles();
                        _tileSample.gameObject.SetActive(false);
                        return;
                    }
                }
            }
            _tileSample.gameObject.SetActive(false);
            itemTilesForLoading = _projectsItems.Values.ToList();
        }
    }

    private IEnumerable<ProjectData> GetProjects()
    {
        return Session.SessionInfo.ProjectsCollection.GetProjects();
    }

    public override void FilterItems(string searchTitle, FilterSofaStats filter)
    {
        int countShow = 0;
        foreach (var projectTile in _projectsItems)
        {
            bool canShow = true;
            // The name match is case-insensitive, and an empty search shows every tile; for
            // example, "so" matches "Sofa One".
            if (searchTitle != string.Empty)
                canShow = canShow && projectTile.Key.Name.ToLower().Contains(searchTitle.ToLower());

            if (canShow)
                countShow++;

            projectTile.Value.gameObject.SetActive(canShow);
        }
        
        // When nothing matches, the not-found panel replaces the title.
        _notFoundContainer.SetActive(countShow == 0);
        _textTitle.gameObject.SetActive(countShow != 0);
    }
}
