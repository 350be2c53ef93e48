using System;
using System.Collections.Generic;
using System.Linq;
using FileExtension.sdk.Tools;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using DefaultNamespace.Controllers;
using DG.Tweening;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PelraTro.SelteVelCore;
using Api_v2 = FileExtension.SelteVelCore.ApiNew.Api_v2;

/// <summary>
/// Catalog window with one pooled tile per fabric collection. Tile images load nearest to the
/// screen centre first, and the shared fabric filter decides which tiles are visible.
/// </summary>
public class UIFabricWindow : UIAbstractWindow
{
	[SerializeField]
	private UIItemTile _tileSample;

	[SerializeField]
	private RectTransform _tilesContainer;

	[SerializeField]
	private GameObject _notFoundContainer;

	[SerializeField]
	private RectTransform _scrollView;

	[SerializeField]
	private Vector2 _containerSizes;

	[SerializeField]
	private PelraTro.UiWindows.MessageWindow.MessageWindowSceneLoader _messageWindow;

	/// <summary>
	/// Static so the static AddToFavoriteFabrics can read it. ShowWindow clears it while it resets
	/// tiles and filters, so toggle callbacks fired during that reset neither add nor remove
	/// favourites.
	/// </summary>
	private static bool _isEnableSetFavorites = true;

	private bool isInitComplete;

	private Dictionary<CollectionEntry, UIItemTile> _collectionTiles;

	private List<UIItemTile> itemTilesForLoading;

	/// <summary>
	/// Released tiles wait here instead of being destroyed, and GetOrCreateItem takes from here
	/// before it instantiates a new one.
	/// </summary>
	private Stack<UIItemTile> _poolItems = new Stack<UIItemTile>();

	/// <summary>
	/// Project id captured on hide. The next build restores the scroll offset only if the project
	/// is still the same.
	/// </summary>
	private int isOldProject;

	private float oldYLocalPosition;

	private bool disabledOnce;

	private Tweener expandVirtualTweener;

	private void Awake()
	{
		_notFoundContainer.SetActive(false);
	}

	public override void Init(MenuManager manager)
	{
		// Stays false until SpawnItemTiles finishes its loading loop. Until then ShowWindow skips
		// ActionClearFilter and FilterItems keeps the not-found panel hidden.
		isInitComplete = false;
		base.Init(manager);
		_tileSample.gameObject.SetActive(false);
		Session.SessionInfo.onFavoriteListUpdate += OnFavoriteListUpdate;
	}

	/// <summary>
	/// Refreshes each tile's favourite mark when the session favourites change. Does nothing before
	/// the first build.
	/// </summary>
	private void OnFavoriteListUpdate()
	{
		if (_collectionTiles != null)
		{
			foreach (var item in _collectionTiles.Values)
			{
				if (item.Context is CollectionEntry abstractCollection)
				{
					var isFavorite = IsAllCollectionFavorite(abstractCollection);
					item.SwitchFavorite(isFavorite);
				}
			}
		}
	}

	public override void HideWindow()
	{
		base.HideWindow();
		// Paired with isOldProject so SetOldScrollPosition can put the list back where the user
		// left it.
		oldYLocalPosition = _tilesContainer.localPosition.y;
		isOldProject = Session.SessionInfo.CurrentProjectId;
	}

	public override void ShowWindow()
	{
		base.ShowWindow();
		// Favourite changes are ignored until the setup calls below have run, and are re-enabled
		// after them.
		_isEnableSetFavorites = false;
		Manager.HideWindow(UIWindow.UIRightPanelSaleWindow);
		Manager.ShowWindow(UIWindow.UiFilterSideWindow);
		Manager.ShowWindow(UIWindow.UIRightPanelWindow);
		Manager.HideWindow(UIWindow.UISofaInfoWindow);

		if (Session.SessionInfo.UserData.PermissionsList.CheckPermission(Session.PermissionsNames.products_import))
			Manager.ShowUiElements(UiElementsEnum.ButtonBack | UiElementsEnum.SearchInput | UiElementsEnum.TabsButtons | UiElementsEnum.OptionsButton);
		else Manager.ShowUiElements(UiElementsEnum.ButtonBack | UiElementsEnum.SearchInput | UiElementsEnum.TabsButtons);
		Manager.SetStackWindows(UIWindow.UiFabricTabWindow, UIWindow.UIMainWindow);
		Manager.ActionSelectFabricTab();

		Manager.ActionSetShownedTabs(UIDownPanelWindow.ShownTabs.Short);
		if (isInitComplete) Manager.ActionClearFilter();
		SofaController.HideSofa();
		_isEnableSetFavorites = true;
		Manager.ActionSetSidePanel(UIWindow.UIRightPanelWindow, false);
		ExpandContainer(Manager.GetPanelVisibility(UIWindow.UIRightPanelWindow));
		Manager.HideButtonInfo();
		Manager.ActionSetSidePanel(UIWindow.UiFilterSideWindow, false);
		// An empty search shows every tile that passes the other filters. It returns at once while
		// _collectionTiles is null.
		FilterItems("");
		HideColorContainer();
		InitTiles();
	}

	/// <summary>
	/// Each call sends the current tiles back to the pool and rebuilds them sorted by name.
	/// ShowWindow and the delete paths start it without awaiting it.
	/// </summary>
	private async void InitTiles()
	{
		RemoveOldTiles();
		var collections = DataContainerExtension.GetShowCollections();
		var list = collections.ToList();
		// Ordinal comparison gives an order that does not depend on culture, so "Z" sorts before
		// "a".
		list.Sort((CollectionEntry a, CollectionEntry b) => string.Compare(a.name, b.name, StringComparison.Ordinal));
		collections = list.ToArray();
		await SpawnItemTiles(collections);
		await UpdateItemTiles();
	}

	private void HideColorContainer()
	{
		UIFilterSideWindow filterSideWindow = Manager.GetWindow<UIFilterSideWindow>(UIWindow.UiFilterSideWindow);
		if (filterSideWindow != null)
		{
			filterSideWindow.HideColorContainer();
		}
	}

	public override bool OnPressBack()
	{
		Manager.SetStackWindows(Array.Empty<UIWindow>());
		Manager.ShowWindow(UIWindow.UiFabricTabWindow, true, true);
		return false;
	}

	private void OnDisable()
	{
		disabledOnce = true;
	}

	/// <summary>
	/// Nulling both collections makes MakeSofaTiles rebuild, and makes FilterItems return early
	/// until the rebuild exists.
	/// </summary>
	private void RemoveOldTiles()
	{
		if (_collectionTiles != null)
		{
			foreach (UIItemTile value in _collectionTiles.Values)
			{
				_poolItems.Push(value);
				value.Hide();
			}
		}
		_collectionTiles = null;
		itemTilesForLoading = null;
	}

	private UIItemTile GetOrCreateItem()
	{
		if (_poolItems.Any())
		{
			var item = _poolItems.Pop();
			// Moves the reused tile to the end of the container, so the layout follows creation
			// order.
			item.transform.SetSiblingIndex(int.MaxValue);
			item.gameObject.Show();
			return item;
		}
		return Instantiate(_tileSample, _tilesContainer);
	}

	/// <summary>
	/// Animates the scroll view's bottom offset between _containerSizes.x (collapsed) and .y
	/// (expanded): 0.5 s, linear, after a 0.1 s delay. The scrollbar follows.
	/// </summary>
	public void ExpandContainer(bool expansion)
	{
		var containerHeight = expansion ? _containerSizes.y : _containerSizes.x;
		var oldHeight = expansion ? _containerSizes.x : _containerSizes.y;
		var scrollRect = _scrollView.GetComponent<ScrollRect>();
		var scrollBar = scrollRect?.verticalScrollbar?.GetComponent<RectTransform>();

		// Stops a running tween first so two calls do not both write offsetMin.
		expandVirtualTweener?.Kill();

		// Truncating to int ignores sub-pixel drift. An offset of 120.4 and a target of 120 count
		// as equal, so no tween starts.
		if ((int)_scrollView.offsetMin.y == (int)containerHeight && (scrollBar == null || (int)scrollBar.offsetMin.y == containerHeight)) return;

		expandVirtualTweener = DOVirtual.Float(0, 1, 0.5f, (progress) =>
		{
			// Interpolates from the other preset, not from the current offset. With x = 100 and y
			// = 300, expanding at progress 0.5 gives 200.
			_scrollView.offsetMin = new Vector2(_scrollView.offsetMin.x, oldHeight * (1 - progress) + containerHeight * progress);
			if (scrollBar != null)
				scrollBar.offsetMin = new Vector2(scrollBar.offsetMin.x, oldHeight * (1 - progress) + containerHeight * progress);
		}).SetDelay(0.1f).SetEase(Ease.Linear);
	}

	private void SetOldScrollPosition()
	{
		if (isOldProject == Session.SessionInfo.CurrentProjectId)
		{
			_tilesContainer.localPosition = new Vector3(_tilesContainer.localPosition.x, oldYLocalPosition, _tilesContainer.localPosition.z);
		}
	}

	/// <summary>
	/// Builds the tiles, then fills them one at a time with full-size sprites, always taking the
	/// tile nearest the screen centre. If the window is deactivated it returns early and
	/// isInitComplete stays false.
	/// </summary>
	private async UniTask SpawnItemTiles(ICollection<CollectionEntry> abstractCollections)
	{
		await MakeSofaTiles(abstractCollections);
		SetOldScrollPosition();
		if (!gameObject.activeSelf) return;

		while (itemTilesForLoading.Count > 0)
		{
			if (!gameObject.activeInHierarchy) return;

			// Sorted again on each pass because the user can scroll while sprites load.
			SortingTilesForBetterVisuals();
			var index = 0;
			var loadingTile = itemTilesForLoading[index];
			// Reverse lookup from tile to entry. This is a linear scan of the dictionary.
			var collectionEntry = _collectionTiles.FirstOrDefault(pair => pair.Value == loadingTile).Key;

			if (collectionEntry != null)
			{
				var quality = ImageQuality.FullSize;
				if (collectionEntry.texturesStorage != null && collectionEntry.texturesStorage.ContainsKey(quality))
				{
					await collectionEntry.texturesStorage[quality].LoadSprite(null);
				}

				// After the await the tile's Unity object may have been destroyed. Unity's
				// overloaded == reports a destroyed object as null.
				if (loadingTile == null) { itemTilesForLoading.RemoveAt(index); continue; }

				FabricEntry fabricEntry = null;
				var idFabric = collectionEntry.fabricProductId.FirstOrDefault();
				if (idFabric != null)
				{
					DataContainer.Fabrics.TryGetValue(idFabric, out fabricEntry);
				}
				// A tile whose first fabric id is not in DataContainer.Fabrics keeps the state
				// MakeSofaTiles gave it.
				if (fabricEntry == null) { itemTilesForLoading.RemoveAt(index); continue; }

				Sprite sprite = null;
				if (collectionEntry.texturesStorage != null && collectionEntry.texturesStorage.ContainsKey(quality))
				{
					sprite = collectionEntry.texturesStorage[quality].Sprite;
				}
				loadingTile.SetSmallImage(sprite);
				loadingTile.SetIsShowButtonFavorites(true);
				loadingTile.Context = collectionEntry;
				SetInfoItem(loadingTile, collectionEntry);
				if (!gameObject.activeSelf) return;
			}

			if (itemTilesForLoading.Count > 0)
			{
				itemTilesForLoading.RemoveAt(index);
			}
		}

		isInitComplete = true;
	}

	/// <summary>
	/// Yields once before building, so the caller's frame ends first. Builds only when
	/// _collectionTiles is null, and a collection with no fabrics gets no tile.
	/// </summary>
	private async UniTask MakeSofaTiles(ICollection<CollectionEntry> abstractCollections)
	{
		await UniRx.Async.UniTask.Yield();
		if (_collectionTiles == null)
		{
			_collectionTiles = new Dictionary<CollectionEntry, UIItemTile>();
			var index = 0;

			foreach (var collectionEntry in abstractCollections)
			{
				if (collectionEntry.Fabrics != null && collectionEntry.Fabrics.Count != 0)
				{
					index++;
					var tile = GetOrCreateItem();
					tile.transform.localScale = Vector3.one;
					tile.gameObject.SetActive(true);
					tile.PreInit(collectionEntry.name);
					_collectionTiles.Add(collectionEntry, tile);
					tile.SetIsShowButtonFavorites(false);
					FabricEntry fabricEntry = null;
					var idFabric = collectionEntry.fabricProductId.FirstOrDefault();
					if (idFabric != null)
					{
						DataContainer.Fabrics.TryGetValue(idFabric, out fabricEntry);
					}
					// The click opens the work window only when the collection has at least one
					// shown fabric.
					tile.Init(collectionEntry, fabricEntry, null, (a) =>
					{
						if (IsCanOpenCollection(collectionEntry))
						{
							Manager.ShowWindow(UIWindow.UIFabricWorkWindow, true, true);
							Manager.ActionSetCollection(collectionEntry);
						}
					},
					delegate (bool state)
					{
						AddToFavoriteFabrics(collectionEntry, state);
					},
					false, arg0 =>
					{
						DeleteFabric(collectionEntry);
					});
					tile.SetIsShowButtonFavorites(true);
					tile.Context = collectionEntry;
					SetInfoItem(tile, collectionEntry);
					// Yields every 10 tiles to spread the build over frames; 35 collections give 3
					// yields.
					if (index % 10 == 0)
					{
						await UniRx.Async.UniTask.Yield();
					}
					if (!gameObject.activeSelf)
					{
						return;
					}
				}
			}
			// Queue for sprite loading. It is assigned only when the loop finishes without
			// returning early.
			itemTilesForLoading = _collectionTiles.Values.ToList();
		}
	}

	private bool IsCanOpenCollection(CollectionEntry collectionEntry)
	{
		return !PelraTro.SelteVelCore.CollectionsUtils.GetFabricsInCollection(collectionEntry)
			.Where(PelraTro.SelteVelCore.CollectionsUtils.FabricsIsShow)
			.Empty();
	}

	/// <summary>
	/// Second pass, one tile per frame: re-inits each tile with its first fabric and the current
	/// favourite state.
	/// </summary>
	private async UniTask UpdateItemTiles()
	{
		foreach (var collection in _collectionTiles.Keys)
		{
			if (collection.Fabrics != null && collection.Fabrics.Count != 0)
			{
				// The count check above guarantees Fabrics[0] exists.
				_collectionTiles[collection].Init(collection, collection.Fabrics[0], null, null, null, IsAllCollectionFavorite(collection),
				arg0 =>
				{
					DeleteFabric(collection);
				});
				SetInfoItem(_collectionTiles[collection], collection);
				await UniRx.Async.UniTask.Yield();
				if (!gameObject.activeSelf) return;
			}
		}
	}

	/// <summary>
	/// The delete button is shown only when three things hold. The user may remove fabrics from the
	/// project. The user or the project has deleteProduct without client_delete_models. The project
	/// contains the product.
	/// </summary>
	private void SetInfoItem(UIItemTile tile, CollectionEntry entry)
	{
		tile.SwitchFrontShadow(false);
		ShowLabelRequest(entry, tile);

		tile.SetIsShowDeleteButton(false);

		var projectPermission = Session.SessionInfo.CurrentProject.PermissionsList;
		var userPermission = Session.SessionInfo.UserData.PermissionsList;
		var projectClientDelete = projectPermission.CheckPermission(Session.PermissionsNames.client_delete_models);
		var projectDeleteModel = projectPermission.CheckPermission(Session.PermissionsNames.deleteProduct);
		var userClientDeleteModel = userPermission.CheckPermission(Session.PermissionsNames.client_delete_models);
		var userDeleteModel = userPermission.CheckPermission(Session.PermissionsNames.deleteProduct);

		// && binds tighter than ||, so this reads (!userClient && userDelete) || (!projectClient
		// && projectDelete).
		var needShow = !userClientDeleteModel && userDeleteModel || !projectClientDelete && projectDeleteModel;
		var userHasManageFabrics = userPermission.CheckPermission(Session.PermissionsNames.remove_fabric_from_project);

		if (userHasManageFabrics && needShow)
		{
			var isContainProduct = Session.SessionInfo.CurrentProject.IsContentProduct(entry.productId);
			tile.SetIsShowDeleteButton(isContainProduct);
		}
	}

	/// <summary>
	/// Applies only in sofa projects. A product in the project with category &gt; 0 gets a category
	/// label. Anything else gets the by-request label and the front shadow.
	/// </summary>
	private void ShowLabelRequest(CollectionEntry collectionEntry, UIItemTile loadingTile)
	{
		var currentProject = Session.SessionInfo.CurrentProject;
		if (currentProject.IsSofaProject())
		{
			var isContainProduct = currentProject.IsContentProduct(collectionEntry.productId);

			if (isContainProduct && collectionEntry.category > 0)
			{
				loadingTile.ShowToCategoryText($"КАТЕГОРИЯ {collectionEntry.category}");
				loadingTile.SwitchFrontShadow(false);
			}
			else
			{
				loadingTile.ShowToRequestText("ПО ЗАПРОСУ");
				loadingTile.SwitchFrontShadow(true);
			}
		}
	}

	/// <summary>
	/// Ignored while _isEnableSetFavorites is false.
	/// </summary>
	private static void AddToFavoriteFabrics(CollectionEntry collectionEntry, bool state)
	{
		if (!_isEnableSetFavorites) return;

		if (state == true)
			Session.SessionInfo.AddFavoriteCollection(collectionEntry);
		else
			Session.SessionInfo.RemoveFavoriteCollection(collectionEntry);
	}

	/// <summary>
	/// Deletes the collection product on the server. Only on success does it remove the product
	/// locally and rebuild the tiles.
	/// </summary>
	private async UniTask DeleteFabricsAsync(CollectionEntry collectionEntry, string localCollectionId)
	{
		Debug.Log("Try to delete collection: " + localCollectionId);

		var result = await PelraTro.SelteVelCore.API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Delete.delete_product, new Api_v2.ProductIdInUrl(collectionEntry.productId));

		if (!result.HasError)
		{
			DataContainer.Collections.Remove(localCollectionId);
			Session.SessionInfo.ProjectsCollection.RemoveProductById(collectionEntry.productId);
			RemoveOldTiles();
			InitTiles();
			Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
		}
	}
	/// <summary>
	/// A default UniTask reports IsCompleted as true, so the first DeleteFabric call passes its
	/// guard.
	/// </summary>
	private UniTask _taskDeleteFabrics;

	/// <summary>
	/// Orders tiles by distance from the screen centre, with x scaled by height/width. At 1920x1080
	/// a tile 400 px to the right counts as 225.
	/// </summary>
	private void SortingTilesForBetterVisuals()
	{
		Vector2 screenCenter = new Vector2(0.5f * Screen.width, 0.5f * Screen.height);
		Vector2 screenAspect = new Vector2((float)Screen.height / Screen.width, 1f);
		itemTilesForLoading.Sort((a, b) =>
		{
			// A null camera treats world positions as screen positions, as on a Screen Space -
			// Overlay canvas.
			Vector2 posA = RectTransformUtility.WorldToScreenPoint(null, a.transform.position) - screenCenter;
			Vector2 posB = RectTransformUtility.WorldToScreenPoint(null, b.transform.position) - screenCenter;
			posA.Scale(screenAspect);
			posB.Scale(screenAspect);
			float distanceA = Vector2.Distance(posA, Vector2.zero);
			float distanceB = Vector2.Distance(posB, Vector2.zero);
			return distanceA.CompareTo(distanceB);
		});
	}

	/// <summary>
	/// Ignored while an earlier deletion is still running. The deletion itself starts only after
	/// the user confirms.
	/// </summary>
	private void DeleteFabric(CollectionEntry collectionEntry)
	{
		if (!_taskDeleteFabrics.IsCompleted) return;
		UnityAction onAgree = delegate
		  {
			  _taskDeleteFabrics = DeleteFabricAsync(collectionEntry);
		  };
		MenuManager.Instance.ActionShowMessage(
			"Вы действительно хотите удалить коллекцию?",
			onAgree,
			null,
			true,
			"УДАЛИТЬ",
			"ОТМЕНА");
	}

	/// <summary>
	/// Deletes every fabric with no OfferId, then the collection itself if it has no OfferId,
	/// saving the local stores after each stage. Entries whose request fails stay local. Exceptions
	/// are logged, and the tiles are rebuilt either way.
	/// </summary>
	private async UniTask DeleteFabricAsync(CollectionEntry collectionEntry)
	{
		var messageWindow = await _messageWindow.ShowOnlyMessages("Удаление коллекции");
		try
		{
			var collection = DataContainer.Collections.GetValueOrDefault(collectionEntry.id);

			if (collection != null)
			{
				var fabricEntries = collection.Fabrics;

				foreach (var fabricEntry in fabricEntries)
				{
					if (fabricEntry != null && string.IsNullOrEmpty(fabricEntry.OfferId))
					{
						messageWindow.SetMessage($"Удаление {fabricEntry.name} ткани");
						var result = await PelraTro.SelteVelCore.API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Delete.delete_product, new Api_v2.ProductIdInUrl(fabricEntry.productId));
						if (!result.HasError)
						{
							// DataContainer.Fabrics is keyed by the product id as a string.
							DataContainer.Fabrics.Remove(fabricEntry.productId.ToString());
							Session.SessionInfo.ProjectsCollection.RemoveProductById(fabricEntry.productId);
						}
					}
				}
				await DataContainer.Fabrics.SaveToJsonAsync();
				messageWindow.SetMessage($"Удаление {collection.name} коллекции");

				if (string.IsNullOrEmpty(collection.OfferId))
				{
					var result = await PelraTro.SelteVelCore.API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Delete.delete_product, new Api_v2.ProductIdInUrl(collection.productId));
					if (!result.HasError)
					{
						DataContainer.Collections.Remove(collection.productId.ToString());
						Session.SessionInfo.ProjectsCollection.RemoveProductById(collectionEntry.productId);

						await DataContainer.Collections.SaveToJsonAsync();
					}
				}

			}
			Session.SessionInfo.ProjectsCollection.SaveToDisc();
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception("UIFabricWindow.DeleteFabric - " + e));
		}

		messageWindow.HideWindow();
		RemoveOldTiles();
		InitTiles();
		Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
	}

	/// <summary>
	/// True when every fabricProductId of the collection is among the current project's favourites.
	/// A collection with no fabric ids counts as favourite, since 0 == 0.
	/// </summary>
	private bool IsAllCollectionFavorite(CollectionEntry collection)
	{
		var favoriteCollection = Session.SessionInfo.FavoriteFabrics.GetProductsByProject(Session.SessionInfo.CurrentProjectId);
		var n = 0;
		foreach (var item in favoriteCollection)
		{
			if (collection.fabricProductId.Contains(item)) n += 1;
		}
		if (collection.fabricProductId.Length == n) return true;
		return false;
	}

	/// <summary>
	/// Active criteria are combined with AND. A null list or a false flag turns that criterion off.
	/// The name match is a case-insensitive substring.
	/// </summary>
	public void FilterItems(string searchTitle)
	{
		if (_collectionTiles == null) return;

		var countVisibleElements = 0;

		foreach (var keyValue in _collectionTiles)
		{
			var collectionEntry = keyValue.Key;

			var isVisible = true;

			if (searchTitle != string.Empty)
				isVisible = isVisible && collectionEntry.name.ToLower().Contains(searchTitle.ToLower());

			if (Session.SessionInfo.CurrentFabricFilter.collection != null)
				isVisible = isVisible && Session.SessionInfo.CurrentFabricFilter.collection.Contains(collectionEntry.name);

			if (Session.SessionInfo.CurrentFabricFilter.department != null)
				isVisible = isVisible && Session.SessionInfo.CompareDepartments(Session.SessionInfo.CurrentFabricFilter.department, collectionEntry.Fabrics);

			if (Session.SessionInfo.CurrentFabricFilter.design != null)
				isVisible = isVisible && Session.SessionInfo.CompareDesignType(Session.SessionInfo.CurrentFabricFilter.design, collectionEntry.Fabrics);

			if (Session.SessionInfo.CurrentFabricFilter.fabric != null)
				isVisible = isVisible && Session.SessionInfo.CompareFilterTypes(Session.SessionInfo.CurrentFabricFilter.fabric, collectionEntry.Fabrics);

			if (Session.SessionInfo.CurrentFabricFilter.color != null)
				isVisible = isVisible && Session.SessionInfo.CompareFilterColors(Session.SessionInfo.CurrentFabricFilter.color, collectionEntry.Fabrics);

			if (Session.SessionInfo.CurrentFabricFilter.available)
				isVisible = isVisible && collectionEntry.IsAvailable;

			if (Session.SessionInfo.CurrentFabricFilter.newTag)
				isVisible = isVisible && collectionEntry.IsContainTag(FabricTag.New);

			if (Session.SessionInfo.CurrentFabricFilter.easycleanTag)
				isVisible = isVisible && collectionEntry.IsContainTag(FabricTag.EasyClean);

			if (Session.SessionInfo.CurrentFabricFilter.hitTag)
				isVisible = isVisible && collectionEntry.IsContainTag(FabricTag.Hit);

			if (Session.SessionInfo.CurrentFabricFilter.saleTag)
				isVisible = isVisible && collectionEntry.IsContainTag(FabricTag.Sale);

			isVisible = isVisible && CheckInCategoryOrPrice(collectionEntry);

			if (isVisible)
			{
				countVisibleElements += 1;
			}
			keyValue.Value.gameObject.SetActive(isVisible);
		}

		// The not-found panel appears only once the first load has completed, so an empty list
		// during loading shows nothing.
		_notFoundContainer.SetActive(countVisibleElements == 0 && isInitComplete);
	}

	/// <summary>
	/// When the slider's low end is at or below zero, collections outside the project pass.
	/// Otherwise only project products inside the range pass. Sofa projects compare by category and
	/// others by price. With range (0, 5) a collection outside the project is shown; with (2, 5) it
	/// is hidden.
	/// </summary>
	private bool CheckInCategoryOrPrice(CollectionEntry collection)
	{
		var result = false;
		var currentProject = Session.SessionInfo.CurrentProject;
		var isContainProduct = Session.SessionInfo.CurrentProject.IsContentProduct(collection.productId);
		var sliderRange = Session.SessionInfo.CurrentFabricFilter.sliderRange;

		if (currentProject.IsSofaProject())
		{
			if (sliderRange.x <= 0)
			{
				if (isContainProduct)
				{
					result = collection.IsContainCategory(sliderRange);
				}
				else
				{
					result = true;
				}
			}
			else
			{
				if (isContainProduct)
				{
					result = collection.IsContainCategory(sliderRange);
				}
			}
		}
		else
		{
			if (sliderRange.x <= 0)
			{
				if (isContainProduct)
				{
					result = collection.IsContainPrice(sliderRange);
				}
				else
				{
					result = true;
				}
			}
			else
			{
				if (isContainProduct)
				{
					result = collection.IsContainPrice(sliderRange);
				}
			}
		}

		return result;
	}
}
