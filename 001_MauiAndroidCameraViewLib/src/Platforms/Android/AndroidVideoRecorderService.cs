/*
 * Drives one back camera and one MediaRecorder through a fixed order: InitializeAsync opens the
 * camera, PrepareRecorderAsync makes a recorder for one file, StartPreviewSessionAsync builds a
 * capture session that feeds both the preview surface and the recorder's input surface, and the
 * recording calls then start, pause, resume and stop that recorder. RecorderState records where in
 * that order the service is, and each step checks it and throws InvalidOperationException when
 * called out of turn. Camera2 answers through callbacks, which become awaited tasks; a failure
 * that comes after its task has completed is raised as ErrorOccurred. Dispose closes session,
 * camera and recorder, so a new recording needs InitializeAsync and PrepareRecorderAsync again.
 */
using Android.Hardware.Camera2;
using Android.Media;
using Android.Views;

namespace MauiAndroidCameraViewLib;

/// <summary>
/// Records video only, from the back camera: a Camera2 session draws into the preview surface and
/// into the surface of a MediaRecorder, which writes the MP4.
/// </summary>
public class AndroidVideoRecorderService : IVideoRecorderService, IDisposable
{
    /// <summary>
    /// The one camera open in progress or done; InitializeAsync calls share it until Dispose or a
    /// failed open clears it.
    /// </summary>
    Task<CameraDevice>? _cameraOpening;
    /// <summary>
    /// Set only by an InitializeAsync whose opening is still current; StartPreviewSessionAsync
    /// throws while it is null.
    /// </summary>
    CameraDevice? _camera;
    CameraCaptureSession? _session;
    MediaRecorder? _recorder;
    int _frameRate;
    bool _useLockedStabilization;
    /// <summary>
    /// Local time taken just after the recorder starts; StopRecordingAsync returns it.
    /// </summary>
    DateTime _videoStart;

    /// <summary>
    /// This event and the three after it carry CurrentVideoPath and are raised after RecorderState
    /// has changed, on the thread that made the call.
    /// </summary>
    public event EventHandler<string>? RecordingStarted;

    public event EventHandler<string>? RecordingStopped;

    public event EventHandler<string>? RecordingPaused;

    public event EventHandler<string>? RecordingResumed;

    public event EventHandler<Exception>? ErrorOccurred;

    public bool IsRecording => RecorderState == MediaRecorderState.Recording;

    public MediaRecorderState RecorderState { get; private set; } = MediaRecorderState.Initial;

    /// <summary>
    /// Empty until the first PrepareRecorderAsync; it is kept after a stop, so it still names the
    /// last file.
    /// </summary>
    public string CurrentVideoPath { get; private set; } = string.Empty;

    /// <summary>
    /// Opens the back camera once. A call made while it is opening waits for the same opening,
    /// since a second open of one camera would disconnect the first. A camera that opens after
    /// a cleanup is closed again.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Concurrent calls get the same task; a call after a success awaits the finished task and
        // gets the same device without opening it again.
        var opening = _cameraOpening ??= OpenBackCamera();
        try
        {
            var camera = await opening;
            if (opening == _cameraOpening)
                _camera = camera;
            else
                camera.Close();
        }
        catch when (opening == _cameraOpening)
        {
            // Clearing the failed task lets the next call try a fresh open; a failure of an
            // opening that Dispose already dropped skips this filter and propagates without
            // touching newer state.
            _cameraOpening = null;
            throw;
        }
    }

    Task<CameraDevice> OpenBackCamera()
    {
        var manager = (CameraManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.CameraService)!;
        // First throws InvalidOperationException when no camera faces back; the lens value comes
        // boxed as a Java Integer.
        string cameraId = manager.GetCameraIdList().First(id =>
            ((Java.Lang.Integer)manager.GetCameraCharacteristics(id).Get(CameraCharacteristics.LensFacing)!).IntValue() == (int)LensFacing.Back);
        // Continuations run asynchronously, so the awaiting code does not run inside the camera
        // callback that completes the task.
        var opened = new TaskCompletionSource<CameraDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
        manager.OpenCamera(cameraId, new CameraCallback(this, opened), null);
        return opened.Task;
    }

    /// <summary>A frame rate of 0 (Auto) leaves the recorder's and the camera's default.</summary>
    public Task PrepareRecorderAsync(string videoFilePath, int frameRate, bool useLockedStabilization)
    {
        // Preparing would release the recorder that is writing the current file.
        if (RecorderState is MediaRecorderState.Recording or MediaRecorderState.Paused)
            throw new InvalidOperationException($"Cannot prepare a new recording while {RecorderState}");

        // The old session feeds the old recorder's surface, so it is closed before that recorder
        // is released; StartPreviewSessionAsync builds a new session for the new recorder.
        CloseSession();
        _recorder?.Release();
        _recorder = new MediaRecorder();
        // MediaRecorder needs this order: source, then format, then file, encoder and frame rate,
        // then Prepare; out of order it throws IllegalStateException.
        _recorder.SetVideoSource(VideoSource.Surface);
        _recorder.SetOutputFormat(OutputFormat.Mpeg4);
        _recorder.SetOutputFile(videoFilePath);
        _recorder.SetVideoEncoder(VideoEncoder.H264);
        if (frameRate > 0)
            _recorder.SetVideoFrameRate(frameRate);
        _recorder.Prepare();

        _frameRate = frameRate;
        _useLockedStabilization = useLockedStabilization;
        CurrentVideoPath = videoFilePath;
        RecorderState = MediaRecorderState.Prepared;
        return Task.CompletedTask;
    }

    public async Task StartPreviewSessionAsync(Surface previewSurface, int screenWidth, int screenHeight)
    {
        // The recorder must be prepared, since its Surface exists only after Prepare.
        Expect(MediaRecorderState.Prepared);
        var camera = _camera ?? throw new InvalidOperationException("The camera is not open");
        Surface recorderSurface = _recorder!.Surface;

        var configured = new TaskCompletionSource<CameraCaptureSession>(TaskCreationOptions.RunContinuationsAsynchronously);
        camera.CreateCaptureSession([previewSurface, recorderSurface], new SessionCallback(this, configured), null);
        // If configuration fails, Fail faults this task, the await throws and RecorderState stays
        // Prepared.
        _session = await configured.Task;

        var request = camera.CreateCaptureRequest(CameraTemplate.Record);
        request.AddTarget(previewSurface);
        request.AddTarget(recorderSurface);
        var stabilization = _useLockedStabilization ? ControlVideoStabilizationMode.PreviewStabilization : ControlVideoStabilizationMode.On;
        request.Set(CaptureRequest.ControlVideoStabilizationMode, Java.Lang.Integer.ValueOf((int)stabilization));
        // A range with equal ends holds auto exposure at one rate; for example 60 gives [60, 60].
        if (_frameRate > 0)
            request.Set(CaptureRequest.ControlAeTargetFpsRange, new Android.Util.Range(Java.Lang.Integer.ValueOf(_frameRate), Java.Lang.Integer.ValueOf(_frameRate)));
        // The repeating request keeps frames going into both surfaces until the session closes;
        // starting a recording later only starts the recorder.
        _session.SetRepeatingRequest(request.Build(), null, null);
        RecorderState = MediaRecorderState.Previewing;
    }

    public Task StartRecordingAsync()
    {
        Expect(MediaRecorderState.Previewing);
        _recorder!.Start();
        _videoStart = DateTime.Now;
        RecorderState = MediaRecorderState.Recording;
        RecordingStarted?.Invoke(this, CurrentVideoPath);
        return Task.CompletedTask;
    }

    public Task PauseRecordingAsync()
    {
        Expect(MediaRecorderState.Recording);
        _recorder!.Pause();
        RecorderState = MediaRecorderState.Paused;
        RecordingPaused?.Invoke(this, CurrentVideoPath);
        return Task.CompletedTask;
    }

    public Task ResumeRecordingAsync()
    {
        Expect(MediaRecorderState.Paused);
        _recorder!.Resume();
        RecorderState = MediaRecorderState.Recording;
        RecordingResumed?.Invoke(this, CurrentVideoPath);
        return Task.CompletedTask;
    }

    /// <summary>Returns when the video started, the time its first frame stands for.</summary>
    public Task<DateTime> StopRecordingAsync()
    {
        Expect(MediaRecorderState.Recording, MediaRecorderState.Paused);
        // Reset returns the recorder to its initial state, so it cannot start again; the next
        // recording goes through PrepareRecorderAsync, which releases it and makes a new one.
        _recorder!.Stop();
        _recorder.Reset();
        // The session's outputs include this recorder's surface, so a new preview needs a new
        // session from StartPreviewSessionAsync.
        CloseSession();
        RecorderState = MediaRecorderState.Stopped;
        RecordingStopped?.Invoke(this, CurrentVideoPath);
        return Task.FromResult(_videoStart);
    }

    public Task CleanupResourcesAsync()
    {
        Dispose();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // The session closes before its camera; clearing _cameraOpening makes a still pending
        // InitializeAsync close the camera it gets, and the next call opens anew. Every field is
        // null-checked, so a second call only sets Released again.
        CloseSession();
        _camera?.Close();
        _camera = null;
        _cameraOpening = null;
        _recorder?.Release();
        _recorder = null;
        RecorderState = MediaRecorderState.Released;
    }

    void CloseSession()
    {
        _session?.Close();
        _session = null;
    }

    void Expect(params MediaRecorderState[] states)
    {
        // For example, StopRecordingAsync while Previewing throws "The recorder is Previewing, not
        // Recording or Paused".
        if (!states.Contains(RecorderState))
            throw new InvalidOperationException($"The recorder is {RecorderState}, not {string.Join(" or ", states)}");
    }

    /// <summary>
    /// A camera failure while a call waits for the camera fails that call; one that comes later
    /// is raised as ErrorOccurred.
    /// </summary>
    void Fail<T>(TaskCompletionSource<T> pending, Exception exception)
    {
        // TrySetException fails once the task already has a result, for example on a disconnect
        // after OnOpened.
        if (pending.TrySetException(exception))
            return;
        // No Expect call accepts Error, so the recording steps throw until PrepareRecorderAsync,
        // which does not reject it, starts over.
        RecorderState = MediaRecorderState.Error;
        ErrorOccurred?.Invoke(this, exception);
    }

    sealed class CameraCallback(AndroidVideoRecorderService service, TaskCompletionSource<CameraDevice> opened) : CameraDevice.StateCallback
    {
        public override void OnOpened(CameraDevice camera) => opened.TrySetResult(camera);

        public override void OnDisconnected(CameraDevice camera)
        {
            camera.Close();
            service.Fail(opened, new Exception("The camera was disconnected"));
        }

        public override void OnError(CameraDevice camera, CameraError error)
        {
            camera.Close();
            service.Fail(opened, new Exception($"Camera error {error}"));
        }
    }

    sealed class SessionCallback(AndroidVideoRecorderService service, TaskCompletionSource<CameraCaptureSession> configured) : CameraCaptureSession.StateCallback
    {
        public override void OnConfigured(CameraCaptureSession session) => configured.TrySetResult(session);

        public override void OnConfigureFailed(CameraCaptureSession session) =>
            service.Fail(configured, new Exception("The camera could not configure the capture session"));
    }
}
