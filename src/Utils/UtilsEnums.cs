/*
 * Enums for gauge labels and shape, animation easing, fonts, gradients, keyboards, rings, project
 * sync progress and results, text formatting, timers and panel transitions. None sets explicit
 * values, so each number comes from declaration order and the first member is the default of an
 * unset field.
 */
namespace HMI.Utils
{
    public enum CircularGaugeLabelOrientation
    {
        Horizontal,
        Tangent,
        Radial
    }

    public enum CircularGaugeLabelPosition
    {
        Inside,
        Outside
    }

    public enum CircularGaugeShape
    {
        Circle,
        Pie
    }

    /// <summary>
    /// None is 0 and so the default; there are 32 members, 0 to 31.
    /// </summary>
    public enum EaseType
    {
        None,
        Linear,
        InQuadratic,
        OutQuadratic,
        InOutQuadratic,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuartic,
        OutQuartic,
        InOutQuartic,
        InSine,
        OutSine,
        InOutSine,
        InExponential,
        OutExponential,
        InOutExponential,
        InCircular,
        OutCircular,
        InOutCircular,
        InBack,
        OutBack,
        InOutBack,
        Elastic,
        SwingFromTo,
        SwingFrom,
        SwingTo,
        Bounce,
        BouncePast,
        FromTo,
        From,
        To
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldItalic
    }

    public enum GradientType
    {
        None,
        Linear,
        Radial,
        Angular
    }

    public enum KeyboardType
    {
        UnsignedInteger,
        SignedInteger,
        Decimal,
        Boolean,
        String
    }

    public enum RingPosition
    {
        Outer,
        Middle,
        Inner
    }

    public enum SyncProgressStatus
    {
        GettingUpdatedXML,
        SyncingProject,
        Downloading,
        Updating,
        Extracting,
        Converting
    }

    /// <summary>
    /// OK is 13, not 0. An unset SyncResultStatus reads as Canceled, so success must be tested
    /// against OK explicitly.
    /// </summary>
    public enum SyncResultStatus
    {
        Canceled,
        ConnectFail,
        DownloadXMLFail,
        ParseXMLFail,
        InsufficientFreeSpace,
        DownloadFail,
        CredentialsRequired,
        InvalidCredentials,
        DeviceIDMismatch,
        AppIDNotFound,
        UnknownException,
        NewVersionAvailable,
        InvalidProtocolVersionNumber,
        OK,
        ExtractFail,
        SecurityWarningNeeded
    }

    public enum TextFormat
    {
        None,
        Number,
        AllCaps
    }

    /// <summary>
    /// Internal, so visible only inside this assembly, unlike the other enums here.
    /// </summary>
    internal enum TimerIndex
    {
        TIMER_1,
        TIMER_2
    }

    /// <summary>
    /// None is 0; each other member pairs a Push or Cover style with one of four directions.
    /// </summary>
    public enum Transition
    {
        None,
        PushLeftToRight,
        PushRightToLeft,
        PushBottomToTop,
        PushTopToBottom,
        CoverLeftToRight,
        CoverRightToLeft,
        CoverBottomToTop,
        CoverTopToBottom
    }
}
