/*
 * Named uint results of card SDK calls, with kErr_None as zero for success; callers compare
 * returned codes against these, for example to show an application message for
 * kErr_IncorrectUserPW.
 */
namespace WeldaVia
{
    /// <summary>
    /// カードSDKのエラーコード
    /// </summary>
    class ErrorCode
    {
        public const uint kErr_None = 0;
        public const uint kErr_DeviceInternalError = 0xB011;
        public const uint kErr_DeviceBadParameter = 0xB012;
        public const uint kErr_DeviceNotFound = 0xB013;
        public const uint kErr_DeviceNoDisk = 0xB014;
        public const uint kErr_NoActivatedOSCard = 0xB015;
        public const uint kErr_TargetFileNotSupported = 0xB016;
        public const uint kErr_UnsupportedCard = 0xB017;
        public const uint kErr_NeedToLoginDeviceKey = 0xB018;
        public const uint kErr_IncorrectUserPW = 0xB019;
    }
}
