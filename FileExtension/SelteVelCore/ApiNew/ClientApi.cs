/*
 * Holds one shared set of endpoint descriptors, grouped by HTTP verb into Get, Post and Delete.
 * Each field pairs a request type and a reply type with a relative path, for NetworkSenderV1 or
 * NetworkSenderV2 to send. Singular and plural fields usually share a path and differ only in
 * sending or expecting one entry or an array. Descriptors with a third type argument take a URL
 * parameter and fit only the three-argument SendAsync overloads.
 */
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using Ru.Seltevel.Data.V2;

namespace FileExtension.SelteVelCore.ApiNew
{
	public static class ClientApi
	{	
		/// <summary>
		/// These are mutable public static fields created once, when ClientApi is first touched, so
		/// every caller shares the same three instances and reassigning one changes it for
		/// everyone.
		/// </summary>
		public static Get Get = new Get();
		public static Post Post = new Post();
		public static Delete Delete = new Delete();
	}
	
	public class Post
	{		
		public ApiPostMethod<global::CollectionEntry, global::CollectionEntry> collection = new ApiPostMethod<global::CollectionEntry, global::CollectionEntry>("collections");		
		public ApiPostMethod<global::CollectionEntry[], global::CollectionEntry[]> collections = new ApiPostMethod<global::CollectionEntry[], global::CollectionEntry[]>("collections");		
		public ApiPostMethod<global::FabricEntry, global::FabricEntry> fabric = new ApiPostMethod<global::FabricEntry, global::FabricEntry>("fabrics");		
		public ApiPostMethod<global::FabricEntry[], global::FabricEntry[]> fabrics = new ApiPostMethod<global::FabricEntry[], global::FabricEntry[]>("fabrics");		
		public ApiPostMethod<PelraTro.SelteVelCore.API.Data.UserData, PelraTro.SelteVelCore.API.Data.UserData> login = new ApiPostMethod<PelraTro.SelteVelCore.API.Data.UserData, PelraTro.SelteVelCore.API.Data.UserData>("login");		
		public ApiPostMethod<global::ManufacturerEntry, global::ManufacturerEntry> manufacturer = new ApiPostMethod<global::ManufacturerEntry, global::ManufacturerEntry>("manufacturers");		
		/// <summary>
		/// Declared as the base ApiMethod type although it holds an ApiPostMethod, so code reaching
		/// it through this field sees only ApiMethod members.
		/// </summary>
		public ApiMethod<global::ManufacturerEntry[], global::ManufacturerEntry[]> manufacturers = new ApiPostMethod<global::ManufacturerEntry[], global::ManufacturerEntry[]>("manufacturers");
		public ApiPostMethod<PelraTro.SelteVelCore.Data.Entry.SofaEntry, PelraTro.SelteVelCore.Data.Entry.SofaEntry> sofa = new ApiPostMethod<PelraTro.SelteVelCore.Data.Entry.SofaEntry, PelraTro.SelteVelCore.Data.Entry.SofaEntry>("sofas");
		/// <summary>
		/// Unlike the public fields around it, sofas is a get-only property and cannot be replaced
		/// after construction.
		/// </summary>
		public ApiPostMethod<PelraTro.SelteVelCore.Data.Entry.SofaEntry[], PelraTro.SelteVelCore.Data.Entry.SofaEntry[]> sofas { get;  } = new ApiPostMethod<PelraTro.SelteVelCore.Data.Entry.SofaEntry[], PelraTro.SelteVelCore.Data.Entry.SofaEntry[]>("sofas");
	}
	
	public class Delete
	{
		/// <summary>
		/// Deletes send NoParams and read the reply as a plain string; the entries ending in "/"
		/// take an IdUrlParamV1 to complete the path.
		/// </summary>
		public ApiDeleteMethod<NoParams, string, IdUrlParamV1> collections = new ApiDeleteMethod<NoParams, string, IdUrlParamV1>("collections/");
		public ApiDeleteMethod<NoParams, string, IdUrlParamV1> fabric = new ApiDeleteMethod<NoParams, string, IdUrlParamV1>("fabrics/");
		/// <summary>
		/// Has no URL parameter type and no trailing slash, so it targets the "fabrics" path itself
		/// through the two-argument overloads.
		/// </summary>
		public ApiDeleteMethod<NoParams, string> fabrics = new ApiDeleteMethod<NoParams, string>("fabrics");
		public ApiDeleteMethod<NoParams, string, IdUrlParamV1> manufacturers = new ApiDeleteMethod<NoParams, string, IdUrlParamV1>("manufacturers/");
		public ApiDeleteMethod<NoParams, string, IdUrlParamV1> sofas = new ApiDeleteMethod<NoParams, string, IdUrlParamV1>("sofas/");
	}
	
	public class Get
	{
		/// <summary>
		/// Ends in "/" yet has no URL parameter type, so only the two-argument SendAsync overloads
		/// accept it.
		/// </summary>
		public ApiGetMethod<NoParams, global::CollectionEntry> collection = new ApiGetMethod<NoParams, global::CollectionEntry>("collections/");
		public ApiGetMethod<NoParams, global::CollectionEntry[]> collections = new ApiGetMethod<NoParams, global::CollectionEntry[]>("collections");
		/// <summary>
		/// Takes the UrlParam base type rather than IdUrlParamV1, so any UrlParam subtype can be
		/// passed as the URL parameter.
		/// </summary>
		public ApiGetMethod<NoParams, global::FabricEntry, UrlParam> fabric = new ApiGetMethod<NoParams, global::FabricEntry, UrlParam>("fabrics/");
		public ApiGetMethod<NoParams, global::FabricEntry[]> fabrics = new ApiGetMethod<NoParams, global::FabricEntry[]>("fabrics");
		public ApiGetMethod<NoParams, Wow.Common.Data.HistoryChange> history_last = new ApiGetMethod<NoParams, Wow.Common.Data.HistoryChange>("history/last");
		public ApiGetMethod<NoParams, Wow.Common.Data.HistoryChange[]> history_updates = new ApiGetMethod<NoParams, Wow.Common.Data.HistoryChange[]>("history/updates");
		/// <summary>
		/// Uses the same "manufacturers" path as manufacturers but reads the reply as one entry
		/// instead of an array.
		/// </summary>
		public ApiGetMethod<NoParams, global::ManufacturerEntry> manufacturere = new ApiGetMethod<NoParams, global::ManufacturerEntry>("manufacturers");
		public ApiGetMethod<NoParams, global::ManufacturerEntry[]> manufacturers = new ApiGetMethod<NoParams, global::ManufacturerEntry[]>("manufacturers");
		public ApiGetMethod<NoParams, PelraTro.SelteVelCore.Data.Entry.SofaEntry, IdUrlParamV1> sofa = new ApiGetMethod<NoParams, PelraTro.SelteVelCore.Data.Entry.SofaEntry, IdUrlParamV1>("sofas/");
		public ApiGetMethod<NoParams, PelraTro.SelteVelCore.Data.Entry.SofaEntry[]> sofas { get; } = new ApiGetMethod<NoParams, PelraTro.SelteVelCore.Data.Entry.SofaEntry[]>("sofas");
	}
}
