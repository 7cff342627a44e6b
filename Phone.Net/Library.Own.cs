/*
 * Lists audio sample rates in hertz, with the same names and values as SP_AudioSampleRate up to
 * 32000, leaving out 44100 and 48000.
 */
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace Phone.Net
{
    public static partial class Library
    {
        public enum Magic_AudioSampleRate
        {
            Hz_8000 = 8000,
            Hz_11025 = 11025,
            Hz_12000 = 12000,
            Hz_16000 = 16000,
            Hz_22050 = 22050,
            Hz_24000 = 24000,
            Hz_32000 = 32000
        }

    }
}
