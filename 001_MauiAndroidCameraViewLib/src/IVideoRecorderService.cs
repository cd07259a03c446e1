using Android.Views;

namespace MauiAndroidCameraViewLib
{
    /// <summary>
    /// The media recorder state
    /// </summary>
    public enum MediaRecorderState
    {
        /// <summary>
        /// The initial state
        /// </summary>
        Initial,
        /// <summary>
        /// The prepared state
        /// </summary>
        Prepared,  
        /// <summary>
        /// The previewing
        /// </summary>
        Previewing,  
        /// <summary>
        /// The recording
        /// </summary>
        Recording,   
        /// <summary>
        /// The paused
        /// </summary>
        Paused,      
        /// <summary>
        /// The stopped
        /// </summary>
        Stopped,     
        /// <summary>
        /// The released
        /// </summary>
        Released,    
        /// <summary>
        /// The error
        /// </summary>
        Error,       
        /// <summary>
        /// The processing
        /// </summary>
        Processing     
    };

    /// <summary>
    /// The video-recorder Service Interface
    /// </summary>
    public interface IVideoRecorderService
    {
        /// <summary>
        /// Implementers must declare these events. The service holds a reference to each handler's
        /// target, so a handler that is never removed keeps its subscriber reachable for as long as
        /// the service lives.
        /// </summary>
        public event EventHandler<string> RecordingStarted;

        /// <summary>
        /// The start, stop, pause and resume events all pass a string, and nothing here defines
        /// what it holds, so subscribers should not rely on a particular format.
        /// </summary>
        public event EventHandler<string> RecordingStopped;

        public event EventHandler<string> RecordingPaused;

        /// <summary>
        /// Resumed pairs with Paused in the same way that ResumeRecordingAsync pairs with
        /// PauseRecordingAsync.
        /// </summary>
        public event EventHandler<string> RecordingResumed;

        /// <summary>
        /// Only this event carries an Exception. The public modifier on interface members has been
        /// optional since C# 8 and changes nothing.
        /// </summary>
        public event EventHandler<Exception> ErrorOccurred;

        /// <summary>
        /// Gets a value indicating whether this instance is recording.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is recording; otherwise, <c>false</c>.
        /// </value>
        public bool IsRecording { get; }
        /// <summary>
        /// Gets the state of the recorder.
        /// </summary>
        /// <value>
        /// The state of the recorder.
        /// </value>
        public MediaRecorderState RecorderState { get; }
        /// <summary>
        /// Gets the current video path.
        /// </summary>
        /// <value>
        /// The current video path.
        /// </value>
        public string CurrentVideoPath { get; }

        /// <summary>
        /// Initializes the asynchronously.
        /// </summary>
        /// <returns></returns>
        Task InitializeAsync();

        /// <summary>
        /// Prepares the recorder asynchronously.
        /// </summary>
        /// <param name="videoFilePath">The video file path.</param>
        /// <param name="frameRate">The frame rate.</param>
        /// <param name="useLockedStabilization">if set to <c>true</c> [use locked stabilization].</param>
        /// <returns></returns>
        Task PrepareRecorderAsync(string videoFilePath, int frameRate, bool useLockedStabilization);

        /// <summary>
        /// Starts the recording asynchronously.
        /// </summary>
        /// <returns></returns>
        Task StartRecordingAsync();

        /// <summary>
        /// Pauses the recording asynchronously.
        /// </summary>
        /// <returns></returns>
        Task PauseRecordingAsync();

        /// <summary>
        /// Resumes the recording asynchronously.
        /// </summary>
        /// <returns></returns>
        Task ResumeRecordingAsync();

        /// <summary>
        /// Stops the recording asynchronously.
        /// </summary>
        /// <returns></returns>
        Task<DateTime> StopRecordingAsync();

        /// <summary>
        /// Starts the preview session asynchronously.
        /// </summary>
        /// <param name="previewSurface">The preview surface.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="screenHeight">Height of the screen.</param>
        /// <returns></returns>
        Task StartPreviewSessionAsync(Surface previewSurface, int screenWidth, int screenHeight);

        /// <summary>
        /// Cleanups the resources asynchronously.
        /// </summary>
        /// <returns></returns>
        Task CleanupResourcesAsync();
    }
}
