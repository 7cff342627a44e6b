namespace Telephone
{
    /// <summary>
    /// Режим окна. The value is the index in PhoneWindow.ScreenModesList and in the screen-mode
    /// combo, and it is stored as Global/ScreenMode.
    /// </summary>
    public enum ScreenMode
    {
        User = 0,
        FullScreen = 1,
        CompactVideoWithButton = 2,
        CompactWithButton = 3,
        CompactVideo = 4,
        Compact = 5
    }
}
