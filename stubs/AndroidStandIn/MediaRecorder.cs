// Stand-in for Android's MediaRecorder, video only. It keeps Android's order of calls and throws
// IllegalStateException out of order; on Stop it writes a real, minimal MP4 (ftyp, moov with an
// mvhd that holds the recorded time less the paused time, an empty mdat) at the output file.
using System.Buffers.Binary;
using System.Diagnostics;
using Android.Views;
using Java.Lang;

namespace Android.Media;

public enum VideoSource
{
    Surface = 2
}

public enum OutputFormat
{
    Mpeg4 = 2
}

public enum VideoEncoder
{
    H264 = 2
}

public class MediaRecorder : Java.Lang.Object
{
    enum Step { Initial, SourceSet, FormatSet, Prepared, Recording, Paused, Released }

    Step _step;
    string? _path;
    Surface? _surface;
    readonly Stopwatch _recorded = new();

    public Surface Surface => _surface ?? throw new IllegalStateException("No surface before Prepare");

    public void SetVideoSource(VideoSource video) => Move(Step.SourceSet, Step.Initial);

    public void SetOutputFormat(OutputFormat outputFormat) => Move(Step.FormatSet, Step.SourceSet);

    public void SetOutputFile(string? path)
    {
        Move(Step.FormatSet, Step.FormatSet);
        _path = path;
    }

    /// <summary>
    /// This stub ignores the encoder and the frame rate, and SetOutputFormat ignores its format;
    /// Android applies them to the file it writes.
    /// </summary>
    public void SetVideoEncoder(VideoEncoder videoEncoder) => Move(Step.FormatSet, Step.FormatSet);

    public void SetVideoFrameRate(int rate) => Move(Step.FormatSet, Step.FormatSet);

    /// <summary>Opens the output file, as Android does; a path that can't be written throws.</summary>
    public void Prepare()
    {
        Move(Step.Prepared, Step.FormatSet);
        if (_path is null)
            throw new IllegalStateException("No output file set");
        System.IO.File.Create(_path).Dispose();
        _surface = new Surface();
    }

    public void Start()
    {
        Move(Step.Recording, Step.Prepared);
        _recorded.Restart();
    }

    public void Pause()
    {
        Move(Step.Paused, Step.Recording);
        _recorded.Stop();
    }

    public void Resume()
    {
        Move(Step.Recording, Step.Paused);
        _recorded.Start();
    }

    public void Stop()
    {
        // Android's Stop throws a RuntimeException when no video data was received; this stub
        // receives no frames and writes its file anyway.
        Move(Step.Initial, Step.Recording, Step.Paused);
        _recorded.Stop();
        System.IO.File.WriteAllBytes(_path!, Mp4((uint)_recorded.ElapsedMilliseconds));
        ReleaseSurface();
    }

    public void Reset()
    {
        Move(Step.Initial, Step.Initial, Step.SourceSet, Step.FormatSet, Step.Prepared, Step.Recording, Step.Paused);
        ReleaseSurface();
    }

    public void Release()
    {
        _step = Step.Released;
        ReleaseSurface();
    }

    void Move(Step next, params Step[] from)
    {
        if (!from.Contains(_step))
            throw new IllegalStateException($"MediaRecorder is {_step}, not {string.Join(" or ", from)}");
        _step = next;
    }

    void ReleaseSurface()
    {
        _surface?.Release();
        _surface = null;
    }

    static byte[] Mp4(uint durationMs)
    {
        var mvhd = new byte[100];
        BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(12), 1000); // time scale: milliseconds
        BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(16), durationMs);
        BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(20), 0x10000); // rate 1.0
        BinaryPrimitives.WriteUInt16BigEndian(mvhd.AsSpan(24), 0x100); // volume 1.0
        foreach (var (offset, value) in new[] { (36, 0x10000u), (52, 0x10000u), (68, 0x40000000u) })
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(offset), value); // identity matrix
        BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(96), 1); // next track id
        return [.. Box("ftyp", "isom\0\0\u0002\0isommp41"u8.ToArray()), .. Box("moov", Box("mvhd", mvhd)), .. Box("mdat", [])];
    }

    static byte[] Box(string type, byte[] body)
    {
        var box = new byte[8 + body.Length];
        BinaryPrimitives.WriteUInt32BigEndian(box, (uint)box.Length);
        System.Text.Encoding.ASCII.GetBytes(type, box.AsSpan(4));
        body.CopyTo(box, 8);
        return box;
    }
}
