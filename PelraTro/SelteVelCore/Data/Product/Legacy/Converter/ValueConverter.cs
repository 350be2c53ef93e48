/*
 * Adapts a typed TSource-to-TTarget conversion to IValueConverter, whose Convert returns the
 * result as object.
 */
using System;
using JetBrains.Annotations;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    /// <typeparam name="TSource">source type</typeparam>
    /// <typeparam name="TTarget">target type</typeparam>
    public abstract class ValueConverter<TSource, TTarget>: IValueConverter<TSource>
    {
        [CanBeNull]
        public abstract TTarget ConvertT(TSource source);

        public object Convert(TSource source)
        {
            // Value-type results are boxed here.
            return ConvertT(source);
        }
    }
}
