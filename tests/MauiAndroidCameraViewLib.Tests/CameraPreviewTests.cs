using Android.Views;
using Xunit;

namespace MauiAndroidCameraViewLib.Tests;

public class CameraPreviewTests
{
    [Fact]
    public void Handler_SizesTheTextureToTheDisplay_AndReleasesReplacedAndLastSurfaces()
    {
        var (_, preview) = Phone.ShowPage();
        var textureView = (TextureView)preview.Handler!.PlatformView!;
        Assert.NotNull(textureView.SurfaceTextureListener);
        Assert.Equal((720, 1280), textureView.SurfaceTexture!.DefaultBufferSize);

        // Setting a second surface must release the first. The one still held is released only
        // when the handler disconnects.
        var first = new Surface(textureView.SurfaceTexture);
        var second = new Surface(textureView.SurfaceTexture);
        preview.Surface = first;
        preview.Surface = second;
        Assert.False(first.IsValid);
        Assert.True(second.IsValid);

        preview.Handler.DisconnectHandler();
        Assert.False(second.IsValid);
        Assert.Null(textureView.SurfaceTextureListener);
    }

    [Fact]
    public void SurfaceReleaseHandler_DisposeReleasesItsSurfaceOnce()
    {
        var handler = new SurfaceReleaseHandler();
        var surface = handler.Surface!;
        var texture = handler.SurfaceTexture!;
        Assert.True(surface.IsValid);

        handler.Dispose();
        // A second Dispose must not throw or release anything again.
        handler.Dispose();
        Assert.False(surface.IsValid);
        Assert.True(texture.IsReleased);
        Assert.Null(handler.Surface);
        Assert.Null(handler.SurfaceTexture);
    }
}
