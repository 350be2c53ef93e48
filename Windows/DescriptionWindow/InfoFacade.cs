/*
 * Static helpers used by the description window: a manufacturer-name lookup and checks on the
 * current session project.
 */
using System.Collections.Generic;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using FileExtension.sdk.Tools;
using UnityEngine;
using PelraTro.SelteVelCore;

namespace Windows.DescriptionWindow
{
    public static class InfoFacade
    {
        private const bool isDebug = false;

        /// <summary>
        /// Returns an empty string when the id has no manufacturer entry. Upper-casing uses the
        /// current culture.
        /// </summary>
        public static string GetManufacturerById(string id, bool ToUpper = false)
        {
            string manufacturerName = "";
            var manufacturerEntry = DataContainer.Manufacturers.GetValueOrDefault(id);
            if (manufacturerEntry != null)
            {
                manufacturerName = manufacturerEntry.name;
                if (ToUpper)
                {
                    manufacturerName = manufacturerName.ToUpper();
                }
            }

            return manufacturerName;
        }

        /// <summary>
        /// Returns the collection's category only when the entry is non-null, the current project
        /// is a sofa project, the collection's product belongs to it and the category is above 0.
        /// Otherwise it returns null, e.g. category 0 gives null.
        /// </summary>
        public static int? GetCategoryIfSofaProject(CollectionEntry collectionEntry)
        {
            int? category = null;
            if (collectionEntry != null)
            {
                if (Session.SessionInfo.CurrentProject.IsSofaProject())
                {
                    if (Session.SessionInfo.CurrentProject.IsContentProduct(collectionEntry.productId))
                    {
                        if (collectionEntry.category > 0)
                        {
                            category = collectionEntry.category;
                        }
                    }
                }
            }

            return category;
        }
        
        public static bool IsSofaProject()
        {
            return Session.SessionInfo.CurrentProject.IsSofaProject();
        }
    }
}
