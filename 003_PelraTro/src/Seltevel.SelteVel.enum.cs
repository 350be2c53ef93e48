using System;
using System.ComponentModel;

#region Windows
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
    SelectCity
    
}
#endregion       
#region Server

[Serializable]
public enum WebResponseStatus
{
    
    success,
    warning,
    error
}
#endregion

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
    DataLoader = 1,
    Loading = 2,
    MainScene = 3
}
