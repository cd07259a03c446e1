using Android.Graphics;
using Android.Views;
using Java.Lang;

namespace MauiAndroidCameraViewLib;

/// <summary>
/// Owns an offscreen 1x1 SurfaceTexture and the Surface built on it, both released at most once
/// through ReleaseSurface or Dispose.
/// </summary>
public class SurfaceReleaseHandler : Java.Lang.Object,
	TextureView.ISurfaceTextureListener,
	IDisposable
{
	bool _disposed;

	public SurfaceTexture? SurfaceTexture => _surfaceTexture;
	public Surface? Surface => _surface;

	/// <summary>
	/// Static, so every instance shares one lock and serializes Dispose and ReleaseSurface across
	/// all handlers.
	/// </summary>
	static readonly object _lock = new();

	SurfaceTexture? _surfaceTexture;
	Surface? _surface;
	
	public SurfaceReleaseHandler()
	{
		try
		{
			// If creation throws, both fields stay null and ReleaseSurface skips them.
			_surfaceTexture = new SurfaceTexture(10);
			_surfaceTexture.SetDefaultBufferSize(1, 1);
			_surface = new Surface(_surfaceTexture);
		}
		catch (System.Exception)
		{
			
		}
	}

	public void OnFrameAvailable(SurfaceTexture? surfaceTexture)
	{
	}

	public bool OnSurfaceTextureDestroyed(SurfaceTexture texture)
	{
		// Returning true tells the TextureView the texture may be released once it is destroyed.
		return true;
	}

	public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
	{
	}

	public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
	{
	}

	public void OnSurfaceTextureUpdated(SurfaceTexture surface)
	{
	}

	protected override void Dispose(bool disposing)
	{
		lock (_lock) // Lock as this may be called from a different thread than ReleaseSurface()
		{
			// Set up to only call the code that frees the surface once even if Dispose() is called multiple times.
			if (!_disposed)
			{
				if (disposing)
				{
					this.ReleaseSurface();
				}

				_disposed = true;
			}

			base.Dispose(disposing);
		}
	}

	internal void ReleaseSurface()
	{
		lock (_lock) // Lock as this may be called from a different thread than Dispose()
		{
			try
			{
				if (_surface is not null)
				{
					try
					{
						try
						{
							if (_surface.IsValid)
							{
								_surface.Release();
							}
						}
						catch (System.Exception) { }
					}
					finally
					{
						// Runs even if Release throws, so the field is always cleared and a second
						// call does nothing.
						_surface.Dispose();
						_surface = null;
					}
				}

				if (_surfaceTexture is not null)
				{
					try
					{
						_surfaceTexture.Release();
					}
					catch (System.Exception) { }
					finally
					{
						_surfaceTexture.Dispose();
						_surfaceTexture = null;
					}
				}
			}
			catch (System.Exception)
			{
				
			}
		}
	}
}
