/*
 * Keeps GameSocket objects keyed by integer handles and hands their received buffers, during
 * Update, to the function each socket's GetCallFun returns. The static Tcp* methods route through
 * the instance stored in Awake. They return -1 or false when there is no instance, and otherwise
 * log and fail for unknown handles. Buffers enter through AddNetMsg into a queue guarded by
 * m_lockObject. Update dequeues up to five per frame, calls that socket's function with each
 * buffer, then passes the buffer to SetFreeBuff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Google.Protobuf;

public class NetMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so the last NetMgr to wake wins; OnDestroy does not
    /// clear it.
    /// </summary>
    public static NetMgr gInstance = null;
    #region 加锁代码段
    private static readonly object m_lockObject = new object();
    #endregion
    public static NetMgr Instance
    {
        get
        {
            return gInstance;
        }
    }

    Dictionary<int, GameSocket> socketsDic = new Dictionary<int, GameSocket>();

    private void Awake()
    {
        gInstance = this;
    }
    void Start()
    {
        Debug.Log("NetMgr。。。。。。。。。。。。。start");
    }

    int tmpMsgProcCount;
    /// <summary>
    /// Incremented before each use, so handles start at 1 and are never reused after removal; -1 is
    /// never a valid handle.
    /// </summary>
    int nHandleIdx;
    Queue<KeyValuePair<int, ByteBuffer>> mNetMsg = new Queue<KeyValuePair<int, ByteBuffer>>();
    KeyValuePair<int, ByteBuffer> TmpNewMsg;
    // Update is called once per frame
    void Update()
    {
        if (mNetMsg.Count > 0)
        {
            tmpMsgProcCount = 0;
            // At most five messages per frame: 12 queued messages are handled as 5, 5 and 2 over
            // three frames. Only the Dequeue itself is locked.
            while (mNetMsg.Count > 0 && tmpMsgProcCount < 5)
            {
                tmpMsgProcCount += 1;

                lock (m_lockObject)
                {
                    TmpNewMsg = mNetMsg.Dequeue();
                }

                // A handle already removed by SocketDestory lands here; its buffer is logged and
                // dropped without SetFreeBuff.
                if (socketsDic.ContainsKey(TmpNewMsg.Key))
                {
                    // The callback runs before SetFreeBuff on the same buffer; if it throws,
                    // SetFreeBuff and the rest of this frame's batch are skipped.
                    socketsDic[TmpNewMsg.Key].GetCallFun()(TmpNewMsg.Value);
                    socketsDic[TmpNewMsg.Key].SetFreeBuff(TmpNewMsg.Value);
                }
                else
                {
                    Debug.LogError("setSocketCall not found socket " + TmpNewMsg.Key);
                }
            }
        }
    }
    private void OnDestroy()
    {
        Debug.Log("~NetworkManager was destroy");
    }

    private void OnNetStateChange()
    {

    }

    int CreateNewSocket()
    {
        nHandleIdx++;
        GameSocket socket = new GameSocket(nHandleIdx);
        socketsDic.Add(nHandleIdx, socket);
        return nHandleIdx;
    }

    /// <summary>
    /// Replaces any earlier callback for the handle; Update fetches the callback again at each
    /// dispatch, so the latest one set is used.
    /// </summary>
    public void SetSocketCall(int handle, NetCall funCall)
    {
        if (socketsDic.ContainsKey(handle))
        {
            socketsDic[handle].SetCallFun(funCall);
        }
        else
        {
            Debug.LogError("setSocketCall not found socket " + handle);
        }
    }
    bool SocketConnect(int handle, string strUrl, int nPort, int nOutTime)
    {
        bool flag = false;
        if (socketsDic.ContainsKey(handle))
        {
            flag = socketsDic[handle].ConnectServer(strUrl, nPort, nOutTime);
        }
        else
        {
            Debug.LogError("socketConnect not found socket " + handle);
        }
        return flag;
    }

    bool SocketDisConnct(int handle)
    {
        bool flag = false;
        if (socketsDic.ContainsKey(handle))
        {
            flag = socketsDic[handle].DisConnect();
        }
        else
        {
            Debug.LogError("socketDisConnct not found socket " + handle);
        }
        return flag;
    }

    bool SocketSend(int handle, IMessage message, int tag)
    {
        bool flag = false;
        if (socketsDic.ContainsKey(handle))
        {
            flag = socketsDic[handle].Send(message, tag);
        }
        else
        {
            Debug.LogError("socketSend not found socket " + handle);
        }
        return flag;
    }

    /// <summary>
    /// Disconnects and ignores the result, then removes the handle; messages still queued for it
    /// reach Update's not-found branch.
    /// </summary>
    void SocketDestory(int handle)
    {
        if (socketsDic.ContainsKey(handle))
        {
            socketsDic[handle].DisConnect();
            socketsDic.Remove(handle);
        }
        else
        {
            Debug.LogError("socketDestory not found socket " + handle);
        }
    }
    public void AddNetMsg(int index,ByteBuffer buffMsg)
    {
        lock (m_lockObject)
        {
            mNetMsg.Enqueue(new KeyValuePair<int, ByteBuffer>( index, buffMsg));
        }
    }
    
    /// <summary>
    /// 创建一个Socket网络连接
    /// </summary>
    public static int TcpNew()
    {
        // -1 signals that no NetMgr instance exists, so no socket was made.
        int handle = -1;
        if (Instance != null)
        {
            handle = Instance.CreateNewSocket();
        }
        return handle;
    }
    public static bool TcpConnect(int handle, string strUrl, int nPort, int nOutTime)
    {
        bool flag = false;
        if (Instance != null)
        {
            flag = Instance.SocketConnect(handle, strUrl, nPort, nOutTime);
        }
        return flag;
    }

    public static bool TcpShutDown(int handle)
    {
        bool flag = false;
        if (Instance != null)
        {
            flag = Instance.SocketDisConnct(handle);
        }
        return flag;
    }

    public static bool TcpSend(int handle, IMessage message, int tag)
    {
        if (Instance != null)
        {
            return Instance.SocketSend(handle, message, tag);
        }
        return false;
    }

    public static void TcpClose(int handle)
    {
        if (Instance != null)
        {
            Instance.SocketDestory(handle);
        }
    }


    #region 网络相关
    /// <summary>
    /// 获取当前网络类型
    /// </summary>
    public static void GetCurNetType()
    {

    }
    #endregion
}
