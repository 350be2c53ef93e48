/// <summary>
/// Screenshot image formats, PNG or JPG.
/// </summary>
public enum ScreenShotFormat
{
    PNG,
    JPG,
}
