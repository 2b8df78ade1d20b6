/*
 * Builds the protobuf file descriptor for the message types Auth, Key, Servers, Timestamp, Role,
 * RoleChange, Room, JoinSuccess, PlayerInitInfo, PlayerPos and Kill, and exposes it through a
 * read-only static property. The static constructor decodes an embedded base64 payload into
 * descriptor bytes. It then passes them, with a table linking each CLR type to its parser and
 * property names, to FromGeneratedCode.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
public static class V1Reflection {

  #region Descriptor
  /// <summary>
  /// Reading this property first runs the static constructor, so callers get the built descriptor.
  /// If construction threw, every access raises TypeInitializationException instead.
  /// </summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  /// <summary>
  /// Assigned only once, inside the static constructor.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  static V1Reflection() {
    // The chunks are joined into a single base64 string before decoding. A malformed string makes
    // FromBase64String throw FormatException, which surfaces as a TypeInitializationException on
    // first use of the class.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
      "Cgh2MS5wcm90byJmCgRBdXRoEgwKBHVkaWQYASABKAkSDwoHZ2FtZV9pZBgC",
      "IAEoCRIUCgxnYW1lX3ZlcnNpb24YAyABKAkSFgoObWljcm90aW1lc3RhbXAY",
      "BCABKAQSEQoJc2lnbmF0dXJlGAUgASgJIhIKA0tleRILCgNrZXkYASABKAki",
      "3QEKB1NlcnZlcnMSIAoHc2VydmVycxgBIAMoCzIPLlNlcnZlcnMuU2VydmVy",
      "Gq8BCgZTZXJ2ZXISDAoEbmFtZRgBIAEoCRIMCgRwb3J0GAIgASgNEgoKAmlw",
      "GAMgASgJEigKBHR5cGUYBCABKA4yGi5TZXJ2ZXJzLlNlcnZlci5TZXJ2ZXJU",
      "eXBlEgwKBGNvbnYYBSABKA0SDAoEbG9hZBgGIAEoBRIPCgd2aXNpYmxlGAcg",
      "ASgIIiYKClNlcnZlclR5cGUSBwoDVENQEAASBwoDS0NQEAESBgoCV1MQAiI2",
      "CglUaW1lc3RhbXASFgoObWljcm90aW1lc3RhbXAYASABKAQSEQoJc2VydmVy",
      "X21zGAIgASgEIiUKBFJvbGUSCgoCaWQYASABKA0SEQoJcGxheWVyX2lkGAIg",
      "ASgNIjAKClJvbGVDaGFuZ2USEwoEcm9sZRgBIAEoCzIFLlJvbGUSDQoFbGVh",
      "dmUYAiABKAgiHAoEUm9vbRIUCgVyb2xlcxgBIAMoCzIFLlJvbGUiLgoLSm9p",
      "blN1Y2Nlc3MSCgoCaWQYASABKA0SEwoEcm9vbRgCIAEoCzIFLlJvb20iggEK",
      "DlBsYXllckluaXRJbmZvEg4KBnBsYXllchgBIAEoDRIMCgRwb3NYGAIgASgF",
      "EgwKBHBvc1kYAyABKAUSDAoEZGlyWBgEIAEoBRIMCgRkaXJZGAUgASgFEgwK",
      "BG5hbWUYBiABKAkSDAoEc2tpbhgHIAEoDRIMCgR0aW1lGAggASgEInAKCVBs",
      "YXllclBvcxIOCgZwbGF5ZXIYASABKA0SDAoEcG9zWBgCIAEoBRIMCgRwb3NZ",
      "GAMgASgFEgwKBGRpclgYBCABKAUSDAoEZGlyWRgFIAEoBRINCgVzY29yZRgG",
      "IAEoDRIMCgR0aW1lGAcgASgEIiQKBEtpbGwSDAoEZnJvbRgBIAEoDRIOCgZr",
      "aWxsZWQYAiABKA1iBnByb3RvMw=="));
    // The empty array means this descriptor depends on no other files. Each GeneratedClrTypeInfo
    // lists a type's property names in field order; its trailing slots hold oneof names, nested
    // enum types and nested message types. Only Servers uses the nested slots, for Server and its
    // ServerType enum. Key_ and Servers_ carry an underscore because C# forbids a member named
    // like its enclosing type.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::Auth), global::Auth.Parser, new[]{ "Udid", "GameId", "GameVersion", "Microtimestamp", "Signature" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Key), global::Key.Parser, new[]{ "Key_" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Servers), global::Servers.Parser, new[]{ "Servers_" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Servers.Types.Server), global::Servers.Types.Server.Parser, new[]{ "Name", "Port", "Ip", "Type", "Conv", "Load", "Visible" }, null, new[]{ typeof(global::Servers.Types.Server.Types.ServerType) }, null) }),
          new pbr::GeneratedClrTypeInfo(typeof(global::Timestamp), global::Timestamp.Parser, new[]{ "Microtimestamp", "ServerMs" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Role), global::Role.Parser, new[]{ "Id", "PlayerId" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::RoleChange), global::RoleChange.Parser, new[]{ "Role", "Leave" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Room), global::Room.Parser, new[]{ "Roles" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::JoinSuccess), global::JoinSuccess.Parser, new[]{ "Id", "Room" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::PlayerInitInfo), global::PlayerInitInfo.Parser, new[]{ "Player", "PosX", "PosY", "DirX", "DirY", "Name", "Skin", "Time" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::PlayerPos), global::PlayerPos.Parser, new[]{ "Player", "PosX", "PosY", "DirX", "DirY", "Score", "Time" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Kill), global::Kill.Parser, new[]{ "From", "Killed" }, null, null, null)
        }));
  }
  #endregion
}
#endregion
