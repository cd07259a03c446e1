/*
 * Drives VideoKapture through the calls a page and its controls make: appearing, disappearing,
 * filename entry, get-ready, start, pause, continue, stop, cancel, auto-start and the radio
 * buttons. The checks cover the recorder state, the target path and the JSON record written into
 * the recorded MP4. Every click and page event goes through Phone onto the main thread and is
 * awaited, so each assertion sees the state after the handler has finished. Most tests reach
 * Previewing through ReadyAsync and end with Cancel or Stop, leaving the recorder Stopped.
 */
using Microsoft.Maui.Controls;
using Obritra.VideoEnums;
using Xunit;

namespace MauiAndroidCameraViewLib.Tests;

public class VideoKaptureTests
{
    /// <summary>
    /// The page appears first, then a GUID filename gives each test its own MP4, then GetReady
    /// runs. The Previewing assertion makes a setup failure show up here rather than in the test
    /// that follows.
    /// </summary>
    static async Task<(VideoKapture Kapture, CameraPreviewView Preview)> ReadyAsync()
    {
        var (kapture, preview) = Phone.ShowPage();
        await Phone.Raise(() => kapture.MainPage_Appearing(kapture, EventArgs.Empty));
        kapture.OnFilenameCompleted($"race{Guid.NewGuid():N}");
        await Phone.Click(() => kapture.OnButton_GetReady4Recording(Phone.Activity));
        Assert.Equal(MediaRecorderState.Previewing, kapture.ViewModel.State);
        return (kapture, preview);
    }

    /// <summary>
    /// State is read only after the awaited click has completed on the main thread.
    /// </summary>
    static async Task<MediaRecorderState> StateAfter(Func<Task> click, VideoKapture kapture)
    {
        await Phone.Click(click);
        return kapture.ViewModel.State;
    }

    [Fact]
    public async Task GetReady_NeedsAFilename_ThenPreviewsIntoAnMp4InMovies()
    {
        var (kapture, preview) = Phone.ShowPage();
        // A new VideoKapture starts Stopped, and GetReady does nothing until a filename has been
        // entered.
        Assert.Equal(MediaRecorderState.Stopped, await StateAfter(() => kapture.OnButton_GetReady4Recording(Phone.Activity), kapture));

        kapture.OnFilenameCompleted("race1");
        Assert.Equal(MediaRecorderState.Previewing, await StateAfter(() => kapture.OnButton_GetReady4Recording(Phone.Activity), kapture));
        string movies = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMovies)!.AbsolutePath;
        // The target path is the public Movies folder plus the entered name plus ".mp4", so
        // "race1" becomes Movies/race1.mp4.
        Assert.Equal(Path.Combine(movies, "race1.mp4"), kapture.VideoFilePath);
        // A valid surface shows the preview is drawing into the view that Phone put on screen.
        Assert.True(preview.Surface!.IsValid);
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);
    }

    [Fact]
    public async Task StartPauseContinue_MoveTheState()
    {
        var (kapture, _) = await ReadyAsync();
        Assert.Equal(MediaRecorderState.Recording, await StateAfter(kapture.OnButton_StartRecording_Clicked, kapture));
        Assert.Equal(MediaRecorderState.Paused, await StateAfter(kapture.OnButton_PauseRecording_Clicked, kapture));
        Assert.Equal(MediaRecorderState.Recording, await StateAfter(kapture.OnButton_ContinueRecording_Clicked, kapture));
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);
    }

    [Fact]
    public async Task ClicksInTheWrongState_LeaveTheStateAsItIs()
    {
        var (kapture, _) = Phone.ShowPage();
        // Start before GetReady leaves the state Stopped, and Stop with nothing recorded returns
        // DateTime.MinValue instead of a start time.
        Assert.Equal(MediaRecorderState.Stopped, await StateAfter(kapture.OnButton_StartRecording_Clicked, kapture));
        Assert.Equal(DateTime.MinValue, await Phone.Click(kapture.OnButton_StopRecordingClicked));

        (kapture, _) = await ReadyAsync();
        // Pause and Continue are ignored while only previewing, so the state stays Previewing.
        Assert.Equal(MediaRecorderState.Previewing, await StateAfter(kapture.OnButton_PauseRecording_Clicked, kapture));
        Assert.Equal(MediaRecorderState.Previewing, await StateAfter(kapture.OnButton_ContinueRecording_Clicked, kapture));
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);
    }

    [Fact]
    public async Task Stop_ReturnsTheStartTime_AndWritesTheRecordIntoTheMp4()
    {
        var (kapture, _) = await ReadyAsync();
        // Taking the time just before and just after the Start click brackets the moment recording
        // began, so the time Stop returns must fall between them.
        DateTime before = DateTime.Now;
        await Phone.Click(kapture.OnButton_StartRecording_Clicked);
        DateTime after = DateTime.Now;

        DateTime start = await Phone.Click(kapture.OnButton_StopRecordingClicked);
        Assert.Equal(MediaRecorderState.Stopped, kapture.ViewModel.State);
        Assert.InRange(start, before, after);
        // After Stop, the MP4 carries a record that passes Check4MetaInfo, whose VideoPath is the
        // file itself and whose VideoStart equals the time Stop returned.
        Assert.True(VideoInfo.Check4MetaInfo(kapture.VideoFilePath));
        var record = VideoInfo.CreateFromJson(MetadataManager.ReadJsonComment(kapture.VideoFilePath)!);
        Assert.Equal(kapture.VideoFilePath, record.VideoPath);
        Assert.Equal(start, record.VideoStart);
    }

    [Fact]
    public async Task Stop_WritesGunTimeForWallClock_AndDetectModeForGunFlash()
    {
        var (kapture, _) = await ReadyAsync();
        kapture.ViewModel.TimeFromMode = Obritra.VideoEnums.TimeFromMode.WallClockSelect;
        await Phone.Click(kapture.OnButton_StartRecording_Clicked);
        // The gun is marked fired while recording, as the gun button would do, and Stop copies
        // GunDateTime into the record's GunTime, which then passes the wall-clock rules.
        kapture.ViewModel.GunState = GunStateEnum.Fired;
        kapture.ViewModel.GunDateTime = DateTime.Now;
        await Phone.Click(kapture.OnButton_StopRecordingClicked);
        var record = VideoInfo.CreateFromJson(MetadataManager.ReadJsonComment(kapture.VideoFilePath)!);
        Assert.Equal(kapture.ViewModel.GunDateTime, record.GunTime);
        Assert.True(record.HasMetaInfo());

        // The same VideoKapture is used for a second recording: GetReady works again from Stopped,
        // and the new mode applies to the new file.
        kapture.ViewModel.TimeFromMode = Obritra.VideoEnums.TimeFromMode.FromGunFlash;
        await Phone.Click(() => kapture.OnButton_GetReady4Recording(Phone.Activity));
        await Phone.Click(kapture.OnButton_StartRecording_Clicked);
        await Phone.Click(kapture.OnButton_StopRecordingClicked);
        string json = MetadataManager.ReadJsonComment(kapture.VideoFilePath)!;
        // The enums are stored as numbers, and the exact substring also fixes DetectMode as coming
        // directly before TimeFrom. No GunTime is written, even though GunState is still Fired
        // from the first recording.
        Assert.Contains("\"DetectMode\":0,\"TimeFrom\":2", json);
        Assert.DoesNotContain("GunTime", json);
    }

    [Fact]
    public async Task Cancel_StopsFromPreviewAndFromRecording()
    {
        var (kapture, _) = await ReadyAsync();
        // Cancel brings both a preview and a running recording back to Stopped.
        Assert.Equal(MediaRecorderState.Stopped, await StateAfter(kapture.OnButton_CancelRecording_Clicked, kapture));

        await Phone.Click(() => kapture.OnButton_GetReady4Recording(Phone.Activity));
        await Phone.Click(kapture.OnButton_StartRecording_Clicked);
        Assert.Equal(MediaRecorderState.Stopped, await StateAfter(kapture.OnButton_CancelRecording_Clicked, kapture));
    }

    [Fact]
    public async Task AutoStart_RecordsAfterTheCountdown_UnlessPreviewEndsFirst()
    {
        var (kapture, _) = await ReadyAsync();
        // One second keeps the test short. Awaiting the click waits through the whole countdown,
        // after which recording is running and AutoStarted has been cleared.
        kapture.AutoStartSecs = 1;
        Assert.Equal(MediaRecorderState.Recording, await StateAfter(kapture.OnButton_AutoStartRecordingafterAutoStartSecs_Clicked, kapture));
        Assert.False(kapture.ViewModel.AutoStarted);
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);

        await Phone.Click(() => kapture.OnButton_GetReady4Recording(Phone.Activity));
        // The countdown task is not awaited, so the Cancel click runs on the main thread while the
        // countdown is still waiting.
        Task countdown = Phone.Click(kapture.OnButton_AutoStartRecordingafterAutoStartSecs_Clicked);
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);
        // The lambda hands back the countdown task that is already running rather than starting a
        // new one, so the state is read after it ends without having recorded.
        Assert.Equal(MediaRecorderState.Stopped, await StateAfter(() => countdown, kapture));
    }

    [Fact]
    public async Task Disappearing_ReleasesTheRecorder_AndAppearingOpensTheCameraAgain()
    {
        var (kapture, _) = await ReadyAsync();
        // Disappearing releases the recorder, so a later Start is ignored and State still reads
        // Previewing.
        await Phone.Raise(() => kapture.MainPage_Disappearing(kapture, EventArgs.Empty));
        Assert.Equal(MediaRecorderState.Previewing, await StateAfter(kapture.OnButton_StartRecording_Clicked, kapture));

        // Appearing reopens the camera, but Cancel and then GetReady are needed before Start can
        // record again.
        await Phone.Raise(() => kapture.MainPage_Appearing(kapture, EventArgs.Empty));
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);
        await Phone.Click(() => kapture.OnButton_GetReady4Recording(Phone.Activity));
        Assert.Equal(MediaRecorderState.Recording, await StateAfter(kapture.OnButton_StartRecording_Clicked, kapture));
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);
    }

    [Fact]
    public void FilenameEntry_KeepsTheOldNameForBlankOrInvalidText_AndTrimsGoodText()
    {
        var (kapture, _) = Phone.ShowPage();
        // Surrounding spaces are trimmed. Blank text and a name containing "/" are both rejected,
        // keeping "heat 2".
        kapture.OnFilenameCompleted("  heat 2  ");
        Assert.Equal("heat 2", kapture.Filename);
        kapture.OnFilenameCompleted("   ");
        kapture.OnFilenameCompleted("heat/3");
        Assert.Equal("heat 2", kapture.Filename);
    }

    [Fact]
    public async Task RadioButtons_SetFrameRateAndStabilization_ForTheNextRecording()
    {
        var (kapture, _) = Phone.ShowPage();
        // Check builds a RadioButton with the label as its Content and calls the handler with the
        // given checked state, as a radio group would.
        void Check(Action<object?, CheckedChangedEventArgs> changed, string label, bool isChecked = true) =>
            changed(new RadioButton { Content = label }, new CheckedChangedEventArgs(isChecked));

        Check(kapture.OnFrameRateCheckedChanged, "60 fps");
        Assert.Equal(60, kapture.SelectedFrameRate);
        // An unchecked event and an unknown label such as "Fast" both leave the rate at 60.
        Check(kapture.OnFrameRateCheckedChanged, "30 fps", isChecked: false);
        Check(kapture.OnFrameRateCheckedChanged, "Fast");
        Assert.Equal(60, kapture.SelectedFrameRate);
        Check(kapture.OnFrameRateCheckedChanged, "30 fps");
        Assert.Equal(30, kapture.SelectedFrameRate);
        // "Auto" gives 0 rather than a number of frames.
        Check(kapture.OnFrameRateCheckedChanged, "Auto");
        Assert.Equal(0, kapture.SelectedFrameRate);

        Check(kapture.OnStabilizationModeChanged, "Locked");
        Assert.True(kapture.UseLockedStabilization);
        Check(kapture.OnStabilizationModeChanged, "Standard");
        Assert.False(kapture.UseLockedStabilization);
        Check(kapture.OnStabilizationModeChanged, "Locked");

        // GetReady runs with the Auto frame rate and Locked stabilization chosen above, and must
        // still reach Previewing.
        kapture.OnFilenameCompleted($"race{Guid.NewGuid():N}");
        Assert.Equal(MediaRecorderState.Previewing, await StateAfter(() => kapture.OnButton_GetReady4Recording(Phone.Activity), kapture));
        await Phone.Click(kapture.OnButton_CancelRecording_Clicked);
    }
}
