// Stand-in for the Unity engine: coroutine handles and yield instructions (WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction) and WWW, which reads file URLs / plain paths from disk and fails any other URL
// (there is no network here). The stepping itself is done by Engine.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace UnityEngine;

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

public sealed class WaitForEndOfFrame : YieldInstruction
{
}

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }

    public object Current { get { return null; } }

    public bool MoveNext()
    {
        return keepWaiting;
    }

    public virtual void Reset()
    {
    }
}

public sealed class Coroutine : YieldInstruction
{
    internal enum Wait
    {
        Frame,
        Seconds,
        EndOfFrame,
        Coroutine,
        Custom
    }

    internal readonly MonoBehaviour owner;
    internal readonly IEnumerator routine;
    internal bool finished;
    internal Wait wait;
    internal int minFrame;
    internal int eofFrame;
    internal double resumeTime;
    internal Coroutine waitingOn;
    internal CustomYieldInstruction custom;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        this.routine = routine;
    }

    // Whether the coroutine resumes in the coroutine pass of this frame (after Update and Invoke).
    internal bool Ready()
    {
        if (Time.frameCount < minFrame)
            return false;
        switch (wait)
        {
            case Wait.Frame:
                return true;
            case Wait.Seconds:
                return Time.now >= resumeTime;
            case Wait.Custom:
                return Engine.CustomDone(this);
            default:
                return false;
        }
    }
}

public class WWW : CustomYieldInstruction, IDisposable
{
    private readonly int readyFrame;
    private readonly byte[] data;
    private readonly string failure;

    /// <summary>
    /// The file is read whole and synchronously here, and the result only shows one frame later;
    /// Unity's WWW loads in the background and may take many frames.
    /// </summary>
    public WWW(string url)
    {
        this.url = url;
        readyFrame = Time.frameCount + 1;
        string path = url;
        if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            path = Uri.UnescapeDataString(url.Substring("file://".Length));
        else if (url.Contains("://"))
            path = null;
        if (path == null)
            failure = "no network";
        else if (!File.Exists(path))
            failure = "Cannot open file: " + path;
        else
            data = File.ReadAllBytes(path);
        Engine.Later(() => Console.WriteLine("WWW " + url + " -> " + (failure ?? data.Length + " bytes")));
    }

    public string url { get; private set; }

    public bool isDone { get { return Time.frameCount >= readyFrame; } }

    public override bool keepWaiting { get { return !isDone; } }

    public string error { get { return isDone ? failure : null; } }

    public byte[] bytes { get { return isDone && data != null ? data : new byte[0]; } }

    public string text { get { return Encoding.UTF8.GetString(bytes); } }

    public void LoadImageIntoTexture(Texture2D tex)
    {
        tex.LoadImage(bytes);
    }

    public void Dispose()
    {
    }
}
