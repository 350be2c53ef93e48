/*
 * Where exported description data comes from: sofa attributes or the configurator.
 */
namespace Windows.DescriptionWindow
{
    public enum ExportDataFrom
    {
        SofaAttribute,
        FromConfigurator,
    }
}
