/*
 * Looks up product categories by name or numeric id. Both lookups are annotated as possibly
 * returning null.
 */
using JetBrains.Annotations;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product
{
    public interface ICategoryService
    {
        [CanBeNull]
        ProductCategoryDto FindByName(string name);

        [CanBeNull]
        ProductCategoryDto FindById(int id);
    }
}
