/*
 * Builds the protobuf file descriptor for the disk messages once per process and exposes it
 * through a static property. The static constructor decodes an embedded serialized descriptor and
 * links it to the Timestamp well-known type's descriptor as a dependency. It then maps one enum
 * and two message classes onto their CLR types, parsers and property names. Reading Descriptor
 * first runs that constructor, so callers get a built descriptor.
 */
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ru.Seltevel.Data.V2 {

  /// <summary>Holder for reflection information generated from v2/disk.proto</summary>
  public static partial class DiskReflection {

    #region Descriptor
    /// <summary>File descriptor for v2/disk.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor, so it is set before any outside code can read it.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static DiskReflection() {
      // The Base64 chunks are joined and decoded into one serialized descriptor; its fields must
      // stay in step with the name arrays below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg12Mi9kaXNrLnByb3RvEhBydS5zb3V6bS5kYXRhLnYyGh9nb29nbGUvcHJv",
            "dG9idWYvdGltZXN0YW1wLnByb3RvItACCgtEaXNrSXRlbUR0bxIvCgR0eXBl",
            "GAEgASgOMiEucnUuc291em0uZGF0YS52Mi5EaXNrSXRlbVR5cGVEdG8SDAoE",
            "bmFtZRgCIAEoCRIMCgRwYXRoGAMgASgJEhQKCnB1YmxpY191cmwYBCABKAlI",
            "ABIrCgdjcmVhdGVkGAUgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFt",
            "cBIsCghtb2RpZmllZBgGIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3Rh",
            "bXASDgoEc2l6ZRgHIAEoBUgBEjYKCV9lbWJlZGRlZBgKIAEoCzIhLnJ1LnNv",
            "dXptLmRhdGEudjIuRGlza0VtYmVkZGVkRHRvSAJCFQoTcHVibGljX3VybF9v",
            "cHRpb25hbEIPCg1zaXplX29wdGlvbmFsQhMKEWVtYmVkZGVkX29wdGlvbmFs",
            "Ij8KD0Rpc2tFbWJlZGRlZER0bxIsCgVpdGVtcxgBIAMoCzIdLnJ1LnNvdXpt",
            "LmRhdGEudjIuRGlza0l0ZW1EdG8qLgoPRGlza0l0ZW1UeXBlRHRvEggKBG5v",
            "bmUQABIICgRmaWxlEAESBwoDZGlyEAJiBnByb3RvMw=="));
      // Arguments are the decoded bytes, Timestamp as a dependency, the enum type, and one entry
      // per message with its parser, property names in field order and oneof names (three for
      // DiskItemDto).
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Ru.Seltevel.Data.V2.DiskItemTypeDto), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.DiskItemDto), global::Ru.Seltevel.Data.V2.DiskItemDto.Parser, new[]{ "Type", "Name", "Path", "PublicUrl", "Created", "Modified", "Size", "Embedded" }, new[]{ "PublicUrlOptional", "SizeOptional", "EmbeddedOptional" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Ru.Seltevel.Data.V2.DiskEmbeddedDto), global::Ru.Seltevel.Data.V2.DiskEmbeddedDto.Parser, new[]{ "Items" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
