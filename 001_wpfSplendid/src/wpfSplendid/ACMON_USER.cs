/*
 * Mode numbers that MainWindow sends to ACMON and saves under the ini "Mode" key.
 */
namespace wpfSplendid
{
    internal static class ACMON_USER
    {
        public const int my_USER_MODE_STANDARD = 1;
        public const int my_USER_MODE_VIVID = 3;
        public const int my_USER_MODE_THEATER = 4;
        public const int my_USER_MODE_FIXTEMPERATURE = 6;
    }
}
