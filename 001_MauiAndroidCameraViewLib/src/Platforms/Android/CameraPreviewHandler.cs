/*
 * Backs a CameraPreviewView on Android with a TextureView. When the view's Surface property
 * changes, the mapper swaps in the new Surface under a lock and releases the one held before. A
 * nested listener tracks the TextureView's SurfaceTexture. It sizes the texture buffer to the
 * display when the texture becomes available, resizes it on size changes, and asks the handler to
 * update. DisconnectHandler releases the held Surface and detaches the listener, once per handler.
 */
using Android.Graphics;
using Android.Views;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using System.Diagnostics;

namespace MauiAndroidCameraViewLib.Platforms.Android
{
    public class CameraPreviewHandler : ViewHandler<CameraPreviewView, TextureView>
    {
        /// <summary>
        /// Changes to CameraPreviewView.Surface go to MapSurface; all other properties keep the
        /// base ViewMapper behaviour.
        /// </summary>
        public static PropertyMapper<CameraPreviewView, CameraPreviewHandler> Mapper = new(ViewMapper)
        {
            [nameof(CameraPreviewView.Surface)] = MapSurface
        };

        public static CommandMapper<CameraPreviewView, CameraPreviewHandler> CommandMapper = new(ViewCommandMapper);

        /// <summary>
        /// Static, so a single lock is shared by every handler instance: MapSurface and
        /// DisconnectHandler are serialized across all previews.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Last Surface taken from the view; this handler releases and disposes it when it is
        /// replaced or on disconnect.
        /// </summary>
        private Surface _mediaSurface;
        private bool _isDisposed;

        public CameraPreviewHandler() : base(Mapper, CommandMapper)
        {
        }

        protected override TextureView CreatePlatformView()
        {
            // The listener is attached at creation so the texture's availability callback reaches
            // this handler.
            return new TextureView(Context!)
            {
                SurfaceTextureListener = new SurfaceTextureListener(this)
            };
        }

        private static void MapSurface(CameraPreviewHandler handler, CameraPreviewView view)
        {
            lock (_lock)
            {
                // A null or non-Surface value is ignored and the current surface stays in place.
                if (view.Surface is Surface newSurface)
                {
                    // Освобождаем старый Surface
                    if (handler._mediaSurface != null)
                    {
                        // Release errors are only logged, so the new surface is still stored
                        // below.
                        try
                        {
                            handler._mediaSurface.Release();
                            handler._mediaSurface.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine($"Error releasing old Surface: {ex.Message}");
                        }
                    }

                    handler._mediaSurface = newSurface;
                    // Acts only if the TextureView is already available; otherwise
                    // OnSurfaceTextureAvailable calls UpdateSurface later.
                    handler.UpdateSurface();
                }
            }
        }

        private void UpdateSurface()
        {
            if (PlatformView?.IsAvailable == true && _mediaSurface != null)
            {
                try
                {
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Error updating Surface: {ex.Message}");
                }
            }
        }

        private class SurfaceTextureListener : Java.Lang.Object,
            TextureView.ISurfaceTextureListener
        {
            private readonly CameraPreviewHandler _handler;
            private bool _isDisposed;
            private SurfaceTexture? _surfaceTexture;
            private bool _isFirstFrame = true;

            public SurfaceTextureListener(CameraPreviewHandler handler)
            {
                _handler = handler;
            }

            public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
            {
                _surfaceTexture = surface;

                // Get screen dimensions
                var displayMetrics = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.Resources.DisplayMetrics;
                // The buffer takes the activity's display size, not the width and height passed
                // in: a 1080x2400 screen gives a 1080x2400 buffer whatever the view's size.
                int screenWidth = displayMetrics.WidthPixels;
                int screenHeight = displayMetrics.HeightPixels;

                // Using screen dimensions instead of video dimensions
                surface.SetDefaultBufferSize(screenWidth, screenHeight);

                _handler.UpdateSurface();
            }

            public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
            {
                _surfaceTexture = null;
                // Returning true lets the TextureView release the texture itself; clearing the
                // field stops Dispose from releasing it a second time.
                return true;
            }

            public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
            {
                // Unlike the availability path, resizing uses the reported view size.
                surface.SetDefaultBufferSize(width, height);
            }

            public void OnSurfaceTextureUpdated(SurfaceTexture surface)
            {
                if (_isFirstFrame)
                {
                    _isFirstFrame = false;
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (!_isDisposed)
                {
                    // The texture is released only on explicit disposal; the base Dispose runs in
                    // every case.
                    if (disposing)
                    {
                        if (_surfaceTexture != null)
                        {
                            try
                            {
                                _surfaceTexture.Release();
                                _surfaceTexture = null;
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine($"Error releasing SurfaceTexture: {ex.Message}");
                            }
                        }
                    }

                    _isDisposed = true;
                }

                base.Dispose(disposing);
            }
        }

        protected override void DisconnectHandler(TextureView platformView)
        {
            lock (_lock)
            {
                // The flag makes later disconnects skip cleanup, though the base DisconnectHandler
                // still runs each time.
                if (!_isDisposed)
                {
                    // Общая очистка
                    if (_mediaSurface != null)
                    {
                        try
                        {
                            // Release is skipped for an invalid surface, but Dispose still runs.
                            if (_mediaSurface.IsValid)
                            {
                                _mediaSurface.Release();
                            }
                            _mediaSurface.Dispose();
                            _mediaSurface = null;
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine($"Error releasing Surface: {ex.Message}");
                        }
                    }

                    if (platformView != null)
                    {
                        // Detaching the listener stops texture callbacks from reaching a
                        // disconnected handler.
                        platformView.SurfaceTextureListener = null;
                    }

                    _isDisposed = true;
                }
            }

            base.DisconnectHandler(platformView);
        }
    }
}
