/*
 * Makes WWW requests synchronously by spinning the calling thread until the request reports done,
 * then returns the request.
 */
using UnityEngine;
using System.Collections;

public static class ResLoader
{
public static WWW DownloadSync(string path, WWWForm form = null)
{
    WWW www;
    if (form != null) {
        www = new WWW(path, form);
    } else {
        www = new WWW(path);
    }

    YieldToStop(www);

    return www;
}

static void YieldToStop(WWW www)
{
    var ie = DownloadEnumerator(www);
    while (ie.MoveNext()) {
        ; // wait to done
    }
}

/// <summary>
/// This loop runs inside the first MoveNext call, so that call blocks until isDone.
/// </summary>
static IEnumerator DownloadEnumerator(WWW www)
{
    do {
        ; //waitting
    } while (!www.isDone);

    yield return www;
}
}
