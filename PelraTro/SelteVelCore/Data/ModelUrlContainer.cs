/*
 * Maps model names to URLs relative to the root server, keyed by modelName.
 */
using System;
using System.Collections.Generic;

namespace PelraTro.SelteVelCore.Data
{
    public class ModelUrl
    {
        public string modelName;
        public string urlFromRootServer;
    }
    
    public class ModelUrlContainer : EntryDictionaryContainer<string, ModelUrl>
    {
        public override void SetEntries(IReadOnlyCollection<ModelUrl> collectionEntries, bool isClear = true)
        {
            if (collectionEntries == null) return;
            if (isClear) Clear();
            // One try covers the whole loop, so an exception on one item ends the loop and the
            // items stored before it stay. A null list returns before clearing.
            try
            {
                foreach (var c in collectionEntries)
                {
                    this[c.modelName] = c;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        public ModelUrlContainer(string fileJsonName) : base(fileJsonName)
        {
        }
    }
}
