/*
 * Checks that RecordingViewModel derives its button and visibility flags from State, TimeFromMode,
 * GunState and the auto-start settings. It also checks that TimeFromModePrefix gives one tag per
 * mode, and that changing State raises a change notification for every flag that reads it. Each
 * case builds a fresh view model with an object initializer, so no state carries between cases,
 * and nothing here touches the camera.
 */
using Xunit;

namespace MauiAndroidCameraViewLib.Tests;

using TimeFromMode = Obritra.VideoEnums.TimeFromMode;

public class RecordingViewModelTests
{
    /// <summary>
    /// Each string holds one character per flag, in the order of the comment below. For example,
    /// Previewing "01000110" means Start, Cancel and IsPreviewing are on and the other five are
    /// off.
    /// </summary>
    [Fact]
    public void ButtonFlags_FollowTheState()
    {
        // GetReady, Start, Pause, Continue, Stop, Cancel, Previewing, ShowHeadingEtc
        var expected = new Dictionary<MediaRecorderState, string>
        {
            [MediaRecorderState.Initial] = "00000001",
            [MediaRecorderState.Prepared] = "01000100",
            [MediaRecorderState.Previewing] = "01000110",
            [MediaRecorderState.Recording] = "00101100",
            [MediaRecorderState.Paused] = "00010100",
            [MediaRecorderState.Stopped] = "10000001",
            [MediaRecorderState.Released] = "00000001",
            [MediaRecorderState.Error] = "00000000",
        };
        foreach (var (state, flags) in expected)
        {
            // State is set through its setter in the initializer, so the flags read next already
            // reflect that state.
            var vm = new RecordingViewModel { State = state };
            bool[] actual = [vm.IsGetReadyButtonEnabled, vm.IsStartRecordingButtonEnabled, vm.IsPauseRecordingButtonEnabled,
                vm.IsContinueRecordingButtonEnabled, vm.IsStopRecordingButtonEnabled, vm.IsCancelButtonEnabled, vm.IsPreviewing, vm.IsShowHeadingEtcShowing];
            // Joining the flags into a 0/1 string in the same order makes a failure show two
            // strings that differ at the position of the wrong flag.
            Assert.Equal(flags, string.Concat(actual.Select(on => on ? '1' : '0')));
        }
    }

    [Fact]
    public void GunButton_OnlyInWallClockMode_WhileReadyAndPreparedPreviewingOrRecording()
    {
        // Previewing alone is not enough: with the TimeFromMode a new view model starts with, the
        // gun button stays off until WallClockSelect is chosen.
        var vm = new RecordingViewModel { State = MediaRecorderState.Previewing };
        Assert.False(vm.IsStartGunButtonEnabled);
        vm.TimeFromMode = TimeFromMode.WallClockSelect;
        Assert.True(vm.IsStartGunButtonEnabled);
        vm.State = MediaRecorderState.Recording;
        Assert.True(vm.IsStartGunButtonEnabled);
        // A fired gun disables the button. GunState goes back to Ready before the next checks, so
        // the Paused and Stopped failures come from State alone.
        vm.GunState = GunStateEnum.Fired;
        Assert.False(vm.IsStartGunButtonEnabled);
        vm.GunState = GunStateEnum.Ready;
        vm.State = MediaRecorderState.Paused;
        Assert.False(vm.IsStartGunButtonEnabled);
        vm.State = MediaRecorderState.Stopped;
        Assert.False(vm.IsStartGunButtonEnabled);
    }

    [Fact]
    public void AutoStartButton_NeedsWallClockPreviewAutoStartAndSeconds_AndIsDisabledDuringTheCountdown()
    {
        // AutoStart and a seconds count are already set, so only the mode keeps the button off
        // here.
        var vm = new RecordingViewModel { State = MediaRecorderState.Previewing, AutoStart = true, AutoStartSecs = 5 };
        Assert.False(vm.IsAutoStartGunButtonEnabled);
        vm.TimeFromMode = TimeFromMode.WallClockSelect;
        Assert.True(vm.IsAutoStartGunButtonEnabled);
        Assert.True(vm.IsAutoStartGunButtonVisible);

        // While the countdown runs (AutoStarted), the button stays visible but cannot be pressed
        // again.
        vm.AutoStarted = true;
        Assert.False(vm.IsAutoStartGunButtonEnabled);
        Assert.True(vm.IsAutoStartGunButtonVisible);
        vm.AutoStarted = false;
        Assert.True(vm.IsAutoStartGunButtonEnabled);

        // Zero seconds both hides and disables the button.
        vm.AutoStartSecs = 0;
        Assert.False(vm.IsAutoStartGunButtonEnabled);
        Assert.False(vm.IsAutoStartGunButtonVisible);
        vm.AutoStartSecs = 5;
        vm.AutoStart = false;
        Assert.False(vm.IsAutoStartGunButtonEnabled);
        vm.AutoStart = true;
        // Unlike the gun button, the auto-start button is hidden and disabled once recording has
        // begun.
        vm.State = MediaRecorderState.Recording;
        Assert.False(vm.IsAutoStartGunButtonEnabled);
        Assert.False(vm.IsAutoStartGunButtonVisible);
    }

    [Fact]
    public void TimeFromModePrefix_NamesEachMode()
    {
        // The local function makes a new view model for each mode, so the prefixes cannot affect
        // one another.
        string Prefix(TimeFromMode mode) => new RecordingViewModel { TimeFromMode = mode }.TimeFromModePrefix;
        Assert.Equal("VIDEOSTART", Prefix(TimeFromMode.FromVideoStart));
        Assert.Equal("GUNSOUND", Prefix(TimeFromMode.FromGunSound));
        Assert.Equal("GUNFLASH", Prefix(TimeFromMode.FromGunFlash));
        Assert.Equal("MANUAL", Prefix(TimeFromMode.ManuallySelect));
        Assert.Equal("WALLCLOCK", Prefix(TimeFromMode.WallClockSelect));
        // A value outside the enum falls back to the text "Unknown mode" rather than throwing.
        Assert.Equal("Unknown mode", Prefix((TimeFromMode)9));
    }

    [Fact]
    public void StateChange_RaisesEveryFlagThatReadsIt_AndTheSameStateRaisesNothing()
    {
        // The handler is attached after the initializer, so the notification for the first State
        // is not counted.
        var vm = new RecordingViewModel { State = MediaRecorderState.Stopped };
        var raised = new List<string?>();
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Setting the value State already has raises no notification at all.
        vm.State = MediaRecorderState.Stopped;
        Assert.Empty(raised);
        vm.State = MediaRecorderState.Previewing;
        // Assert.Equal compares the lists in order, so the setter must raise exactly these names
        // in this sequence. A new flag that reads State has to be added here in its place.
        Assert.Equal(
        [
            "State", "IsGetReadyButtonEnabled", "IsStartRecordingButtonEnabled", "IsPauseRecordingButtonEnabled",
            "IsContinueRecordingButtonEnabled", "IsStopRecordingButtonEnabled", "IsCancelButtonEnabled", "IsPreviewing",
            "EnableCrossHairs", "ShowCrossHairs", "IsStartGunButtonEnabled", "IsAutoStartGunButtonEnabled",
            "IsAutoStartGunButtonVisible", "IsShowHeadingEtcShowing", "CountdownMode",
        ], raised);
    }
}
