namespace MauiAndroidCameraViewLib;

/// <summary>
/// Declaration order makes Ready the default value 0, so an unset field starts Ready.
/// </summary>
public enum GunStateEnum
{
    Ready,           // Ready, nothing is triggered.
    Fired           // Trigger fired - enough is enough! Gun is released immediately.
}
