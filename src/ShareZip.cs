/*
 * Unpacks a zip archive into a directory over several frames, using a singleton component that is
 * created on first use. UnZipFile fetches the archive through WWW, wraps its bytes in a memory
 * stream and passes it to UnpackStream. UnpackStream then extracts one entry per frame. Every way
 * out of the unpack, success or failure, goes through OnUnZipEnd. That method clears the busy flag
 * and raises OnComplete with the result.
 */
using System;
using UnityEngine;
using System.Collections;

using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public class ShareZip : MonoBehaviour
{
public delegate void ZipEvent(bool isSucc);

public ZipEvent OnComplete;

/// <summary>
/// Set when an unpack starts and cleared only in OnUnZipEnd. While it is set, UnZipFile ignores new
/// requests.
/// </summary>
private bool isDoing = false;

private static ShareZip instance;

public static ShareZip Instance
{
    get
    {
        if (instance == null)
        {
            GameObject obj = new GameObject("ShareZip");
            instance = obj.AddComponent<ShareZip>();
        }

        return instance;
    }
}

public void UnZipFile(string file, string dir)
{
    if (isDoing) return;

    StartCoroutine(UnpackFiles(file, dir));
}

public IEnumerator UnpackFiles(string file, string dir)
{
    this.isDoing = true;

    WWW www = new WWW(file);

    yield return www;

    if (www.error != null)
    {
        OnUnZipEnd(false);
        yield break;
    }

    if (www.isDone)
    {
        MemoryStream stream = new MemoryStream(www.bytes);

        StartCoroutine(UnpackStream(stream, dir));
    }
}

public IEnumerator UnpackStream(Stream stream, string dir)
{
    Debug.LogError("StartUnPack...");

    // A directory name shorter than three characters is rejected, as is null input.
    if (stream == null || dir == null || dir.Length < 3)
    {
        if (stream != null)
        {
            stream.Close();
        }

        OnUnZipEnd(false, "stream or dir error");
        yield break;
    }

    // The trailing slash lets entry names be appended directly to dir further down.
    if (dir[dir.Length - 1] != '/')
    {
        dir += "/";
    }

    if (!Directory.Exists(dir))
    {
        Directory.CreateDirectory(dir);
    }

    // The full root path, ending in a separator, is the prefix that every extracted entry path
    // must start with.
    string rootPath = Path.GetFullPath(dir);
    if (rootPath[rootPath.Length - 1] != Path.DirectorySeparatorChar)
    {
        rootPath += Path.DirectorySeparatorChar;
    }

    ZipInputStream s = new ZipInputStream(stream);
    if (s == null)
    {
        stream.Close();

        OnUnZipEnd(false, "memory not enough");
        yield break;
    }

    while (true)
    {
        // Waiting a frame before each entry spreads the extraction of a large archive over many
        // frames.
        yield return new WaitForEndOfFrame();

        ZipEntry theEntry;
        try
        {
            theEntry = s.GetNextEntry();
        }
        catch (System.Exception ex)
        {
            s.Close();
            stream.Close();

            OnUnZipEnd(false, ex.Message);
            yield break;
        }

        if (theEntry == null)
        {
            break;
        }

        // A failed create, write or read, such as a bad entry name, a full disk or corrupt data,
        // closes every stream and ends the unpack through OnUnZipEnd.
        FileStream streamWriter = null;
        try
        {
            string entryPath = Path.GetFullPath(dir + theEntry.Name);
            // An entry name such as ../x resolves outside the root, so the unpack stops before
            // that entry is written.
            if (!entryPath.StartsWith(rootPath, StringComparison.Ordinal))
            {
                s.Close();
                stream.Close();

                OnUnZipEnd(false, "entry outside target dir: " + theEntry.Name);
                yield break;
            }

            string directoryName = Path.GetDirectoryName(theEntry.Name);
            string fileName = Path.GetFileName(theEntry.Name);
            // A directory entry has an empty file name and only creates its folder. A file entry
            // also creates its parent folder first.
            if (directoryName != String.Empty)
            {
                Directory.CreateDirectory(dir + directoryName);
            }

            if (fileName != String.Empty)
            {
                streamWriter = File.Create(dir + theEntry.Name);

                int size = 2048;
                byte[] data = new byte[2048];
                while (true)
                {
                    // Read returns the current entry's data in chunks of up to 2048 bytes, and
                    // returns zero at the end of the entry.
                    size = s.Read(data, 0, data.Length);

                    if (size > 0)
                    {
                        streamWriter.Write(data, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }

                streamWriter.Close();
            }
        }
        catch (System.Exception ex)
        {
            if (streamWriter != null)
            {
                streamWriter.Close();
            }
            s.Close();
            stream.Close();

            OnUnZipEnd(false, ex.Message);
            yield break;
        }
    }

    s.Close();
    stream.Close();

    OnUnZipEnd(true);
}

private void OnUnZipEnd(bool isSucc, string msg = "")
{
    // The flag is cleared before the callback, so a handler can start another unpack at once.
    this.isDoing = false;

    if (isSucc)
    {
        Debug.LogError("FinishUnPack.");
    }
    else
    {
        Debug.LogError("ErrorUnPack: " + msg);
    }

    if (OnComplete != null)
    {
        OnComplete(isSucc);
    }
}
}
