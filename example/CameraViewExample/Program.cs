// The least an app and the phone do to film one race with the library, on the Android stand-in.
// Arguments: filename, seconds to record, and optionally the frame-rate and stabilization labels
// of the page's radio buttons (e.g. "60 fps", "Locked") and a TimeFromMode name.
using Android.App;
using AndroidStandIn;
using MauiAndroidCameraViewLib;
using MauiAndroidCameraViewLib.Platforms.Android;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using Obritra.VideoEnums;
using TimeFromMode = Obritra.VideoEnums.TimeFromMode;

var mainThread = new MainThreadDispatcher();
DispatcherProvider.SetCurrent(mainThread);
var activity = new Activity(1080, 1920, Android.Manifest.Permission.Camera);
Platform.Init(activity, null);
var app = MauiApp.CreateBuilder()
    .ConfigureMauiHandlers(handlers => handlers.AddHandler<CameraPreviewView, CameraPreviewHandler>())
    .Build();

var preview = new CameraPreviewView();
var page = new ContentPage { Content = preview };
preview.ToHandler(new MauiContext(app.Services));
activity.SetContentView((Android.Views.View)preview.Handler!.PlatformView!);
var kapture = new VideoKapture(page, preview);
void Print(string step) => Console.WriteLine($"{step}: {kapture.ViewModel.State}");

// Everything a user does runs on the main thread, as the page's events and buttons do.
await mainThread.DispatchAsync(async () =>
{
    kapture.MainPage_Appearing(page, EventArgs.Empty);
    Print("Page appearing");
    kapture.OnFilenameCompleted(args.ElementAtOrDefault(0) ?? "");
    if (args.Length > 2)
        kapture.OnFrameRateCheckedChanged(new RadioButton { Content = args[2] }, new CheckedChangedEventArgs(true));
    if (args.Length > 3)
        kapture.OnStabilizationModeChanged(new RadioButton { Content = args[3] }, new CheckedChangedEventArgs(true));
    if (args.Length > 4)
        kapture.ViewModel.TimeFromMode = Enum.Parse<TimeFromMode>(args[4]);
    Print($"Filename '{kapture.Filename}', {kapture.SelectedFrameRate} fps, locked {kapture.UseLockedStabilization}, {kapture.ViewModel.TimeFromMode}");

    await kapture.OnButton_GetReady4Recording(activity);
    Print("Get ready");
    await kapture.OnButton_StartRecording_Clicked();
    Print("Start");
    if (kapture.ViewModel.TimeFromMode == TimeFromMode.WallClockSelect && kapture.ViewModel.State == MediaRecorderState.Recording)
    {
        kapture.ViewModel.GunState = GunStateEnum.Fired;
        kapture.ViewModel.GunDateTime = DateTime.Now;
    }
    await Task.Delay(TimeSpan.FromSeconds(double.Parse(args.ElementAtOrDefault(1) ?? "3")));
    DateTime videoStart = await kapture.OnButton_StopRecordingClicked();
    Print($"Stop (video started {videoStart:O})");
    kapture.MainPage_Disappearing(page, EventArgs.Empty);
    Print("Page disappearing");
});

string path = kapture.VideoFilePath;
Console.WriteLine($"MP4: '{path}', {(File.Exists(path) ? new FileInfo(path).Length : 0)} bytes");
Console.WriteLine($"JSON: {MetadataManager.ReadJsonComment(path)}");
Console.WriteLine($"Check4MetaInfo: {VideoInfo.Check4MetaInfo(path)}");
