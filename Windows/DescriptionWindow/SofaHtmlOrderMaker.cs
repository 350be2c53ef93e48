/*
 * Builds an HTML order from the current sofa and its product attributes, the configurator's price
 * components, the project's contacts, the customer's entries and the fabrics used. It can also
 * save that HTML with its images to disk. Callers set CurrentSofa, CustomerOrderInfo, FullPrice
 * and the textures before calling CreateHtml or SaveFileToConfigFolder. CreateHtml fills an
 * HtmlTagData step by step, and HtmlExportComponent turns it into markup. SaveFileToConfigFolder
 * writes the images as JPG files next to the HTML and points the image references at those files.
 */
using PelraTro.SelteVelCore.Api2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.SelteVelCore.ApiNew;
using NaughtyAttributes;
using UnityEngine;
using Windows.DescriptionWindow.Description;
using Windows.DownPanel;
using PelraTro.SelteVelCore;

namespace Windows.DescriptionWindow
{
    public class SofaHtmlOrderMaker : MonoBehaviour
    {
        [SerializeField] 
        public Texture2D _logoImage;
        [SerializeField]
        private ConfiguratorTab _configuratorTab;
        [SerializeField]
        private HtmlExportComponent _htmlExportComponent;
        /// <summary>
        /// Defines which rows the model table gets and in what order, and whether each value comes
        /// from the product attributes or the configurator.
        /// </summary>
        [SerializeField, ReorderableList()]
        private SofaAttributeExport[] _attributeModel; 
        
        public float FullPrice { get; set; }
        public SofaEntry CurrentSofa { get; set; }
        public CustomerOrderInfo CustomerOrderInfo { get; set; }
        public Texture2D SofaScreenCupTexture { get; set; }
        public Texture2D ProjectTexture { get; set; }

        /// <summary>
        /// The folder is deleted and recreated on each call, so only the latest export remains. Any
        /// exception is logged and an empty string is returned in place of the file path.
        /// </summary>
        public string SaveFileToConfigFolder()
        {
            try
            {
                string html = CreateHtml(CurrentSofa);
                var saveFolder = Path.Combine(DataContainer.PathToSaveFolder(), "lastExportOrder");
                if (Directory.Exists(saveFolder))
                {
                    Directory.Delete(saveFolder, true);
                }

                Directory.CreateDirectory(saveFolder);
                html = UpdateAndSaveImage(html, saveFolder);
                var filepath = Path.Combine(saveFolder, "export_last_order.html");
                File.WriteAllText(filepath, html);
                return filepath;
            }
            catch (Exception _e)
            {
                Debug.LogException(new Exception("SofaHtmlOrderMaker.SaveFileToConfigFolder - " + _e));
            }

            return "";
        }
        /// <summary>
        /// Each texture is saved first and its "cid:" reference then rewritten, so the HTML opens
        /// with images from the same folder.
        /// </summary>
        private string UpdateAndSaveImage(string htmlText, string saveFolder)
        {
            string h = htmlText;
            SaveImageToFile(ProjectTexture, saveFolder, "image_project");
            h = ReplaceCid(h, "image_project");
            
            SaveImageToFile(SofaScreenCupTexture, saveFolder, "image_sofa");
            h = ReplaceCid(h, "image_sofa");
            
            SaveImageToFile(_logoImage, saveFolder, "image_seltevel");
            h = ReplaceCid(h, "image_seltevel");
            return h;
        }

        /// <summary>
        /// e.g. "cid:image_sofa" becomes "image_sofa.jpg", matching the file name SaveImageToFile
        /// writes.
        /// </summary>
        private string ReplaceCid(string html, string nameReplace)
        {
            var cidText = "cid:" + nameReplace;
            return html.Replace(cidText, nameReplace+".jpg");
        }
        
        private void SaveImageToFile(Texture2D texture2D, string saveFolder, string nameFile)
        {
            // A missing texture writes no file.
            if (texture2D == null)
            {
                return;
            }
            byte[] bytes = texture2D.EncodeToJPG();
            var filepath = Path.Combine(saveFolder, nameFile+".jpg");
            File.WriteAllBytes(filepath, bytes);
        }
        
        public string CreateHtml(SofaEntry sofa = null)
        {
            if (sofa == null)
            {
                sofa = CurrentSofa;
            }
            // Product attributes plus the sofa's name and manufacturer; the configurator's pairs
            // come separately.
            Dictionary<string, NameValuePair> attributes = CreatePairsAttributes(sofa);
            Dictionary<string, NameValuePair> updatedAttributes = _configuratorTab.GetPriceComponentsPairs();
            HtmlTagData tagData = new HtmlTagData()
            {
                date = DateTime.Now.ToString(),
                price_order = GetPriceLine(),
                imageSelteVel = _logoImage,
                imageSofa = SofaScreenCupTexture,
                imageProject = ProjectTexture,
            };
            
            // Must run before InsertProjectInfo, which reads telephone_order to build the order
            // number.
            InsertCustomerOrderInfo(tagData, this.CustomerOrderInfo);
            InsertProjectInfo(tagData, sofa);
            InsertModelTableData(tagData, attributes, updatedAttributes);
            InsertFabrics(tagData, sofa);

            return _htmlExportComponent.MakeHtml(tagData);
        }

        private void InsertProjectInfo(HtmlTagData tagData, SofaEntry sofa)
        {
            var projectData = Session.SessionInfo.ProjectsCollection.GetProjectByProductId(sofa.productId);
            if (projectData != null)
            {
                List<ContactMailJsonData> contactMailsJson = null;
                // Contacts are stored as a JSON string in the project's attributes. A missing or
                // empty value leaves the list empty.
                if (projectData.TryGetAttribute(ProjectAttributesKeys.Contacts, out var contactsJsonString) && !String.IsNullOrEmpty(contactsJsonString))
                {
                    contactMailsJson = new Deserializer().Deserialize<List<ContactMailJsonData>>(contactsJsonString);
                }

                var productId = projectData.Id;
                var productDate = DateTime.Now;
                if (contactMailsJson == null || contactMailsJson.Count == 0)
                {
                    contactMailsJson = new List<ContactMailJsonData>();
                }
                
                // Only the first contact supplies the project phone and comment.
                var contact = contactMailsJson.FirstOrDefault();
                if (contact != null)
                {
                    string last2NumbersPhone = "XX";
                    var telephoneOrder = tagData.telephone_order;
                    tagData.telephone_project = contact.phone_number;

                    if (!String.IsNullOrEmpty(telephoneOrder) && telephoneOrder.Length >= 2)
                    {
                        last2NumbersPhone = telephoneOrder.Substring(telephoneOrder.Length - 2, 2);
                    }

                    // Project id, day and month, time, and the last two digits of the customer
                    // phone, e.g. id 17 at 14:07 on 5 March with a phone ending 42 gives
                    // "17-0503-1407-42". A phone with fewer than 2 characters uses "XX".
                    tagData.order_number = $"{productId}-{productDate:ddMM-HHmm}-{last2NumbersPhone}";
                    tagData.comment_project = contact.info;
                }
                
                
                
                // Without a contact no suffix is added, e.g. "17-0503-1407".
                if (String.IsNullOrEmpty(tagData.order_number))
                {
                    tagData.order_number = $"{productId}-{productDate:ddMM-HHmm}";
                }

                if (this.CustomerOrderInfo != null)
                {
                    // Every contact's email is copied, or an empty array when there are none.
                    this.CustomerOrderInfo.project_emails = contactMailsJson.Select(x=>x.email).ToArray();
                }
            }
        }

        private void InsertCustomerOrderInfo(HtmlTagData tagData, CustomerOrderInfo customerOrderInfo)
        {
            // Without customer info the order fields stay unset. A contact then still produces an
            // order number ending in "XX".
            if (customerOrderInfo == null)
            {
                Debug.LogError("CustomerOrderInfo is empty");
                return;
            }
            tagData.full_name_order = customerOrderInfo.fullName;
            tagData.email_order = customerOrderInfo.email;
            tagData.telephone_order = customerOrderInfo.telephone;
            tagData.comment_order = customerOrderInfo.comment;
        }

        private string GetPriceLine()
        {
            // FullPrice in default float formatting, e.g. 14000 gives "14000 .–".
            return $"{FullPrice} .–";
        }

        private void InsertModelTableData(HtmlTagData tagData, Dictionary<string, NameValuePair> dictAttributes,
            Dictionary<string, NameValuePair> dictConfigurator)
        {
            List<HtmlTableData> models = new List<HtmlTableData>();
            foreach (var sofaAttribute in _attributeModel)
            {
                var dict = dictAttributes;
                switch (sofaAttribute.exportDataFrom)
                {
                    case ExportDataFrom.SofaAttribute:
                        dict = dictAttributes;
                        break;
                    case ExportDataFrom.FromConfigurator:
                        dict = dictConfigurator;
                        break;
                    default:
                        // An unknown source throws out of CreateHtml; SaveFileToConfigFolder
                        // catches and logs it.
                        throw new ArgumentOutOfRangeException();
                }
                
                // Attributes missing from the chosen dictionary are skipped, so the table holds
                // only rows that have values.
                if (dict.TryGetValue(sofaAttribute.attributeName, out NameValuePair val))
                {
                    models.Add(new HtmlTableData()
                    {
                        name = sofaAttribute.GetPrintName(),
                        value = val.value
                    });
                }
            }

            tagData.modelTableData = models;
        }

        private void InsertFabrics(HtmlTagData tagData, SofaEntry sofa)
        {
            var collections = new Dictionary<string, Fabric.CollectionData>();
            // Parts whose fabric is unknown, or has no collection in the current project, are left
            // out. Fabrics are grouped by collection id and added once per part, so a fabric on
            // two parts lists twice.
            foreach (var variantPart in sofa.parts)
            {
                if (DataContainer.Fabrics.ContainsKey(variantPart.fabricId))
                {
                    var fabric = DataContainer.Fabrics[variantPart.fabricId];
                    var collection = AppliedTilesItemsContainer.GetCollectionByFabricCurrentProject(fabric.productId);
                    if (collection != null)
                    {
                        if (!collections.TryGetValue(collection.id, out var data))
                        {
                            data = new Fabric.CollectionData();
                            collections.Add(collection.id, data);
                        }

                        data.collection = collection;
                        data.fabrics.Add(fabric);
                    }
                }
            }

            // The collection order from this sort decides the order of the fabric table rows.
            var collectionData = Fabric.SortCollectionsFabricsInDescriptionWindowTools.SortSetLastDecor(collections.Values);

            List<HtmlTableData> htmlTableDatas = new List<HtmlTableData>();
            foreach (var collection in collectionData)
            {
                foreach (var fabricEntry in collection.fabrics)
                {
                    htmlTableDatas.Add(new HtmlTableData()
                    {
                        name = fabricEntry.name,
                        value = fabricEntry.type.ToString()
                    });
                }
            }

            tagData.fabricTableData = htmlTableDatas;
        }
        
        private Dictionary<string, NameValuePair> CreatePairsAttributes(SofaEntry sofa)
        {
            Dictionary<string, NameValuePair> _dictionary = new Dictionary<string, NameValuePair>();

            // With no product entry the dictionary stays empty, and the name and manufacturer
            // pairs are not added either.
            if (sofa.ProductEntry == null)
            {
                return _dictionary;
            }

            foreach (var productEntryProductAttribute in sofa.ProductEntry.productDto.Attributes)
            { 
                var value = "";
                if (productEntryProductAttribute.Values != null &&
                    !productEntryProductAttribute.Values.Empty())
                {
                    // Only the first value of each attribute is used, or an empty string when it
                    // has none. A later attribute with the same name replaces an earlier one.
                    value = productEntryProductAttribute.Values.First().Value;
                }
                _dictionary[productEntryProductAttribute.Name] = new NameValuePair()
                {
                    name = productEntryProductAttribute.Name,
                    value = value
                };
            }

            // Added last, so "name" and "manufacturerName" override product attributes with the
            // same keys.
            InsertCustomAttributesInDictionary(sofa, _dictionary);
            
            return _dictionary;
        }

        private void InsertCustomAttributesInDictionary(SofaEntry sofa, Dictionary<string, NameValuePair> _dictionary)
        {
            AddCustomAttributes(_dictionary, new NameValuePair()
            {
                name = "name",
                value = sofa.name
            });
            AddCustomAttributes(_dictionary, new NameValuePair()
            {
                name = "manufacturerName",
                value = InfoFacade.GetManufacturerById(sofa.manufacturerId)
            });
        }

        private void AddCustomAttributes(Dictionary<string, NameValuePair> dict, NameValuePair pair)
        {
            // The indexer replaces any existing pair with the same name instead of throwing.
            dict[pair.name] = pair;
        }
    }
}
