/*
 * A delegate that takes a ByteBuffer, which holds a message type, a 16-bit tag and raw bytes.
 */
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;

public delegate void NetCall(ByteBuffer buffer);

public class ByteBuffer
{
    public int msgType;
    public ushort msgTag;
    public byte[] Buffer;
}
