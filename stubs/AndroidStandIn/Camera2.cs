// Stand-in for Android's Camera2 API and the phone's cameras: camera "0" faces back, "1" front.
// They open and configure sessions and call their callbacks from another thread, as a phone
// does, but make no picture.
using Android.OS;
using Android.Views;
using Java.Lang;

namespace Android.Hardware.Camera2;

public enum LensFacing
{
    Front = 0,
    Back = 1
}

public enum CameraError
{
}

public enum CameraTemplate
{
    Record = 3
}

public enum ControlVideoStabilizationMode
{
    On = 1,
    PreviewStabilization = 2
}

public class CameraManager : Java.Lang.Object
{
    static readonly string[] CameraIds = ["0", "1"];

    public string[] GetCameraIdList() => (string[])CameraIds.Clone();

    public CameraCharacteristics GetCameraCharacteristics(string cameraId) =>
        CameraIds.Contains(cameraId)
            ? new CameraCharacteristics(cameraId == "0" ? Camera2.LensFacing.Back : Camera2.LensFacing.Front)
            : throw new IllegalArgumentException($"No camera with id {cameraId}");

    /// <summary>
    /// Android throws SecurityException without the camera permission and calls back on the
    /// handler's or the current thread's looper; this stub checks no permission and calls back on a
    /// thread-pool thread.
    /// </summary>
    public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler? handler)
    {
        GetCameraCharacteristics(cameraId); // throws for an unknown id, as Android does
        var device = new CameraDevice();
        Task.Run(() => callback.OnOpened(device));
    }
}

public class CameraCharacteristics : Java.Lang.Object
{
    readonly LensFacing _lensFacing;

    internal CameraCharacteristics(LensFacing lensFacing) => _lensFacing = lensFacing;

    public class Key : Java.Lang.Object;

    public static Key LensFacing { get; } = new();

    public Java.Lang.Object? Get(Key key) => key == LensFacing ? Integer.ValueOf((int)_lensFacing) : null;
}

public class CameraDevice : Java.Lang.Object
{
    bool _closed;

    public abstract class StateCallback : Java.Lang.Object
    {
        public abstract void OnOpened(CameraDevice camera);

        public abstract void OnDisconnected(CameraDevice camera);

        public abstract void OnError(CameraDevice camera, CameraError error);
    }

    public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) =>
        _closed ? throw new IllegalStateException("CameraDevice was already closed") : new CaptureRequest.Builder();

    /// <summary>A session cannot be configured on a surface that was released.</summary>
    public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler? handler)
    {
        if (_closed)
            throw new IllegalStateException("CameraDevice was already closed");
        var session = new CameraCaptureSession(outputs.ToArray());
        Task.Run(() =>
        {
            if (outputs.All(surface => surface.IsValid))
                callback.OnConfigured(session);
            else
                callback.OnConfigureFailed(session);
        });
    }

    /// <summary>
    /// This stub only marks the device closed; Android's close also ends its active session, whose
    /// calls then throw, while the session here keeps working.
    /// </summary>
    public void Close() => _closed = true;
}

public class CameraCaptureSession : Java.Lang.Object
{
    readonly Surface[] _outputs;
    bool _closed;

    internal CameraCaptureSession(Surface[] outputs) => _outputs = outputs;

    public abstract class StateCallback : Java.Lang.Object
    {
        public abstract void OnConfigured(CameraCaptureSession session);

        public abstract void OnConfigureFailed(CameraCaptureSession session);
    }

    public abstract class CaptureCallback : Java.Lang.Object;

    /// <summary>Every target of the request must be one of the session's outputs.</summary>
    public int SetRepeatingRequest(CaptureRequest request, CaptureCallback? listener, Handler? handler)
    {
        if (_closed)
            throw new IllegalStateException("Session has been closed");
        if (request.Targets.Except(_outputs).Any())
            throw new IllegalArgumentException("CaptureRequest contains unconfigured Input/Output Surface!");
        // Android returns a unique capture sequence id; this stub always returns 0.
        return 0;
    }

    public void Close() => _closed = true;
}

public class CaptureRequest : Java.Lang.Object
{
    internal CaptureRequest(Surface[] targets) => Targets = targets;

    internal Surface[] Targets { get; }

    public class Key : Java.Lang.Object;

    public static Key ControlAeTargetFpsRange { get; } = new();

    public static Key ControlVideoStabilizationMode { get; } = new();

    public class Builder : Java.Lang.Object
    {
        readonly List<Surface> _targets = [];

        public void AddTarget(Surface outputTarget) => _targets.Add(outputTarget);

        /// <summary>No sensor here applies the setting.</summary>
        public void Set(Key key, Java.Lang.Object? value)
        {
        }

        public CaptureRequest Build() => new(_targets.ToArray());
    }
}
