/*
 * Drives one NetMgr socket handle as a client connection. Connect creates the handle on first use,
 * starts connecting to addr and port, and registers HandleNetCall through SetSocketCall as the
 * handler for that handle's buffers. HandleNetCall turns status message types into the connected
 * flag and the ConnectEvent delegates. It passes data buffers to OnReciveMsg, which parses them
 * with the protobuf parser registered for their tag and calls the tag's handler. Send transmits
 * only while connected is true.
 */
using System.Collections.Generic;
using UnityEngine;
using Google.Protobuf;
using pb_proto;
public class NetServerBase
{

    public string addr;
    public uint port;

    public delegate void ConnectEvent();
    public ConnectEvent onConnected;
    public ConnectEvent onConnectFaild;
    public ConnectEvent onConnectError;
    public ConnectEvent onDisconnect;
    public ConnectEvent onConnecting;

    bool connected = false;
    /// <summary>
    /// -1 means no handle yet; if TcpNew also returns -1, the next Connect tries again, otherwise
    /// reconnects reuse the same handle.
    /// </summary>
    int idx = -1;
    public int timeOut = 5000;
    public ulong delay;

    /// <summary>
    /// Tag-to-message store filled by AddMsgSender, where a repeated tag overwrites, and read by
    /// RequestMsgSender, which gives null for unknown tags.
    /// </summary>
    Dictionary<ushort, IMessage> msgSenderDir = new Dictionary<ushort, IMessage>();
    /// <summary>
    /// 是否连接
    /// </summary>
    public bool IsConnected
    {
        get
        {
            return connected;
        }
    }
    public void Connect()
    {
        if (idx < 0)
        {
            idx = NetMgr.TcpNew();
        }

        // The connect result is ignored; connected only turns true when an MsgType_ET_CONNECTED
        // buffer reaches HandleNetCall.
        NetMgr.TcpConnect(idx, addr, (int)port, timeOut);
        // Needs a live NetMgr: unlike the static Tcp* calls, Instance is dereferenced here
        // directly.
        NetMgr.Instance.SetSocketCall(idx, HandleNetCall);

        delay = 0x98967FUL;
    }

    public void DisConnect()
    {
        // connected is left unchanged here; only HandleNetCall updates it.
        NetMgr.TcpShutDown(idx);
    }

    public void AddMsgSender(ushort tag, IMessage message)
    {
        if (msgSenderDir.ContainsKey(tag))
        {
            msgSenderDir[tag]=message;
        }
        else
        {
            msgSenderDir.Add(tag, message);
        }
    }
    public IMessage RequestMsgSender(ushort tag)
    {
        if (msgSenderDir.ContainsKey(tag))
        {
            return msgSenderDir[tag];
        }
            return null;
    }
    public bool Send(ushort tag, IMessage message = null)
    {
        // Returns false without sending until a MsgType_ET_CONNECTED message has set connected.
        if (!IsConnected)
        {
            return false;
        }

        string tmpSend = "tag = " + tag;
        if (message != null)
        {
            tmpSend += " Len = " + message.CalculateSize();
        }
        if (message != null)
        {
            tmpSend += " Message="+message.ToString();
        }
        // True only when NetMgr exists, idx is a known handle and the socket's Send succeeds.
        if (NetMgr.TcpSend(idx, message, tag))
        {
            Debug.Log("Send Succ. " + tmpSend);
            return true;
        }
        else
        {
            Debug.LogError("Send Error." + tmpSend);
            return false;
        }
    }
    //===================================================
    public delegate void MsgReciveEvent(IMessage message = null);

    Dictionary<ushort, KeyValuePair<MessageParser, MsgReciveEvent>> msgParserDir = new Dictionary<ushort, KeyValuePair<MessageParser, MsgReciveEvent>>();

    /// <summary>
    /// A repeated tag replaces both parser and handler; a null parser makes OnReciveMsg call the
    /// handler with null.
    /// </summary>
    public void AddMsgParser(ushort tag, MsgReciveEvent reciveEvent, MessageParser messageParser = null)
    {
        KeyValuePair<MessageParser, MsgReciveEvent> parParser = new KeyValuePair<MessageParser, MsgReciveEvent>(messageParser, reciveEvent);

        if (msgParserDir.ContainsKey(tag))
        {
            msgParserDir[tag] = parParser;
        }
        else
        {
            msgParserDir.Add(tag, parParser);
        }
    }

    void HandleNetCall(ByteBuffer byteBuffer)
    {
        switch (byteBuffer.msgType)
        {
            case NetMsgType.MsgType_ET_CONNECTED:
                Debug.Log("Connected.");
                connected = true;
                if (onConnected != null)
                {
                    onConnected();
                }
                break;
            case NetMsgType.MsgType_ET_ERROR:
                Debug.Log("ConnectError.");
                connected = false;
                if (onConnectError != null)
                {
                    onConnectError();
                }
                break;
            // A reconnect message counts as a failed connect: connected is cleared and
            // onConnectFaild fires.
            case NetMsgType.MsgType_ET_RECONNECT:
                Debug.Log("ConnectFaild.");
                connected = false;
                if (onConnectFaild != null)
                {
                    onConnectFaild();
                }
                break;
            // Waiting only fires onConnecting and leaves connected as it was.
            case NetMsgType.MsgType_WaitConnect:
                Debug.Log("Connecting.");
                if (onConnecting != null)
                {
                    onConnecting();
                }
                break;
            case NetMsgType.MsgType_ET_DISCONNECT:
                Debug.Log("Disconnect.");
                connected = false;
                if (onDisconnect != null)
                {
                    onDisconnect();
                }
                break;
            // Handled like MsgType_ET_ERROR, firing onConnectError.
            case -100:
                Debug.Log("Exception.");
                connected = false;
                if (onConnectError != null)
                {
                    onConnectError();
                }
                break;
            case NetMsgType.MsgType_ET_RECIVE:
                OnReciveMsg(byteBuffer);
                break;
            default:
                break;
        }
    }

    void OnReciveMsg(ByteBuffer byteBuffer)
    {
        ushort tag = byteBuffer.msgTag;
        Debug.Log("OnReciveMsg : " + tag + " buffLen:" + byteBuffer.Buffer.Length);

        #region 用PB处理网络数据的接收问题
        // Tags with no registered parser entry are dropped after the log line.
        if (msgParserDir.ContainsKey(tag))
        {
            KeyValuePair<MessageParser, MsgReciveEvent> parParser = msgParserDir[byteBuffer.msgTag];
            if (parParser.Key != null)
            {
                // The whole buffer is parsed; protobuf throws on malformed bytes, and the
                // exception propagates to HandleNetCall's caller.
                IMessage tmpIMessage = parParser.Key.ParseFrom(byteBuffer.Buffer);
                Debug.Log(tmpIMessage.ToString());
                parParser.Value(tmpIMessage);
            }
            else
            {
                parParser.Value(null);
            }
        }
        #endregion
    }
}
