/*
 * Orders collection data for display so that collections whose lowercase name contains the decor
 * marker come after all others. Names are compared alphabetically, ignoring case, within each
 * group.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;

namespace Windows.DescriptionWindow.Fabric
{
    public static class SortCollectionsFabricsInDescriptionWindowTools
    {
        

        public static IEnumerable<CollectionData> SortSetLastDecor(this IEnumerable<CollectionData> data)
        {
            // A null sequence returns null rather than an empty list.
            if (data != null)
            {
                var list = data.ToList();
                list.Sort((coll, coll2) =>
                {
                    // Any exception while comparing, such as a missing collection or name, makes
                    // the pair count as equal.
                    try
                    {
                        var isDecor = coll.collection.name.ToLower().Contains("декор");
                        var isDecor2 = coll2.collection.name.ToLower().Contains("декор");
                        if (isDecor != isDecor2)
                        {
                            return isDecor ? 1 : -1;
                        }
                        else
                        {
                            // Example: Beta, Alpha and a name containing the decor marker sort as
                            // Alpha, Beta, then the decor one.
                            return string.Compare(coll.collection.name, coll2.collection.name, System.StringComparison.CurrentCultureIgnoreCase);
                        }
                    }
                    catch (System.Exception){}

                    return 0;
                });

                return list;
            }
            return null;
        }
    }
}
