/*
 * Folder names for stored recordings, reports and recording zips, plus a Bluetooth permission
 * request code.
 */
namespace StreetTunerMobile.Constants
{
    public static class Constants
    {
        public const string RECORDINGS_DIRECTORY = "Recordings";
        public const string REPORTS_DIRECTORY = "Reports";
        public const string RECORDINGZIPS_DIRECTORY = "RecordingZips";
        public const int REQUEST_BLUETOOTH = 1;
    }
}
