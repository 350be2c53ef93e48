/*
 * Builds one shared ProductToLegacyConverter from an in-memory category service that maps the
 * fixed ids 1, 2 and 3 to the fabric collection, fabric and sofa category names.
 */
using System;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Data.Product;
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter;
using Google.Protobuf.WellKnownTypes;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.API
{
	public static class Converter
	{
		public const int fabricCollectionId = 1;
		public const int fabricId = 2;
		public const int sofaId = 3;

		public static ProductToLegacyConverter ToLegacyConverter { get; private set; }

		/// <summary>
		/// Runs once, before ToLegacyConverter is first read. Reading only the const ids does not
		/// trigger it, since consts are inlined at compile time.
		/// </summary>
		static Converter()
		{
			var serviceShareCategory = new CategoryServiceInMemory();
			serviceShareCategory.Put(new ProductCategoryDto()
			{
				Id = fabricCollectionId,
				Name = ProductCategoryNames.FABRIC_COLLECTION
			});
			serviceShareCategory.Put(new ProductCategoryDto()
			{
				Id = fabricId,
				Name = ProductCategoryNames.FABRIC
			});
			serviceShareCategory.Put(new ProductCategoryDto()
			{
				Id = sofaId,
				Name = ProductCategoryNames.SOFA
			});	
			
			ToLegacyConverter = ProductConverterByName.Create(serviceShareCategory);
		}
	}
}
