/*
 * Converts a source into a possibly null object. TSource is contravariant.
 */
using JetBrains.Annotations;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    public interface IValueConverter<in TSource>
    {
        [CanBeNull]
        object Convert(TSource source);
    }
}
