/*
 * Connects to a server over a KCP UDP socket, frames outgoing protobuf messages, and unpacks
 * incoming byte streams into tagged messages. ConnectServer resolves the host and picks an address
 * family, then starts a background thread. That thread connects, then calls the socket's Update
 * every 10 ms. Received bytes come in through the socket callback into OnReceive, which cuts them
 * into messages. Connection states and messages are queued as pooled ByteBuffer events on NetMgr,
 * tagged with this socket's index. Each frame starts with a 16-bit length, sent in reversed byte
 * order, and a one-byte tag.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using pb_proto;

public class GameSocket
{
	/// <summary>
	/// Static, so one lock is shared by every GameSocket instance even though each instance has its
	/// own buffer queue.
	/// </summary>
	static readonly object m_lockObject = new object (); 
	/// <summary>
	/// Serializes the socket pump in ConnectThread, which also runs OnReceive, with Close.
	/// </summary>
	private readonly object m_lockReceive = new object ();
	private int nSocketIndex;
	private string strServerUrl = "0.0.0.0";
	private int nPort = 10086;
	private int nTimeOut = 5000;//ms
    private KcpProject.v2.UdpSocket clientSocket;
	private bool bConnected = false;
	private bool bWaitConnect = false;
	private const int MAX_BUFF_READ = 10*1024;	//max buff
	private byte[] byteReadBuffer = new byte[MAX_BUFF_READ];
	//read
	private MemoryStream memStreamRecive = null;
	private BinaryReader reader = null;
	//send
	private MemoryStream memStreamSend = null;
	private BinaryWriter writer = null;
	private Google.Protobuf.CodedOutputStream protoWriter = null;
	/// <summary>
	/// Pool of event objects, refilled by SetFreeBuff after NetMgr consumes an event.
	/// DefaultBuffCount starts at 10 and goes up by one each time GetFreeBuff finds the pool empty.
	/// </summary>
	private Queue freeBuffQueue = new Queue();
	private Int32 DefaultBuffCount = 10;
	/// <summary>
	/// Taken from the first resolved address; set to IPv6 when the lookup returns no addresses.
	/// </summary>
	private System.Net.Sockets.AddressFamily AddressFamilyType;
	//
	private Thread myThread;
	private NetCall call = null;//直接设置成员变量，bug少
	public GameSocket(int nIndex)
	{
		nSocketIndex = nIndex;
		InitFreeBuff(DefaultBuffCount);
	}
	~GameSocket()
	{
		Close ();
	}

	//主动关闭网络，选角色时注销返回
	public bool DisConnect()
	{
		Close ();
		return true;
	}
	//client to server
	public bool ConnectServer(string strSerUrl,int port,int timeOut = 5000)
	{
		// Returns true once the connect thread has started; whether the connection succeeds is
		// reported later as a CONNECTED or ERROR event.
		bool bRet = false;
		try
		{
			if(bConnected)
			{
				Debug.LogWarning("GameSocket.ConnectServer already connected");
				return bRet;
			}
			if(bWaitConnect)
			{
				Debug.LogWarning("GameSocket.ConnectServer already waiting connected");
				return bRet;
			}
			// Close nulls clientSocket, so ConnectThread builds a new socket and new streams
			// instead of reusing the old ones.
			Close();//current socket has connected ,close this connected then connect again,
			//set parm
			strServerUrl = strSerUrl;
			nPort = port;
			nTimeOut = timeOut;
			
			bWaitConnect = true;
			OnMsgEvent(NetMsgType.MsgType_WaitConnect);
			try
			{
				//解析域名
				IPAddress[] ips =  Dns.GetHostAddresses(strServerUrl);
				if(ips.Length > 0){
					for(int i =0 ;i < ips.Length;++i){
						Debug.Log(" ******** SocketClient : address ["+(i).ToString()+"] = " + ips[i].AddressFamily.ToString());
					}
					if(ips[0].AddressFamily == AddressFamily.InterNetworkV6)
					{
						AddressFamilyType = AddressFamily.InterNetworkV6;
					}
					else
					{
						AddressFamilyType = AddressFamily.InterNetwork;
					}
				}else
				{
					AddressFamilyType = AddressFamily.InterNetworkV6;
				}
			}
			catch(Exception exx)
			{
				Debug.LogError("****** SocketClient Error on Dns.GetHostAddresses: " + exx.Message);
				Close();
				OnMsgEvent(NetMsgType.MsgType_ET_ERROR);
				return bRet;
			}
			myThread = new Thread(new ThreadStart(ConnectThread));
			myThread.IsBackground = true;
			myThread.Start();
			bRet = true;
		}
		catch(Exception ex)
		{
			Close();
			OnMsgEvent(NetMsgType.MsgType_ET_ERROR);
			Debug.LogError("ConnectServer 连接发生错误 Exception msg:"+ex.Message);
			Debug.LogError("****** SocketClient Error on Dns.GetHostAddresses: " + ex.Message);
			bRet = false;
		}
		return bRet;
	}
	protected void ConnectThread()
	{
		// Builds the socket together with the streams, so the streams exist only while
		// clientSocket is non-null.
		if (clientSocket == null) {
			clientSocket = new KcpProject.v2.UdpSocket ((byte[] buf) => {
				OnReceive (buf, buf.Length);
			});
			memStreamRecive = new MemoryStream ();
			reader = new BinaryReader (memStreamRecive);
			memStreamSend = new MemoryStream ();
			writer = new BinaryWriter (memStreamSend);
			protoWriter = new Google.Protobuf.CodedOutputStream(memStreamSend);
		}

		memStreamRecive.SetLength(0);
		memStreamRecive.Position = 0;

		try
		{
			clientSocket.Connect(AddressFamilyType, strServerUrl, (UInt16)nPort);
		}
		catch(Exception ex)
		{
			// Ends this thread with an error event, and clears the wait so a later ConnectServer
			// can try again.
			Debug.LogError("ConnectThread Exception msg:" + ex.Message);
			bWaitConnect = false;
			OnMsgEvent(NetMsgType.MsgType_ET_ERROR);
			return;
		}
		bConnected = true;
		OnMsgEvent(NetMsgType.MsgType_ET_CONNECTED);
		bWaitConnect = false;
		// Drives the socket until Close aborts this thread. Close takes the same lock, so the socket
		// and the receive stream are not released while OnReceive is unpacking.
		while (true)
		{
			lock (m_lockReceive)
			{
				// After Close has cleared the socket, this check ends the loop on its next pass.
				if (clientSocket == null)
					return;
				clientSocket.Update ();
			}
			Thread.Sleep(10);
		}
	}

	/// <summary>
	/// Swaps the two bytes, for example 0x1234 becomes 0x3412. BinaryWriter writes little-endian,
	/// so the length goes on the wire high byte first.
	/// </summary>
	public static UInt16 ReverseBytes(UInt16 value) 
	{
		return (UInt16)((value & 0xFFU) << 8 | (value & 0xFF00U) >> 8);
	}

	public bool Send(Google.Protobuf.IMessage message,int tag)
	{
		bool bRet = false;
		try
		{
			if(clientSocket != null && bConnected)
			{
				bRet = true;
				//data
				memStreamSend.Position = 0;
				memStreamSend.SetLength(0);
				if(message == null)
					writer.Write((UInt16 )0 );
				else
					writer.Write(ReverseBytes((UInt16)message.CalculateSize()) );
				writer.Write((byte)tag);
				writer.Flush();
				if(message != null)
				{
					message.WriteTo(protoWriter);
					protoWriter.Flush();
				}
				// protoWriter writes into memStreamSend and is flushed first, so the array holds
				// the header followed by the body.
				byte[] buffer = memStreamSend.ToArray();
				clientSocket.Send(buffer);
			}else
			{
				// Reaching here while bConnected is still true means the socket was lost, so it is
				// closed and a reconnect event is raised.
				if(bConnected)
				{
					Close();
					OnMsgEvent(NetMsgType.MsgType_ET_RECONNECT);
				}
				Debug.LogError("gamesocke send error not connected----->>false");
			}
		}
		catch(Exception ex)
		{
			Debug.LogError("Send error Exception msg："+ex.Message);
			Close();
			OnMsgEvent(NetMsgType.MsgType_ET_DISCONNECT);
		}
		return bRet;
	}
	//udp回调
	protected void OnReceive(byte[] bytes, int nSize)
	{
		// Appends the new chunk after any leftover partial frame, then parses from the start. For
		// example, one full frame followed by half of another delivers the first frame; the second
		// frame's header is rewound so it is re-read with the rest of its bytes next time.
		memStreamRecive.Seek(0, System.IO.SeekOrigin.End);
		memStreamRecive.Write(bytes, 0, nSize);
		//Reset to position 0 for reading
		memStreamRecive.Seek(0, System.IO.SeekOrigin.Begin);

		//Is there enough bytes to read the header(我们规定所有数据包应该都带16位数据长度信息)?
		while (RemainingBytes() >= NetMsgType.HeadLen)
		{
			//Read the header
			UInt16 msglen = ReverseBytes(reader.ReadUInt16());
			byte msgTag = reader.ReadByte();//tag==0为proto描述信息 > 0为enum

			//Is there enough bytes to read the remaining of the message?
			if (RemainingBytes() >= msglen)
			{
				//Read the data
				byte[] buffData = reader.ReadBytes(msglen);
				//Deliver the event
				OnMsgEvent(NetMsgType.MsgType_ET_RECIVE,buffData,msgTag); 
			}
			else
			{
				//Message is incomplete, rewind position to start of message
				memStreamRecive.Position = memStreamRecive.Position - NetMsgType.HeadLen;
				break;
			}
		}

		//Remaining message is incomplete, store for next socket receive

		byte[] buffRemain = reader.ReadBytes((int)RemainingBytes ());
		memStreamRecive.SetLength(0);
		memStreamRecive.Position = 0;
		memStreamRecive.Write (buffRemain, 0, buffRemain.Length);
	}
	//只要时间有剩余立马本帧就解开解完为止，没有则记录字节流剩余位置 用于下次使用
	private long RemainingBytes()
	{
		return memStreamRecive.Length - memStreamRecive.Position;
	}
    protected void OnMsgEvent(int nType, byte[] byteBuffs = null, UInt16 tag = 0)
	{
		// Each event is pooled. NetMgr is expected to hand the event back through SetFreeBuff once
		// it has used it.
		ByteBuffer buffData = GetFreeBuff ();
		buffData.msgType = nType;
		buffData.Buffer = byteBuffs;
		buffData.msgTag = tag;
		NetMgr.Instance.AddNetMsg (nSocketIndex, buffData);
	}
	protected void Close()
	{
		lock (m_lockReceive) {
			// Only a live connected socket is closed; the streams are released in every case.
			if (bConnected && clientSocket != null) {
				bConnected = false;
				bWaitConnect = false;
	            clientSocket.Close();
			}
			if (reader != null)
				reader.Close ();
			if (memStreamRecive != null)
				memStreamRecive.Close ();
			if (protoWriter != null) {
				protoWriter.Dispose();
			}
			if (writer != null)
				writer.Close ();
			if (memStreamSend != null)
				memStreamSend.Close ();
			reader = null;
			memStreamRecive = null;
			memStreamSend = null;
			writer = null;
			protoWriter = null;
			bConnected = false;
			clientSocket = null;
			bWaitConnect = false;
		}
		// The thread is aborted after the lock is released, so the pump loop is not left holding
		// m_lockReceive.
		if (myThread != null) {
			myThread.Abort ();
			myThread = null;
		}
	}
	private void InitFreeBuff(Int32 nCount)
	{
		for(int i = 0 ; i < nCount;++i)
		{
			NewFreeBuff();
		}
	}
	private void NewFreeBuff()
	{
		ByteBuffer buffFree = new ByteBuffer();
		lock(m_lockObject)
		{
			freeBuffQueue.Enqueue(buffFree);
		}
	}
	private ByteBuffer GetFreeBuff()
	{
		ByteBuffer buffFree = null;
		lock (m_lockObject) {
			if(freeBuffQueue.Count <= 0)
			{
				buffFree = new ByteBuffer();
				++DefaultBuffCount;
			}else
			{
				buffFree = (ByteBuffer)freeBuffQueue.Dequeue();
			}
		}
		return buffFree;
	}
	public void SetFreeBuff(ByteBuffer buffFree)
	{
		lock(m_lockObject)
		{
			//清除掉传递的byte引用
			buffFree.Buffer = null;
			// Dropping the byte reference first means pooled objects do not keep message data
			// alive.
			freeBuffQueue.Enqueue(buffFree);
		}
	}
	//call fun reg
	public void SetCallFun(NetCall _call)
	{
		// Stores the callback for callers to fetch through GetCallFun.
		call = _call;
	}
	public NetCall GetCallFun()
	{
		return call;
	}
}
