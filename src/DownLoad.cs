/*
 * Runs GET downloads as coroutines on a singleton component that is created on first use. Results
 * either stay in a memory buffer or are written straight to a given file path. Every request turns
 * off redirects, HTTP continue and chunked transfer, and has a 60-second timeout. The finished
 * request is handed to the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 协作下载
/// 下载文件到内存/写入磁盘
/// </summary>

public class DownLoad : MonoBehaviour
{
private static DownLoad instance;

public static DownLoad Instance
{
    get
    {
        // The first access creates a new GameObject that holds the component, and later calls
        // reuse it.
        if (instance == null)
        {
            GameObject obj = new GameObject("DownLoad");
            instance = obj.AddComponent<DownLoad>();
        }

        return instance;
    }
}

// 下载到内存
public void DownloadFile(string url, Action<UnityWebRequest> actionResult)
{
    StartCoroutine(_DownloadFile(url, actionResult));
}

// 下载到磁盘文件
public void DownloadFile(string url, string downloadFilePathAndName, Action<UnityWebRequest> actionResult)
{
    //参数	
    //url-> url 
    //downloadFilePathAndName-> 本地需要创建的文件路径与文件名

    StartCoroutine(_DownloadFile(url, downloadFilePathAndName, actionResult));
}

private IEnumerator _DownloadFile(string url, Action<UnityWebRequest> actionResult)
{
    UnityWebRequest uwr = new UnityWebRequest(url, "GET");
    uwr.downloadHandler = new DownloadHandlerBuffer();
    uwr.useHttpContinue = false;
    uwr.chunkedTransfer = false;
    // With a limit of zero, a redirect response is not followed.
    uwr.redirectLimit = 0;
    uwr.timeout = 60;

    yield return uwr.SendWebRequest();

    // The callback gets the request whether it succeeded or failed, so the caller must check its
    // error state.
    if (actionResult != null) {
        actionResult(uwr);
    }
}

private IEnumerator _DownloadFile(string url, string downloadFilePathAndName, Action<UnityWebRequest> actionResult)
{
    UnityWebRequest uwr = new UnityWebRequest(url, "GET");
    uwr.downloadHandler = new DownloadHandlerFile(downloadFilePathAndName);
    uwr.useHttpContinue = false;
    uwr.chunkedTransfer = false;
    uwr.redirectLimit = 0;
    uwr.timeout = 60;

    yield return uwr.SendWebRequest();

    if (actionResult != null) {
        actionResult(uwr);
    }
}
}
