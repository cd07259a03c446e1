using Microsoft.Maui.Controls;

namespace MauiAndroidCameraViewLib;

/// <summary>
/// The view that shows the camera preview. CameraPreviewHandler maps Surface, the preview surface
/// made from the handler's TextureView, and releases the one it replaces.
/// </summary>
public class CameraPreviewView : View
{
    public static readonly BindableProperty SurfaceProperty =
        BindableProperty.Create(nameof(Surface), typeof(Android.Views.Surface), typeof(CameraPreviewView));

    public Android.Views.Surface? Surface
    {
        get => (Android.Views.Surface?)GetValue(SurfaceProperty);
        set => SetValue(SurfaceProperty, value);
    }
}
