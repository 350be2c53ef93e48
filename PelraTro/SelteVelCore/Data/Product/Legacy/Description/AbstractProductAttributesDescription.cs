/*
 * Self-referencing base that gives each description type T one lazily created instance per thread,
 * built through its nonpublic constructor. It also supplies a helper that makes attribute handles
 * tagged with T.
 */
using System;
using System.Threading;
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Description
{
    public abstract class AbstractProductAttributesDescription<T> where T: AbstractProductAttributesDescription<T>
    {
        private static readonly ThreadLocal<T> Lazy = new ThreadLocal<T> (() =>
        {
            return Activator.CreateInstance(typeof(T), true) as T;
        });

        public static T Instance => Lazy.Value;

        protected GenericProductAttribute<T, TType> Field<TType>(string name)
        {
            return new GenericProductAttribute<T, TType> { Name = name};
        }
    }
}
