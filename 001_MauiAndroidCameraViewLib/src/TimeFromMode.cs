/*
 * Declares a five-member enum naming modes for a time reference.
 */
namespace MauiAndroidCameraViewLib
{
    public enum TimeFromMode
    {
        /// <summary>
        /// Values follow declaration order, from FromVideoStart as 0 to WallClockSelect as 4.
        /// </summary>
        FromVideoStart, FromGunSound, FromGunFlash, ManuallySelect, WallClockSelect
    }
}
