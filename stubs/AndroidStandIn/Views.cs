// Stand-in for Android's views, surfaces, display and Range. A TextureView becomes available only once
// it is on screen: Activity.SetContentView lays it out, makes its SurfaceTexture and tells its
// listener, as a phone does on the first draw. Nothing is drawn here.
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }

    public class Range : Java.Lang.Object
    {
        public Range(Java.Lang.Object lower, Java.Lang.Object upper)
        {
        }
    }
}

namespace Android.Graphics
{
    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName)
        {
        }

        /// <summary>The size of the images a producer such as the camera draws into it.</summary>
        internal (int Width, int Height) DefaultBufferSize { get; private set; }

        internal bool IsReleased { get; private set; }

        public void SetDefaultBufferSize(int width, int height) => DefaultBufferSize = (width, height);

        public void Release() => IsReleased = true;
    }
}

namespace Android.Views
{
    public interface IWindowManager
    {
        Display? DefaultDisplay { get; }
    }

    internal class WindowManagerImpl(Display display) : Java.Lang.Object, IWindowManager
    {
        public Display? DefaultDisplay => display;
    }

    public class Display(int widthPixels, int heightPixels) : Java.Lang.Object
    {
        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = widthPixels;
            outMetrics.HeightPixels = heightPixels;
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
        }

        internal virtual void OnLaidOut(int width, int height)
        {
        }
    }

    public class TextureView(Context context) : View(context)
    {
        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }

        public ISurfaceTextureListener? SurfaceTextureListener { get; set; }

        public SurfaceTexture? SurfaceTexture { get; private set; }

        public bool IsAvailable => SurfaceTexture is not null;

        internal override void OnLaidOut(int width, int height)
        {
            SurfaceTexture ??= new SurfaceTexture(0);
            SurfaceTextureListener?.OnSurfaceTextureAvailable(SurfaceTexture, width, height);
        }
    }

    public class Surface : Java.Lang.Object
    {
        readonly SurfaceTexture? _surfaceTexture;
        bool _released;

        public Surface(SurfaceTexture surfaceTexture) => _surfaceTexture = surfaceTexture;

        /// <summary>The input surface a MediaRecorder gives to the camera.</summary>
        internal Surface()
        {
        }

        public bool IsValid => !_released && _surfaceTexture?.IsReleased != true;

        public void Release() => _released = true;
    }
}
