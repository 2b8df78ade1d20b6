namespace pb_proto
{
    /// <summary>
    /// Frame header length and the event codes NetServerBase.HandleNetCall switches on.
    /// </summary>
    public class NetMsgType
    {
        public const int HeadLen = 3;
        public const int MsgType_ET_RECONNECT = 101;
        public const int MsgType_ET_CONNECTED = 102;
        public const int MsgType_ET_RECIVE = 103;
        public const int MsgType_ET_ERROR = 104;
        public const int MsgType_ET_DISCONNECT = 105;
        public const int MsgType_WaitConnect = 200;
    }
}
