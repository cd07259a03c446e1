/*
 * Holds the recording screen's bindable state: the recorder state, gun state, timing mode and
 * auto-start settings. From these it works out which buttons are enabled or visible. Each setter
 * raises PropertyChanged for its own name and for the derived flags that read it, so bound views
 * pick up the new values. Every flag is recomputed when it is read. State changes go through
 * NotifyStateChange, which raises an event for State and for every flag that depends on it.
 * VideoKapture sets State from recorder events on the main thread and sets Previewing once the
 * preview starts. When recording stops, it reads TimeFromMode and GunDateTime to write the video
 * metadata.
 */
using System.ComponentModel;

namespace MauiAndroidCameraViewLib;

public class RecordingViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The default is the enum's zero value until VideoKapture's constructor sets Stopped.
    /// </summary>
    MediaRecorderState _state;
    public MediaRecorderState State
    {
        get => _state;
        set
        {
            // Assigning the current value raises nothing, so call NotifyStateChange to force a
            // refresh.
            if (State != value)
            {
                _state = value;
                NotifyStateChange();
            }
        }
    }

    public bool EnableCrossHairs
    {
        get => enableCrossHairs;
        // There is no equality check, so every assignment, even of the same value, raises events
        // for all state-derived properties through NotifyStateChange.
        set
        {
            enableCrossHairs = value;
            NotifyStateChange();
        }
    }

    public bool ShowCrossHairs => EnableCrossHairs;


    public bool IsGetReadyButtonEnabled => State == MediaRecorderState.Stopped;
    /// <summary>
    /// Each flag reads State alone: Prepared or Previewing enable Start, and Recording enables both
    /// Pause and Stop. Paused leaves only Continue and Cancel on.
    /// </summary>
    public bool IsStartRecordingButtonEnabled => State == MediaRecorderState.Prepared || State == MediaRecorderState.Previewing;
    public bool IsPauseRecordingButtonEnabled => State == MediaRecorderState.Recording;
    public bool IsContinueRecordingButtonEnabled => State == MediaRecorderState.Paused;
    public bool IsStopRecordingButtonEnabled => State == MediaRecorderState.Recording;

    public bool IsPreviewing => State == MediaRecorderState.Previewing;

    /// <summary>
    /// True only in Stopped, Released or Initial. The single bar is a logical OR on bools, so all
    /// three comparisons are evaluated.
    /// </summary>
    public bool IsShowHeadingEtcShowing => 
        (State == MediaRecorderState.Stopped
        | State == MediaRecorderState.Released
        | State == MediaRecorderState.Initial);

    /// <summary>
    /// True only between getting ready and stopping. Stopped and Error give false, so once
    /// ErrorOccurred sets Error, cancel is off.
    /// </summary>
    public bool IsCancelButtonEnabled => 
        State == MediaRecorderState.Recording ||
        State == MediaRecorderState.Paused ||
        State == MediaRecorderState.Prepared ||
        State == MediaRecorderState.Previewing;


    public GunStateEnum GunState
    {
        get => _Gunstate;
        // There is no equality check. It raises an event for GunState and for the start-gun flag,
        // the only derived value that reads GunState.
        set
        {
            _Gunstate = value;
            OnPropertyChanged(nameof(GunState));
            OnPropertyChanged(nameof(IsStartGunButtonEnabled));
        }
    }


    public bool IsStartGunButtonEnabled
    {
        get 
        {
            // Stopped, Released and Initial give false before the mode is looked at.
            if(IsShowHeadingEtcShowing)
            {
                return false;
            }

            // The gun can be fired by hand only in WallClockSelect mode, while Prepared, Previewing
            // or Recording, and only with the gun Ready. Paused gives false.
            if (_timeFromMode == Obritra.VideoEnums.TimeFromMode.WallClockSelect)
            {
                if (IsStartRecordingButtonEnabled || IsStopRecordingButtonEnabled)
                    {
                        if (GunState == GunStateEnum.Ready)
                            return true;
                        return false;
                    }

                return false;
            }
        
            return false;
        }
    }

    public bool IsAutoStartGunButtonEnabled
    {
        // Recomputes and stores the flag on each read. For example, Previewing, WallClockSelect,
        // AutoStart true, AutoStartSecs 10 and AutoStarted false give true.
        get
        {
            // AutoStarted's setter raises only its own name, so this flag refreshes only when
            // NotifyStateChange runs, as VideoKapture's auto-start handler does after setting
            // AutoStarted.
            if(AutoStarted)
            {
                _IsAutoStartGunButtonEnabled = false;
            }
            else if( State != MediaRecorderState.Previewing)
            {
                _IsAutoStartGunButtonEnabled = false;  
            }
            else if (_timeFromMode == Obritra.VideoEnums.TimeFromMode.WallClockSelect)
            {
                // Assigned both ways, so clearing AutoStart or AutoStartSecs turns it off again.
                _IsAutoStartGunButtonEnabled = IsStartRecordingButtonEnabled && AutoStart && AutoStartSecs > 0;
            }
            else
            {
                _IsAutoStartGunButtonEnabled = false;
            }
            return this._IsAutoStartGunButtonEnabled;
        }
    }


    public bool IsAutoStartGunButtonVisible
    {
        get
        {
            // The test is the same as IsAutoStartGunButtonEnabled without the AutoStarted check,
            // so during a countdown the button stays visible but disabled.
            if ( State != MediaRecorderState.Previewing)
            {
                _IsAutoStartGunButtonVisible = false;
            }
            else if (_timeFromMode == Obritra.VideoEnums.TimeFromMode.WallClockSelect)
            {
                _IsAutoStartGunButtonVisible = IsStartRecordingButtonEnabled && AutoStart && AutoStartSecs > 0;
            }
            else
            {
                _IsAutoStartGunButtonVisible = false;
            }
            return this._IsAutoStartGunButtonVisible;
        }
    }


    public Obritra.VideoEnums.TimeFromMode TimeFromMode
    {
        get => _timeFromMode;
        set
        {
            // Events are raised only on a real change: for the mode and for the three gun flags
            // that test WallClockSelect.
            if (_timeFromMode != value)
            {
                _timeFromMode = value;
                OnPropertyChanged(nameof(TimeFromMode));
                OnPropertyChanged(nameof(IsStartGunButtonEnabled));
                OnPropertyChanged(nameof(IsAutoStartGunButtonEnabled));
                OnPropertyChanged(nameof(IsAutoStartGunButtonVisible));
            }
        }
    }

    public string TimeFromModePrefix
    {
        get
        {
            // Each named mode maps to a fixed upper-case tag, and any other enum value gives
            // "Unknown mode".
            switch(TimeFromMode) 
            {
                case Obritra.VideoEnums.TimeFromMode.FromVideoStart:
                    return "VIDEOSTART";

                case Obritra.VideoEnums.TimeFromMode.FromGunSound:
                    return "GUNSOUND";

                case Obritra.VideoEnums.TimeFromMode.FromGunFlash:
                    return "GUNFLASH";

                case Obritra.VideoEnums.TimeFromMode.ManuallySelect:
                    return "MANUAL";

                case Obritra.VideoEnums.TimeFromMode.WallClockSelect:
                    return "WALLCLOCK";

                default:
                    return "Unknown mode";
            }
        }
    }

    public int AutoStartSecs
    {
        get => _AutoStartSecs;
        set
        {
            // The value is not range-checked. Zero or negative keeps both auto-start flags false,
            // and VideoKapture then skips the countdown wait.
            _AutoStartSecs = value;
            OnPropertyChanged(nameof(AutoStartSecs));
            OnPropertyChanged(nameof(IsAutoStartGunButtonEnabled));
            OnPropertyChanged(nameof(IsAutoStartGunButtonVisible));
        }
    }

    public CountDownMode CountdownMode
    {
        get => _countdownMode;
        set
        {
            // With Soft, the default, VideoKapture's auto-start waits one second per AutoStartSecs
            // while the preview lasts. Any other mode starts recording at once.
            _countdownMode = value;
            OnPropertyChanged(nameof(CountdownMode));
        }
    }

    public bool AutoStart
    {
        get => _AutoStart;
        set
        {
            _AutoStart = value;
            OnPropertyChanged(nameof(AutoStart));
            OnPropertyChanged(nameof(IsAutoStartGunButtonEnabled));
            OnPropertyChanged(nameof(IsAutoStartGunButtonVisible));
        }
    }

    public bool AutoStarted
    {
        get => _autoStarted;
        set
        {
            _autoStarted = value;
            OnPropertyChanged(nameof(AutoStarted));
        }
    }

    public DateTime RecordingStartTime
    {
        get => _recordingStartTime;
        set
        {
            _recordingStartTime = value;
            OnPropertyChanged(nameof(RecordingStartTime));
        }
    }


    public DateTime GunDateTime
    {
        get => _guntime;
        set
        {
            // VideoKapture copies this into the metadata GunTime only when stopping in
            // WallClockSelect mode. Until it is set, it stays at MinValue.
            _guntime = value;
            OnPropertyChanged(nameof(GunDateTime));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    bool enableCrossHairs = true;

    CountDownMode _countdownMode = CountDownMode.Soft;

    GunStateEnum _Gunstate;
    DateTime _recordingStartTime = DateTime.MinValue;
    DateTime _guntime = DateTime.MinValue;
    bool _IsAutoStartGunButtonEnabled;
    bool _IsAutoStartGunButtonVisible;

    Obritra.VideoEnums.TimeFromMode _timeFromMode;

    int _AutoStartSecs = 0;
    bool _autoStarted = false;
    bool _AutoStart = false;


    void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // Invoke runs the handlers synchronously on the calling thread, and VideoKapture first
        // posts its state changes to the main thread. Every call here passes an explicit name.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// This is public so callers can refresh every derived flag after changing an input whose
    /// setter does not raise them, such as AutoStarted. It also re-raises EnableCrossHairs and
    /// CountdownMode.
    /// </summary>
    public void NotifyStateChange()
    {
        OnPropertyChanged(nameof(State));
        OnPropertyChanged(nameof(IsGetReadyButtonEnabled));
        OnPropertyChanged(nameof(IsStartRecordingButtonEnabled));
        OnPropertyChanged(nameof(IsPauseRecordingButtonEnabled));
        OnPropertyChanged(nameof(IsContinueRecordingButtonEnabled));
        OnPropertyChanged(nameof(IsStopRecordingButtonEnabled));
        OnPropertyChanged(nameof(IsCancelButtonEnabled));
        OnPropertyChanged(nameof(IsPreviewing));
        OnPropertyChanged(nameof(EnableCrossHairs));
        OnPropertyChanged(nameof(ShowCrossHairs));
        OnPropertyChanged(nameof(IsStartGunButtonEnabled));
        OnPropertyChanged(nameof(IsAutoStartGunButtonEnabled));
        OnPropertyChanged(nameof(IsAutoStartGunButtonVisible));
        OnPropertyChanged(nameof(IsShowHeadingEtcShowing));
        OnPropertyChanged(nameof(CountdownMode));
    }
}
