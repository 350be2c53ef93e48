using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.WellKnownTypes;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;
using UnityEngine;
using Xunit;

namespace PelraTro.Tests
{
    public class ProductConverterTests
    {
        /// <summary>
        /// A fixed timestamp gives the same created and updated dates on every run.
        /// </summary>
        private static readonly Timestamp Created = Timestamp.FromDateTime(new System.DateTime(2026, 1, 2, 0, 0, 0, System.DateTimeKind.Utc));

        private static TextureStorage Texture(ImageQuality quality, string path) =>
            new TextureStorage("content/" + path, path, quality) { hash = "h-" + path };

        public static ProductDto ServerSofa()
        {
            // The base sofa is built as an entry and then converted, so its dto holds what the
            // converter itself writes.
            var baseSofa = new SofaEntry
            {
                name = "Оскар",
                description = "Прямой диван",
                bundleName = "oscar.obj",
                bundleDownloadUrl = "models/oscar.obj",
                furniture_style = "Классика",
                typeOfFurniture = "Диван",
                parts = new List<SofaEntry.SofaPart>
                {
                    new SofaEntry.SofaPart { partName = "seat", fabricId = "12", tiling = new Vector2(2, 3), offset = new Vector2(0.5f, 0), angle = 90 },
                },
                texturesStorage = { [ImageQuality.FullSize] = Texture(ImageQuality.FullSize, "sofas/oscar.jpg") },
                ProductEntry = new ProductEntry { productDto = new ProductDto() },
                ProductEntryBase = new ProductEntry { productDto = new ProductDto() },
            };
            var baseDto = Converter.ToLegacyConverter.ConvertEntryToProduct(baseSofa);
            // Ids are set after conversion: base 70 / S-BASE, child 71 / S-71.
            baseDto.ProductId = 70;
            baseDto.OfferId = "S-BASE";

            // The child holds only category, ids, dates, one variant and its own style. Name,
            // model, parts and picture come from the base.
            var dto = new ProductDto
            {
                ProductId = 71, CategoryId = Converter.sofaId, OfferId = "S-71", BaseProduct = baseDto, CreatedAt = Created, UpdatedAt = Created,
                Variants = { new ProductVariantDto { Sid = 5, Price = 45000, Attributes = { Attribute("size", "200x90") } } },
            };
            // Overrides the base's "Классика".
            dto.Attributes.Add(Attribute("furniture_style", "Лофт"));
            return dto;
        }

        public static ProductAttributeDto Attribute(string name, string value) =>
            new ProductAttributeDto { Name = name, Values = { new ProductAttributeValueDto { Value = value } } };

        [Fact]
        public void ServerSofaBecomesEntryAndBackKeepingOnlyItsOwnAttributes()
        {
            var sofa = (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(ServerSofa());

            // Name comes from the base, OfferId from the child, BaseOfferId from the base and the
            // style from the child.
            Assert.Equal(("Оскар", "S-71", "S-BASE", "Лофт"), (sofa.name, sofa.OfferId, sofa.BaseOfferId, sofa.furniture_style));
            Assert.Equal(("oscar.obj", "models/oscar.obj"), (sofa.bundleName, sofa.bundleDownloadUrl));
            var part = Assert.Single(sofa.parts);
            Assert.Equal(("seat", "12", new Vector2(2, 3), new Vector2(0.5f, 0), 90f), (part.partName, part.fabricId, part.tiling, part.offset, part.angle));
            Assert.Equal("sofas/oscar.jpg", sofa.texturesStorage[ImageQuality.FullSize].Path);
            var variant = Assert.Single(sofa.VariantCollection);
            Assert.Equal((5, 45000f, "size", "200x90"), (variant.sid, variant.price, variant.name, variant.value));

            var back = Converter.ToLegacyConverter.ConvertEntryToProduct(sofa);
            // Only the child's own attribute goes back. The base's attributes stay in BaseProduct.
            Assert.Equal("Лофт", Assert.Single(back.Attributes).Values.Single().Value);
            Assert.Equal(5, Assert.Single(back.Variants).Sid);
            Assert.Equal("S-BASE", back.BaseProduct.OfferId);
        }

        [Fact]
        public void SofaCopyKeepsTheBaseOffer()
        {
            Scene.ModelStorage();
            var sofa = (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(ServerSofa());

            var copy = sofa.Clone(false);

            // The copy keeps both the base's and the child's offer ids.
            Assert.Equal("S-BASE", copy.BaseOfferId);
            Assert.Equal("S-71", copy.OfferId);
        }

        [Fact]
        public void SofaWithoutABaseProductOrPartsOfItsOwnConverts()
        {
            Scene.ModelStorage();
            var baseless = ServerSofa().BaseProduct;
            // The base dto is used on its own, with no base of its own.
            baseless.BaseProduct = null;
            (baseless.CategoryId, baseless.CreatedAt, baseless.UpdatedAt) = (Converter.sofaId, Created, Created);
            var sofa = (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(baseless);

            // Clone must also work without a base product.
            Assert.Equal("Оскар", sofa.Clone(false).name);
            var back = Converter.ToLegacyConverter.ConvertEntryToProduct(sofa);
            Assert.Null(back.BaseProduct);
            // With no base, the base sofa's own attributes are written directly on the product.
            Assert.Contains(back.Attributes, a => a.Name == "furniture_style" && a.Values.Single().Value == "Классика");

            // A child that adds only its own picture.
            var child = ServerSofa();
            child.Attributes.Add(Converter.ToLegacyConverter.ConvertEntryToProduct(new SofaEntry
            {
                texturesStorage = { [ImageQuality.FullSize] = Texture(ImageQuality.FullSize, "sofas/oscar-blue.jpg") },
                ProductEntryBase = new ProductEntry { productDto = new ProductDto() },
            }).Attributes.Single(a => a.Name == "texture_storage"));
            var variant = (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(child);
            // The child's picture replaces the base's, while the parts still come from the base.
            Assert.Equal("sofas/oscar-blue.jpg", variant.texturesStorage[ImageQuality.FullSize].Path);
            Assert.Equal("seat", Assert.Single(variant.parts).partName);
        }

        [Fact]
        public void FabricAndCollectionSurviveTheRoundTrip()
        {
            var fabric = new FabricEntry
            {
                productId = 12, OfferId = "F-12", name = "Velvet Blue", description = "Бархат", brand = "Seltevel",
                colors = new[] { UIColors.синий }, tags = new[] { FabricTag.Hit, FabricTag.EasyClean },
                careList = new[] { FabricCare.чистка }, detailsList = new[] { FabricDetail.мягкость },
                manufacturerIds = new[] { "Фабрика" }, storeMinimumOrder = 3, storePrice = 1200,
                textureApplyingSize = new Vector3(32, 16, 0), textureApplyingGlossiness = 0.5f, textureApplyingAsSteady = true,
                texturesStorage = { [ImageQuality.FullSize] = Texture(ImageQuality.FullSize, "rapports/blue.jpg") },
            };
            var collection = new CollectionEntry
            {
                productId = 30, OfferId = "C-30", name = "Velvet", brand = "Seltevel", caption = "Новинка",
                fabricIds = new[] { "12" }, manufacturerId = new[] { "Фабрика" },
                texturesStorage = { [ImageQuality.HQ] = Texture(ImageQuality.HQ, "collections/velvet.jpg") },
            };

            var fabricDto = Converter.ToLegacyConverter.ConvertEntryToProduct(fabric);
            var collectionDto = Converter.ToLegacyConverter.ConvertEntryToProduct(collection);
            // The entry type decides the category: fabric or fabric collection.
            Assert.Equal((Converter.fabricId, Converter.fabricCollectionId), (fabricDto.CategoryId, collectionDto.CategoryId));

            var fabricBack = (FabricEntry)Converter.ToLegacyConverter.ConvertProductToEntry(fabricDto);
            Assert.Equal(("Velvet Blue", "F-12", "Seltevel", 3, 1200f), (fabricBack.name, fabricBack.OfferId, fabricBack.brand, fabricBack.storeMinimumOrder, fabricBack.storePrice));
            Assert.Equal(fabric.colors, fabricBack.colors);
            Assert.Equal(fabric.tags, fabricBack.tags);
            Assert.Equal(fabric.careList, fabricBack.careList);
            Assert.Equal(fabric.detailsList, fabricBack.detailsList);
            Assert.Equal((new Vector3(32, 16, 0), 0.5f, true), (fabricBack.textureApplyingSize, fabricBack.textureApplyingGlossiness, fabricBack.textureApplyingAsSteady));
            // The hash survives along with the path.
            Assert.Equal("h-rapports/blue.jpg", fabricBack.texturesStorage[ImageQuality.FullSize].hash);

            var collectionBack = (CollectionEntry)Converter.ToLegacyConverter.ConvertProductToEntry(collectionDto);
            Assert.Equal(("Velvet", "Новинка", "Seltevel"), (collectionBack.name, collectionBack.caption, collectionBack.brand));
            Assert.Equal(new[] { "12" }, collectionBack.fabricIds);
            Assert.Equal("collections/velvet.jpg", collectionBack.texturesStorage[ImageQuality.HQ].Path);
        }

        [Fact]
        public void FabricReadsGlossinessFromTheServerTextureConfig()
        {
            var dto = Converter.ToLegacyConverter.ConvertEntryToProduct(new FabricEntry { productId = 13, OfferId = "F-13", name = "Linen" });
            // The server's texture_config replaces what the entry wrote, using the keys size,
            // glossiness and asSteady.
            dto.Attributes.Single(a => a.Name == "texture_config").Values[0].Value =
                "{\"size\":{\"x\":50,\"y\":40,\"z\":1},\"glossiness\":0.3,\"asSteady\":true}";

            var fabric = (FabricEntry)Converter.ToLegacyConverter.ConvertProductToEntry(dto);

            // All three values are read back from that JSON.
            Assert.Equal((new Vector3(50, 40, 1), 0.3f, true), (fabric.textureApplyingSize, fabric.textureApplyingGlossiness, fabric.textureApplyingAsSteady));
        }
    }
}
