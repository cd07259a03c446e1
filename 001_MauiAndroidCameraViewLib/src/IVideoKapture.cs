/*
 * Declares what a camera recording page controller exposes: the chosen frame rate, stabilization
 * choice, output file path and a view model, plus page appearing/disappearing handlers,
 * button-driven recording controls returning tasks, and radio-button handlers for settings.
 * Stopping returns a DateTime from the implementation. Permission requests are a static abstract
 * member, so each implementing type supplies its own static version.
 */
using Android.Content;
using MauiAndroidCameraViewLib.Platforms.Android;
using Microsoft.Maui.Controls;

namespace MauiAndroidCameraViewLib;

public interface IVideoKapture
{
    int SelectedFrameRate { get; }
    bool UseLockedStabilization { get; }
    string VideoFilePath { get; }

    RecordingViewModel ViewModel { get; }

    void Dispose();
    // Event handlers
    void MainPage_Appearing(object sender, EventArgs e);
    void MainPage_Disappearing(object sender, EventArgs e);

    // Recording controls
    Task OnButton_CancelRecording_Clicked();
    Task OnButton_ContinueRecording_Clicked();
    Task OnButton_GetReady4Recording(Android.App.Activity activity);
    Task OnButton_NextPage();
    Task OnButton_PauseRecording_Clicked();
    Task OnButton_StartRecording_Clicked();
    Task OnButton_AutoStartRecordingafterAutoStartSecs_Clicked();
    Task<DateTime> OnButton_StopRecordingClicked();
    void OnFilenameCompleted(string filename);

    //  Recording settings
    void OnFrameRateCheckedChanged(object sender, CheckedChangedEventArgs e);
    void OnStabilizationModeChanged(object sender, CheckedChangedEventArgs e);

    //  Static Permission methods
    static abstract void RequestPermissionsStatic();
    //  UI helper methods
    void ShowMessage(string message);
}


/// <summary>
/// Explicit values fix the numeric mapping, so integers 0 to 3 stay tied to these names.
/// </summary>
public enum CountDownMode
{
    None = 0,
    Soft = 1,
    PopupRed = 2,
    PopupRainbow = 3
}
