using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Handler delegate that receives a ByteBuffer.
/// </summary>
public delegate void NetCall(ByteBuffer buffer);
