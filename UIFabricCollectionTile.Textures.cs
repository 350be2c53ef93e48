public partial class UIFabricCollectionTile
{
    /// <summary>
    /// Frees the MQ textures of the listed fabrics when the tile collapses. It does nothing before
    /// _fabrics is assigned.
    /// </summary>
    private void UnloadFabricsTextures()
    {
        if (_fabrics == null)
        {
            return;
        }

        foreach (var fabric in _fabrics)
        {
            fabric.UnloadMobile(ImageQuality.MQ);
        }
    }
}
