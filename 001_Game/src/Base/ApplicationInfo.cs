/*
 * Holds the app version, the Android and iOS build numbers and the build version as constants.
 */
namespace Base
{
    public class ApplicationInfo
    {
        public const string VERSION = "1.1.5";
        public const string ANDROID_VERSION_CODE = "21";
        public const string IOS_BUILD_NUMBER = "21";
        public const string BUILD_VERSION = "0";
    }
}
