/*
 * In-memory category lookup indexed both by id and by name. Put writes to both maps, and each find
 * returns null on a miss.
 */
using System.Collections.Generic;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product
{
    public class CategoryServiceInMemory : ICategoryService
    {
        private Dictionary<int, ProductCategoryDto> dictById = new Dictionary<int, ProductCategoryDto>();
        private Dictionary<string, ProductCategoryDto> dictByName = new Dictionary<string, ProductCategoryDto>();

        public void Put(ProductCategoryDto categoryDto)
        {
            // The last Put wins for each id and each name. If a category is renamed, its old name
            // still maps to it in dictByName.
            this.dictById[categoryDto.Id] = categoryDto;
            this.dictByName[categoryDto.Name] = categoryDto;
        }

        public ProductCategoryDto FindByName(string name)
        {
            if (!this.dictByName.TryGetValue(name, out var result))
                return null;

            return result;
        }

        public ProductCategoryDto FindById(int id)
        {
            if (!this.dictById.TryGetValue(id, out var result))
                return null;

            return result;
        }
    }
}
