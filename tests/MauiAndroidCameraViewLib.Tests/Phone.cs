using Android.App;
using AndroidStandIn;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using MauiAndroidCameraViewLib.Platforms.Android;

namespace MauiAndroidCameraViewLib.Tests;

/// <summary>What an app and the phone do before a page films: once for all tests.</summary>
static class Phone
{
    public static readonly MainThreadDispatcher MainThread = new();
    public static readonly Activity Activity = new(720, 1280);
    static readonly MauiContext Context;

    static Phone()
    {
        DispatcherProvider.SetCurrent(MainThread);
        Platform.Init(Activity, null);
        var app = MauiApp.CreateBuilder()
            .ConfigureMauiHandlers(handlers => handlers.AddHandler<CameraPreviewView, CameraPreviewHandler>())
            .Build();
        Context = new MauiContext(app.Services);
    }

    /// <summary>A page with a preview on screen, and the VideoKapture that drives it.</summary>
    public static (VideoKapture Kapture, CameraPreviewView Preview) ShowPage()
    {
        var preview = new CameraPreviewView();
        var page = new ContentPage { Content = preview };
        preview.ToHandler(Context);
        Activity.SetContentView((Android.Views.View)preview.Handler!.PlatformView!);
        return (new VideoKapture(page, preview), preview);
    }

    /// <summary>Runs a click on the main thread, as a page's button does, until it is done.</summary>
    public static Task Click(Func<Task> click) => MainThread.DispatchAsync(click);

    public static Task<T> Click<T>(Func<Task<T>> click) => MainThread.DispatchAsync(click);

    /// <summary>Raises a page event on the main thread and waits until it has run.</summary>
    public static Task Raise(Action pageEvent) => MainThread.DispatchAsync(pageEvent);
}
