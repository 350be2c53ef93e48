/*
 * Maps project ids to sets of product id strings, serialized through the private dictionary with
 * Json.NET while the two counts are skipped. Looking up a project that has no entry creates and
 * stores an empty set. Any lookup by project can therefore add an entry, so Count includes
 * projects that were only queried.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using FileExtension.sdk.Tools;

namespace Session
{
    public class ProductByProjectCollection
    {
        [JsonIgnore] public int Count => _projectToFabricsIds.Count;

        /// <summary>
        /// Sums the sizes of all sets, so a product listed under two projects is counted twice.
        /// </summary>
        [JsonIgnore] public int CountAll => _projectToFabricsIds.Sum(x => x.Value.Count);

        public HashSet<string> GetProductsByProject(int projectId)
        {
            var result = DictExtensions.GetValueOrDefault(_projectToFabricsIds, projectId);
            if (result == null)
            {
                result = new HashSet<string>();
                _projectToFabricsIds.Add(projectId, result);
            }

            return result;
        }

        /// <summary>
        /// Returns false when the product is already in that project's set.
        /// </summary>
        public bool AddProductsByProject(int projectId, string productId)
        {
            return GetProductsByProject(projectId).Add(productId);
        }

        public void ClearAll()
        {
            _projectToFabricsIds.Clear();
        }

        public bool RemoveProduct(int projectId, string productId)
        {
            // Returns false when the product was not present, but still leaves an empty set behind
            // for an unknown project.
            return GetProductsByProject(projectId).Remove(productId);
        }

        public bool ContainsProductId(int projectId, string productId)
        {
            return GetProductsByProject(projectId).Contains(productId);
        }

        /// <summary>
        /// Scans every project without creating entries, unlike the per-project overload.
        /// </summary>
        public bool ContainsProductId(string productId)
        {
            foreach (var productIds in _projectToFabricsIds.Values)
            {
                if (productIds.Contains(productId))
                    return true;
            }

            return false;
        }

        [JsonProperty]
        private Dictionary<int, HashSet<string>> _projectToFabricsIds = new Dictionary<int, HashSet<string>>();
    }
}
