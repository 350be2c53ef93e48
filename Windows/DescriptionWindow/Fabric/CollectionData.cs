/*
 * Pairs a collection with a sofa id and a set of fabrics; SofaEntry looks the id up in
 * DataContainer on each read.
 */
using System.Collections.Generic;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using PelraTro.SelteVelCore;

namespace Windows.DescriptionWindow.Fabric
{
    public class CollectionData
    {
        public CollectionEntry collection;
        public int sofaEntryId;
        public SofaEntry SofaEntry => DataContainer.Sofas.GetValueOrDefault(sofaEntryId.ToString());
        public HashSet<FabricEntry> fabrics = new HashSet<FabricEntry>();
    }
}
