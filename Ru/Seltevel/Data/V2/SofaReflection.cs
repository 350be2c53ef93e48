/*
 * Builds the protobuf file descriptor for the sofa message types (SofaDto, SofaCreateRequest,
 * SofaPartDto, Vector2Dto, SofaPartTextureConfigDto, SofaGetAllResponse) and exposes it through a
 * static property. The static constructor decodes an embedded serialized descriptor and links it
 * to the Timestamp and common descriptors it imports. It then maps each message to its CLR type,
 * parser and property names. Reading Descriptor is what starts this construction, and the static
 * constructor runs only once.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ru.Seltevel.Data.V2 {

  /// <summary>Holder for reflection information generated from v2/sofa.proto</summary>
  public static partial class SofaReflection {
    #region Descriptor
    /// <summary>File descriptor for v2/sofa.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The CLR runs the static constructor before this getter's first use, so the field is
      // already set here. If construction threw, every access instead raises
      // TypeInitializationException.
      get { return descriptor; }
    }
    /// <summary>
    /// Set once, in the static constructor; nothing else in this class writes it.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this once, before the first static member access, and guards it against
    /// concurrent first use. It reads TimestampReflection.Descriptor and
    /// CommonReflection.Descriptor, so those classes initialize first. Their descriptors must exist
    /// before this file's imports can be resolved.
    /// </summary>
    static SofaReflection() {
      // The chunks only form valid base64 once joined, so they are concatenated before decoding.
      // The result is the serialized descriptor bytes. A damaged string throws FormatException
      // here, which fails type initialization for the whole class.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg12Mi9zb2ZhLnByb3RvEhBydS5zb3V6bS5kYXRhLnYyGh9nb29nbGUvcHJv",
            "dG9idWYvdGltZXN0YW1wLnByb3RvGg92Mi9jb21tb24ucHJvdG8ihAYKB1Nv",
            "ZmFEdG8SCgoCaWQYASABKAkSDAoEbmFtZRgCIAEoCRITCgtkZXNjcmlwdGlv",
            "bhgDIAEoCRIxCgptb2RlbF9maWxlGAQgASgLMh0ucnUuc291em0uZGF0YS52",
            "Mi5GaWxlSW5mb0R0bxIpCgVpbWFnZRgFIAEoCzIaLnJ1LnNvdXptLmRhdGEu",
            "djIuSW1hZ2VEdG8SEAoIZGlzYWJsZWQYBiABKAgSFwoPbWFudWZhY3R1cmVy",
            "X2lkGAcgASgJEh0KFXByb21vdGVfY29sbGVjdGlvbl9pZBgIIAEoCRIZChFk",
            "ZWZhdWx0X2ZhYnJpY19pZBgJIAEoCRIbChN0cmFuc2Zvcm1hdGlvbl90eXBl",
            "GAwgASgJEhkKEXR5cGVfb2ZfZnVybml0dXJlGA0gASgJEiwKBXBhcnRzGA4g",
            "AygLMh0ucnUuc291em0uZGF0YS52Mi5Tb2ZhUGFydER0bxIUCgxtdWx0aXB1",
            "cnBvc2UYDyABKAgSFgoOZnVybml0dXJlX2Zvcm0YECABKAkSFwoPZnVybml0",
            "dXJlX2dyb3VwGBEgASgJEhcKD2Z1cm5pdHVyZV9zdHlsZRgSIAEoCRIdChVh",
            "ZGRpdGlvbmFsX3Byb3BlcnRpZXMYEyADKAkSDgoGbGVuZ3RoGBQgASgCEg0K",
            "BXdpZHRoGBUgASgCEg4KBmhlaWdodBgWIAEoAhISCgpiZWRfbGVuZ3RoGBcg",
            "ASgCEhEKCWJlZF93aWR0aBgYIAEoAhISCgpiZWRfaGVpZ2h0GBkgASgCEhMK",
            "C3NlYXRfbGVuZ3RoGBogASgCEhIKCnNlYXRfd2lkdGgYGyABKAISEwoLc2Vh",
            "dF9oZWlnaHQYHCABKAISLgoKY3JlYXRlZF9hdBgdIAEoCzIaLmdvb2dsZS5w",
            "cm90b2J1Zi5UaW1lc3RhbXASLgoKdXBkYXRlZF9hdBgeIAEoCzIaLmdvb2ds",
            "ZS5wcm90b2J1Zi5UaW1lc3RhbXASGgoSbW9kZWxfc2NhbGVfZmFjdG9yGB8g",
            "ASgCItAEChFTb2ZhQ3JlYXRlUmVxdWVzdBIKCgJpZBgBIAEoCRIMCgRuYW1l",
            "GAIgASgJEhMKC2Rlc2NyaXB0aW9uGAMgASgJEhAKCGRpc2FibGVkGAYgASgI",
            "EhcKD21hbnVmYWN0dXJlcl9pZBgHIAEoCRIdChVwcm9tb3RlX2NvbGxlY3Rp",
            "b25faWQYCCABKAkSGQoRZGVmYXVsdF9mYWJyaWNfaWQYCSABKAkSGwoTdHJh",
            "bnNmb3JtYXRpb25fdHlwZRgMIAEoCRIZChF0eXBlX29mX2Z1cm5pdHVyZRgN",
            "IAEoCRIsCgVwYXJ0cxgOIAMoCzIdLnJ1LnNvdXptLmRhdGEudjIuU29mYVBh",
            "cnREdG8SFAoMbXVsdGlwdXJwb3NlGA8gASgIEhYKDmZ1cm5pdHVyZV9mb3Jt",
            "GBAgASgJEhcKD2Z1cm5pdHVyZV9ncm91cBgRIAEoCRIXCg9mdXJuaXR1cmVf",
            "c3R5bGUYEiABKAkSHQoVYWRkaXRpb25hbF9wcm9wZXJ0aWVzGBMgAygJEg4K",
            "Bmxlbmd0aBgUIAEoAhINCgV3aWR0aBgVIAEoAhIOCgZoZWlnaHQYFiABKAIS",
            "EgoKYmVkX2xlbmd0aBgXIAEoAhIRCgliZWRfd2lkdGgYGCABKAISEgoKYmVk",
            "X2hlaWdodBgZIAEoAhITCgtzZWF0X2xlbmd0aBgaIAEoAhISCgpzZWF0X3dp",
            "ZHRoGBsgASgCEhMKC3NlYXRfaGVpZ2h0GBwgASgCEhoKEm1vZGVsX3NjYWxl",
            "X2ZhY3RvchgfIAEoAiKeAQoLU29mYVBhcnREdG8SEQoJcGFydF9uYW1lGAEg",
            "ASgJEhEKCWZhYnJpY19pZBgCIAEoCRIsCgZ0aWxpbmcYAyABKAsyHC5ydS5z",
            "b3V6bS5kYXRhLnYyLlZlY3RvcjJEdG8SLAoGb2Zmc2V0GAQgASgLMhwucnUu",
            "c291em0uZGF0YS52Mi5WZWN0b3IyRHRvEg0KBWFuZ2xlGAUgASgCIiIKClZl",
            "Y3RvcjJEdG8SCQoBeBgBIAEoAhIJCgF5GAIgASgCIoUBChhTb2ZhUGFydFRl",
            "eHR1cmVDb25maWdEdG8SLAoGdGlsaW5nGAEgASgLMhwucnUuc291em0uZGF0",
            "YS52Mi5WZWN0b3IyRHRvEiwKBm9mZnNldBgCIAEoCzIcLnJ1LnNvdXptLmRh",
            "dGEudjIuVmVjdG9yMkR0bxINCgVhbmdsZRgDIAEoAiJoChJTb2ZhR2V0QWxs",
            "UmVzcG9uc2USKQoGdmFsdWVzGAEgAygLMhkucnUuc291em0uZGF0YS52Mi5T",
            "b2ZhRHRvEicKBHBhZ2UYAiABKAsyGS5ydS5zb3V6bS5kYXRhLnYyLlBhZ2VE",
            "dG9iBnByb3RvMw=="));
      // FromGeneratedCode parses the bytes and resolves imported types against the dependency
      // array, whose order matches the imports. Each GeneratedClrTypeInfo pairs a message, in
      // descriptor order, with its type, parser and C# property names in field order. The trailing
      // nulls register no oneofs, nested enums, extensions or nested types, and the outer nulls
      // register no file-level enums or extensions. For example, SofaDto lists 29 properties and
      // SofaCreateRequest 25, because the request lacks ModelFile, Image, CreatedAt and UpdatedAt.
      // SofaPartDto and SofaPartTextureConfigDto share Tiling, Offset and Angle, but only the part
      // adds PartName and FabricId.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::Ru.Seltevel.Data.V2.CommonReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.SofaDto), global::Ru.Seltevel.Data.V2.SofaDto.Parser, new[]{ "Id", "Name", "Description", "ModelFile", "Image", "Disabled", "ManufacturerId", "PromoteCollectionId", "DefaultFabricId", "TransformationType", "TypeOfFurniture", "Parts", "Multipurpose", "FurnitureForm", "FurnitureGroup", "FurnitureStyle", "AdditionalProperties", "Length", "Width", "Height", "BedLength", "BedWidth", "BedHeight", "SeatLength", "SeatWidth", "SeatHeight", "CreatedAt", "UpdatedAt", "ModelScaleFactor" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.SofaCreateRequest), global::Ru.Seltevel.Data.V2.SofaCreateRequest.Parser, new[]{ "Id", "Name", "Description", "Disabled", "ManufacturerId", "PromoteCollectionId", "DefaultFabricId", "TransformationType", "TypeOfFurniture", "Parts", "Multipurpose", "FurnitureForm", "FurnitureGroup", "FurnitureStyle", "AdditionalProperties", "Length", "Width", "Height", "BedLength", "BedWidth", "BedHeight", "SeatLength", "SeatWidth", "SeatHeight", "ModelScaleFactor" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.SofaPartDto), global::Ru.Seltevel.Data.V2.SofaPartDto.Parser, new[]{ "PartName", "FabricId", "Tiling", "Offset", "Angle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.Vector2Dto), global::Ru.Seltevel.Data.V2.Vector2Dto.Parser, new[]{ "X", "Y" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.SofaPartTextureConfigDto), global::Ru.Seltevel.Data.V2.SofaPartTextureConfigDto.Parser, new[]{ "Tiling", "Offset", "Angle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.SofaGetAllResponse), global::Ru.Seltevel.Data.V2.SofaGetAllResponse.Parser, new[]{ "Values", "Page" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
