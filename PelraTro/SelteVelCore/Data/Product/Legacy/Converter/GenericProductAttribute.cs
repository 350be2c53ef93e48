namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    /// <summary>
    /// Atomic product attribites
    /// </summary>
    /// <typeparam name="T">scope</typeparam>
    /// <typeparam name="V">type</typeparam>
    public class GenericProductAttribute<T, V>
    {
        /// <summary>
        /// Lookup key in ProductAttributeMap, matched case-sensitively against attribute names.
        /// </summary>
        public string Name;
    }
}
