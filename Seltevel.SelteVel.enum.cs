/*
 * Shared serializable enums for UI window identifiers, server response statuses, product kinds and
 * scene indices. Only Scenes assigns explicit numbers, and the others take their values from
 * declaration order.
 */
using System;
using System.ComponentModel;

#region Windows
/// <summary>
/// Names that differ only in letter case, such as MenuWindow and menuWindow, are distinct members
/// because C# identifiers are case-sensitive. Adding a member anywhere but the end shifts the
/// integer value of every later member.
/// </summary>
[Serializable]
public enum UIWindow
{
    AdvWindow,
    DownPanelWindow,
    FabricsWindow,
    FilterSideWindow,
    FullItemWindow,
    MenuWindow,
    MessageWindow,
    SofaInfoWindow,
    SofasWindow,
    UpdateWindow,
    FilterSofaWindow,
    LoadSofaWindow,
    LoadItemWindow,
    ExportWindow,
    TutorialWindow,
    PopupWindow,
    StartWindow,
    FavoriteWindow,
    CartWindow,
    GalleryWindow,
    SearchWindow,
    NotificationWindow,
    ConfigViewSofa,
    LoginWindow,
    ProjectsListWindow,
    DescriptionProductWindow,
    ContactsWindow,
    SelectCity,
    AdditionalMenu,
    Ads,
    ButtonSwitch,
    CamPresets,
    Cameras,
    Canvas,
    Catalog,
    CategoriesFilter,
    ChangeProduct,
    ChangeProject,
    ChangeSofa,
    Collection,
    Configurator,
    ConfiguratorSofaWindow,
    ConfigureSofa,
    DecorationsWindow,
    Description,
    DescriptionWindow,
    DescriptionWindow_desc,
    DowloadScreen,
    DownPanel,
    FAQ,
    FabricItemWindow,
    FabricWindow,
    Fabrics,
    FabricsFilter,
    Filter,
    FilterWindow,
    ItemCounter,
    LeftPanel,
    ListProject,
    ListSofas,
    LoadSofa,
    MainFrameWithContextButtons,
    MainWindow,
    MapWindow,
    Modifications,
    ModificationsFilter,
    Popup,
    ProjectWindow,
    ResetFilters,
    Settings,
    SideWindow,
    SideWindowSofa,
    SofaWindow,
    Sofas,
    SofasSideWindow,
    ToggleType,
    TopPanel,
    UIFabricWorkWindow,
    UIMainWindow,
    UIRightPanelSaleWindow,
    UIRightPanelWindow,
    UISofaInfoWindow,
    UiFabricTabWindow,
    UiFilterSideWindow,
    Waiting,
    descriptionProductWindow,
    descriptionSofaWindow,
    exportWindow,
    menuWindow,
    pageCatalogWindow,
    sofaWindow,
    uiSaveDecorWindow,
    uiSettings,
    uiUserAgreement
}
#endregion       
#region Server

/// <summary>
/// As the first member, success is 0, so it is also the default value of this type.
/// </summary>
[Serializable]
public enum WebResponseStatus
{
    
    success,
    warning,
    error,
    ServerErrorResponse
}
#endregion

/// <summary>
/// Each Description repeats its member name exactly.
/// </summary>
[Serializable]
public enum ProductType
{
    [Description("Ткань")]
    Ткань,

    [Description("Портьер")]
    Портьер
}

[Serializable]
public enum Scenes
{
    /// <summary>
    /// Numbering starts at 1, so no member equals 0, which is the default value of the enum type.
    /// </summary>
    DataLoader = 1,
    Loading = 2,
    MainScene = 3
}
