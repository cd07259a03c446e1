using AndroidX.Core.App;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Obritra.VideoEnums;
using System.Diagnostics;
using System.Text.Json;


using Permission = Microsoft.Maui.ApplicationModel.Permissions;


namespace MauiAndroidCameraViewLib;

public class VideoKapture : IDisposable, IVideoKapture
{
    /// <summary>
    /// Poll interval in milliseconds while waiting for a permission to be granted.
    /// </summary>
    private const int TaskDelayUnit = 250;

    /// <summary>
    /// Polls made for one requested permission before it is taken as denied, one minute in all.
    /// </summary>
    private const int MaxPermissionPolls = 240;

    string _filename = "";
    public string Filename { get => _filename; set => _filename = value; }

    string _videoFilePath;
    string _videoInfoFilePath;
    string _VideoInfoStr = "";
    public string VideoFilePath
    {
        // Returns an empty string, never null, before a path has been set.
        get => _videoFilePath ?? string.Empty;
        set => _videoFilePath = value;
    }

    public string VideoInfoFilePath
    {
        get => _videoInfoFilePath ?? string.Empty;
        set => _videoInfoFilePath = value;
    }

    public string VideoInfoStr
    {
        get => _VideoInfoStr;
        set => _VideoInfoStr=  value;
    }

    DateTime _videoStart = DateTime.Now;
    public DateTime VideoStart
    {
        get => _videoStart;
        set => _videoStart = value;
    }

    int _selectedFrameRate = 30;

    public int AutoStartSecs
    {
        get => ViewModel.AutoStartSecs;
        set => ViewModel.AutoStartSecs = value;
    }

    public int SelectedFrameRate
    {
        get => _selectedFrameRate;
        set => _selectedFrameRate = value;
    }


    bool _useLockedStabilization = false;
    public bool UseLockedStabilization
    {
        get => _useLockedStabilization;
        set => _useLockedStabilization = value;
    }


    IVideoRecorderService? _videoRecorderService;

    CameraPreviewView? _cameraPreview = null;

    public RecordingViewModel ViewModel { get; }

    bool _disposed = false;
    int _screenWidth = 1080;
    int _screenHeight = 1920;
    Page _page;

    /// <summary>
    /// ViewModel starts as Stopped, so only the get-ready button is enabled until a preview session
    /// begins.
    /// </summary>
    public VideoKapture(Page page, CameraPreviewView? cameraPreview)
    {
        _page = page;
        _cameraPreview = cameraPreview;

        ViewModel = new()
        {
            State = MediaRecorderState.Stopped
        };

        _videoRecorderService = new AndroidVideoRecorderService();

        // Recorder events drive the UI state. Each handler posts to the main thread so bound
        // controls update there, whichever thread raises the event.
        _videoRecorderService.RecordingStarted += (sender, path) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ViewModel.State = MediaRecorderState.Recording;
            });
        };

        _videoRecorderService.RecordingStopped += (sender, path) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ViewModel.State = MediaRecorderState.Stopped;
            });
        };

        _videoRecorderService.RecordingPaused += (sender, path) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ViewModel.State = MediaRecorderState.Paused;
            });
        };

        _videoRecorderService.RecordingResumed += (sender, path) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ViewModel.State = MediaRecorderState.Recording;
            });
        };

        _videoRecorderService.ErrorOccurred += (sender, ex) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ViewModel.State = MediaRecorderState.Error;
                ShowMessage($"Error: {ex.Message}");
            });
        };
    }

    /// <summary>
    /// Destructor to finalize the class.
    /// </summary>
    ~VideoKapture()
    {
        // Finalizer path: disposing is false, so no managed objects are touched.
        Dispose(false);
    }

    /// <summary>
    /// Disposes of resources used by the class.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes of resources used by the class.
    /// </summary>
    /// <param name="disposing">Indicates whether the method is called from Dispose or the finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                //  Dispose managed resources
                _page.Appearing -= MainPage_Appearing;
                _page.Disappearing -= MainPage_Disappearing;

                // Dispose of any disposable resources
                if (_videoRecorderService is IDisposable disposable)
                {
                    disposable.Dispose();
                    // Cleared only when the service was disposed, which keeps Dispose idempotent
                    // together with _disposed.
                    _videoRecorderService = null;
                }
            }            // Dispose unmanaged resources (if any)

            // Set flag to indicate resources have been disposed
            _disposed = true;
        }
    }


    /// <summary>
    /// Page appearing handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public async void MainPage_Appearing(object sender, EventArgs e)
    {
        try
        {
            // Failures are shown as an alert instead of being rethrown, because an exception
            // escaping an async void handler would not reach the caller.
            await _videoRecorderService.InitializeAsync();
        }
        catch (Exception ex)
        {
            ShowMessage($"VK Error initializing camera: {ex.Message}");
        }
    }

    /// <summary>
    /// Page disappearing handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public async void MainPage_Disappearing(object sender, EventArgs e)
    {
        // Clean up resources when page disappears
        await _videoRecorderService.CleanupResourcesAsync();
    }

    public static async void RequestPermissionsStatic()
    {
        var context = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

        try
        {
            var packageInfo = context.PackageManager.GetPackageInfo(
                context.PackageName,
                Android.Content.PM.PackageInfoFlags.Permissions);

            if (packageInfo.RequestedPermissions != null)
            {

                // For Android, just request all the manifest permissions directly
                List<string> permissionsToRequest = new();

                foreach (var permission in packageInfo.RequestedPermissions)
                {
                    // Permissions not matched below keep Granted and are never requested.
                    var status = PermissionStatus.Granted;

                    if (permission == Android.Manifest.Permission.Camera)
                        status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                    else if (permission == Android.Manifest.Permission.RecordAudio)
                        status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                    else if (permission == Android.Manifest.Permission.AccessFineLocation)
                        status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    else if (permission == Android.Manifest.Permission.AccessCoarseLocation)
                        status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    else if (permission == Android.Manifest.Permission.ReadExternalStorage)
                        status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                    else if (permission == Android.Manifest.Permission.WriteExternalStorage)
                        status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

                    // Now call the OS directly to ask permission for what's not granted
                    // Only request permission if it's not already granted, otherwise will
                    // throw an exception, crashing the app
                    if (status != PermissionStatus.Granted)
                    {
                        permissionsToRequest.Add(permission);
                    }
                }

                // Requests go one at a time, with pauses around each, so only one system prompt is
                // open at once.
                if (permissionsToRequest.Count > 0)
                {
                    // Need to request in a loop here
                    foreach (var permission in permissionsToRequest)
                    {
                        await Task.Delay(500);
                        var status = PermissionStatus.Granted;
                        // Request missing permissions
                        AndroidX.Core.App.ActivityCompat.RequestPermissions(context,
                            new[]{
                                                    permission
                            },
                            101);

                        //
                        // There's a race here, where we handed off to the OS for asking
                        // but on certain Android OSs, we proceed here too soon
                        // where the OS handoff had failed
                        // and permission is still denied.
                        //
                        // Loop and check permission until it is granted, or until the wait
                        // runs out because the user denied it
                        int polls = 0;
                        do
                        {
                            await Task.Delay(TaskDelayUnit);
                            if (permission == Android.Manifest.Permission.Camera)
                                status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                            else if (permission == Android.Manifest.Permission.RecordAudio)
                                status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                            else if (permission == Android.Manifest.Permission.AccessFineLocation)
                                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                            else if (permission == Android.Manifest.Permission.AccessCoarseLocation)
                                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                            else if (permission == Android.Manifest.Permission.ReadExternalStorage)
                                status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                            else if (permission == Android.Manifest.Permission.WriteExternalStorage)
                                status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

                        }
                        while (status != PermissionStatus.Granted && ++polls < MaxPermissionPolls);
                        await Task.Delay(1000);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The original exception is wrapped and only its message is kept.
            throw new Exception("Error retrieving permissions: " + ex.Message);
        }
    }

    public void OnFilenameCompleted(string filename)
    {        
        try
        {
            // Whitespace-only input is rejected. On any rejection Filename keeps its previous
            // value.
            if (string.IsNullOrWhiteSpace(filename))
            {
                ShowMessage("Please enter a valid filename");
                return;
            }


            if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ShowMessage("Invalid filename. Please avoid using special characters.");
                return;
            }

            // Trimmed only after validation, so the invalid-character check sees the raw text.
            Filename = filename.Trim();
        }
        catch (Exception ex)
        {
            ShowMessage($"Error validating filename: {ex.Message}");
        }
    }


    public async Task OnButton_GetReady4Recording(Android.App.Activity? activity)
    {
        try
        {
            // Get screen dimensions
            if (activity != null)
            {
                var display = activity.WindowManager?.DefaultDisplay;
                
                // Use GetRealMetrics for more accurate dimensions
                if (display != null)
                {
                    var displayMetrics = new Android.Util.DisplayMetrics();
                    display.GetRealMetrics(displayMetrics);
                    
                    // Full physical display size. If the activity or display is null, the defaults
                    // of 1080x1920 remain.
                    _screenWidth = displayMetrics.WidthPixels;
                    _screenHeight = displayMetrics.HeightPixels;
                }
            }

            // Validate filename
            if (string.IsNullOrEmpty(Filename))
            {
                ShowMessage("Please enter a filename");
                return;
            }

            // Validate filename
            if (Filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ShowMessage("Invalid filename. Please avoid using special characters.");
                return;
            }

            // Ensure filename ends with .mp4
            string filename = Filename.Trim();
            // Case-insensitive, so "race.MP4" is kept as is and "race" becomes "race.mp4".
            if (!filename.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
            {
                filename += ".mp4";
            }

            // Get the external storage directory
            string externalPath = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryMovies)!.AbsolutePath;

            // Saved under the shared public Movies folder.
            VideoFilePath = Path.Combine(externalPath, filename);

            // Initialize and prepare the recorder
            try
            {
                // Initialize and prepare video recording using CameraX with selected frame rate and stabilization
                await _videoRecorderService.InitializeAsync();
                await _videoRecorderService.PrepareRecorderAsync(VideoFilePath, SelectedFrameRate, UseLockedStabilization);

                // Create a surface for preview
                Android.Views.Surface? previewSurface = null;

                if (_cameraPreview != null)
                {
                    // Get the Android view from the MAUI view
                    var nativeView = _cameraPreview.Handler?.PlatformView as Android.Views.TextureView;

                    // The texture must already be available. Otherwise the code falls through to
                    // the throw below and the state is left unchanged.
                    if (nativeView != null && nativeView.IsAvailable)
                    {
                        // Create a surface from the TextureView's surface texture
                        var surfaceTexture = nativeView.SurfaceTexture;

                        // Set a reasonable buffer size to avoid issues
                        surfaceTexture.SetDefaultBufferSize(_screenWidth, _screenHeight);

                        // Create a surface from the texture
                        previewSurface = new Android.Views.Surface(surfaceTexture);
                        _cameraPreview.Surface = previewSurface;

                        // Start preview session using CameraX with the same width and height used for preparation
                        await _videoRecorderService.StartPreviewSessionAsync(previewSurface, _screenWidth, _screenHeight);

                        // timing parameters
                        ViewModel.AutoStarted = false;
                        
                        // Reset the gun and countdown flags before changing State. The State
                        // change then raises NotifyStateChange, which recomputes every button from
                        // these new values.
                        ViewModel.GunState = GunStateEnum.Ready;
                        // Update buttons state after preview starts
                        ViewModel.State = MediaRecorderState.Previewing;
                        return;
                    }
                }
                // Reached whenever no usable preview surface exists. The inner catch turns this
                // into an alert.
                throw new Exception("Camera preview surface is not available");
            }
            catch (Exception ex)
            {
                ShowMessage($"Error preparing recorder: {ex.Message}");
                return;
            }
        }
        catch (Exception ex)
        {
            ShowMessage($"Error getting ready for recording: {ex.Message}");
            return;
        }
    }


    public async Task OnButton_CancelRecording_Clicked()
    {
        try
        {
            // Clean up resources using CameraX
            await _videoRecorderService.CleanupResourcesAsync();

            // Update recording state
            // MediaRecorder is now released in CleanupResourcesAsync
            ViewModel.State = MediaRecorderState.Stopped;
            return;
        }
        catch (Exception ex)
        {
            ShowMessage($"Error canceling recording: {ex.Message}");
            return;
        }
    }

    public async Task OnButton_StartRecording_Clicked()
    {
        try
        {

            // Start recording using CameraX
            await _videoRecorderService.StartRecordingAsync();

            return;
        }
        catch (Exception ex)
        {
            ShowMessage($"Error starting recording: {ex.Message}");
            return;
        }
    }

    public async Task OnButton_AutoStartRecordingafterAutoStartSecs_Clicked()
    {

        try
        {
            // exit if preview has stopped
            if (ViewModel.State != MediaRecorderState.Previewing)
                return;

            // Marking the countdown as started disables the auto-start button. NotifyStateChange
            // is needed because the AutoStarted setter doesn't raise the button flags.
            ViewModel.AutoStarted = true;
            ViewModel.NotifyStateChange();

            // Only halt thread if in soft mode
            if (ViewModel.CountdownMode == CountDownMode.Soft)
            {
                // One-second steps, so for example AutoStartSecs = 5 waits about 5 s. Leaving
                // Previewing through cancel or stop ends the wait early.
                int delay = ViewModel.AutoStartSecs;

                if (delay > 0)
                {
                    for (int i = 0; i < delay; i++)
                    {
                        await Task.Run(() =>
                        {
                            // Sleeping on a pool thread keeps the UI thread free during the
                            // countdown.
                            System.Threading.Thread.Sleep(1000);
                        });

                        // Check for cancellation
                        if (ViewModel.State != MediaRecorderState.Previewing)
                        {
                            break;
                        }
                    }
                }
            }
            // In hard mode, we continue without delay

            ViewModel.AutoStarted = false;
            // Re-enables the auto-start rules before recording begins.
            ViewModel.NotifyStateChange();

	        // Start recording using CameraX if still previewing
            if (ViewModel.State == MediaRecorderState.Previewing)
            {
                // Checked again because the session may have ended during the countdown. Recording
                // then does not start.
                await _videoRecorderService.StartRecordingAsync();
            }
        }
        catch (Exception ex)
        {
            ShowMessage($"Error starting recording: {ex.Message}");
        }
    }

    public async Task OnButton_PauseRecording_Clicked()
    {
        try
        {
            // Pause recording using CameraX
            await _videoRecorderService.PauseRecordingAsync();
        }
        catch (Exception ex)
        {
            ShowMessage($"Error pausing recording: {ex.Message}");
        }

    }

    public async Task OnButton_ContinueRecording_Clicked()
    {
        try
        {

            // Resume recording using CameraX
            await _videoRecorderService.ResumeRecordingAsync();
        }
        catch (Exception ex)
        {
            ShowMessage($"Error resuming recording: {ex.Message}");
        }

    }

    public async Task<DateTime> OnButton_StopRecordingClicked()
    {

        try
        {
            // Stop recording and GET the video start DateTime
            DateTime videoStart = await _videoRecorderService.StopRecordingAsync();

            // recording service stop raises an event to change the state

            VideoInfoStr = $"Video saved to: {VideoFilePath}";

            // this is added here after constructing metadata copy, rather than being 
            // written when camera starts.
            VideoInfo vi = new VideoInfo()
            {
                // The name of the file actually saved, which GetReady trimmed and gave one .mp4.
                Filename = Path.GetFileName(VideoFilePath),
                VideoPath = VideoFilePath,
                VideoStart = videoStart,
                TimeFrom = this.ViewModel.TimeFromMode
            };
            // FromGunFlash sets a detection mode and WallClockSelect records the fired gun time.
            // FromVideoStart, FromGunSound and ManuallySelect keep the VideoInfo defaults.
            switch (vi.TimeFrom)
            {
                case Obritra.VideoEnums.TimeFromMode.FromGunFlash:
                    vi.DetectMode = Obritra.VideoEnums.VideoDetectMode.FromFlash;
                    break;

                case Obritra.VideoEnums.TimeFromMode.WallClockSelect:
                    vi.GunTime = this.ViewModel.GunDateTime;
                    break;

                case Obritra.VideoEnums.TimeFromMode.FromVideoStart:
                case Obritra.VideoEnums.TimeFromMode.FromGunSound:
                    break;
            }

            string json = vi.ToJson();

            // Write to file
            try
            {
                // A failed write is shown, and stopping still returns the start time.
                if (!MetadataManager.WriteJsonComment(VideoFilePath, json))
                    ShowMessage($"Error writing video metadata to {VideoFilePath}");

                await Task.Delay(500);
                // test the reading
                MetadataManager.ReadJsonComment(VideoFilePath);

            }
            catch (Exception)
            {
            }

            // Callers receive DateTime.MinValue when stopping fails.
            return videoStart;
        }
        catch (Exception ex)
        {
            ShowMessage($"Error stopping recording: {ex.Message}");
            return DateTime.MinValue;
        }
    }

    public void OnFrameRateCheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        // Switching radio buttons also raises an unchecked event on the old one, and only the
        // newly checked button is acted on.
        if (!e.Value) return;

        var radioButton = sender as RadioButton;
        if (radioButton == null) return;

        string value = radioButton.Content?.ToString() ?? "";
        // Matched by substring of the label, with "30" tested before "60". A label with none of
        // the three keeps the previous rate.
        if (value.Contains("30"))
        {
            SelectedFrameRate = 30;
        }
        else if (value.Contains("60"))
        {
            SelectedFrameRate = 60;
        }
        else if (value.Contains("Auto"))
        {
            SelectedFrameRate = 0; // Auto mode
        }

        Debug.WriteLine($"Frame rate changed to: {SelectedFrameRate} fps");
    }

    public void OnStabilizationModeChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (!e.Value) return;

        var radioButton = sender as RadioButton;
        if (radioButton == null) return;

        string value = radioButton.Content?.ToString() ?? "";
        // A label containing neither word keeps the previous mode.
        if (value.Contains("Standard"))
        {
            UseLockedStabilization = false;
        }
        else if (value.Contains("Locked"))
        {
            UseLockedStabilization = true;
        }

        Debug.WriteLine($"Stabilization mode changed to: {(UseLockedStabilization ? "Locked" : "Standard")}");
    }


    public async Task OnButton_NextPage()
    {
        // ensure any audio events at this point can be recorded
        await Task.Delay(1);
    }
    Task DisplayAlert(string title, string message, string cancel)
    {
        return _page.DisplayAlert(title, message, cancel);
    }

    public void ShowMessage(string message)
    {
        // Posted to the main thread so it can be called from any thread. It returns before the
        // alert is dismissed.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await DisplayAlert("Alert", message, "OK");
            return;
        });
    }


    bool InvalidFileName(string fileName)
    {
        if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return true;
        }
        return false;
    }
}
