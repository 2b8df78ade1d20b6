/*
 * Constants for 16-bit message tags, the same type as ByteBuffer's msgTag field. Low values cover
 * auth, server lists and room control, and values from 0x29 tag player data.
 */
using System;


public struct MsgTag
{
    public const UInt16 Auth = 0x01;
    public const UInt16 Key = 0x02;
    public const UInt16 Servers = 0x03;
    public const UInt16 ServersReq = 0x04;
    public const UInt16 Timestamp = 0x05;
    public const UInt16 JoinSuccess = 0x06;
    public const UInt16 RoomClose = 0x07;
    public const UInt16 RoomStart = 0x08;
    public const UInt16 RoleChange = 0x09;
    //--------------------------逻辑----
    public const UInt16 PlayerInitInfo = 0x29;
    public const UInt16 PlayerPos = 0x2A;
}
