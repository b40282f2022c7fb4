/*
 * Shared code locks the screen to portrait or releases it to sensor rotation.
 */
namespace StreetTunerMobile.Interfaces
{
    public interface IOrientation
    {
        void LockOrientation(bool lockOrientation);
    }
}
