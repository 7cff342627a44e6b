/*
 * Turns a buffer of incoming DTMF symbols into live call-quality changes. Symbols pile up through
 * AppendDTMFSymbol, and ApplySmartQuality parses the buffer into lexems; each lexem steps the
 * resolution, frame rate, video quality, bitrate or sound-rate index, notifies an incoming call,
 * or switches camera. Each lexem it acts on trims the consumed prefix from the buffer and marks
 * that a change was made. ClearSmartQuality ends a round: if nothing changed it snapshots the
 * current configuration with SaveSmartQuality, otherwise it rolls the configuration back with
 * RestoreSmartQuality, then empties the buffer and reloads the step counters from the
 * configuration.
 */
using System;
using System.Text;

namespace Phone.Net
{
    /// <summary>
    /// High quality connection control class
    /// </summary>
    internal sealed class SmartQuality
    {
        /// <summary>
        /// ApplySmartQuality uses it for camera switching, incoming-call notification and the
        /// active audio channel, and calls its SetQuality after each video setting it writes.
        /// </summary>
        private Core core;
        /// <summary>
        /// Copy of core.Config taken in the constructor; video settings are written through it,
        /// while the sound-rate code reads core.Config directly.
        /// </summary>
        private Configuration config;

        /// <summary>
        /// Pending DTMF text not yet consumed by a handled lexem; symbols are appended as strings,
        /// so a multi-character symbol such as "CA" takes several positions.
        /// </summary>
        private StringBuilder incomingDtmf = new StringBuilder();
        /// <summary>
        /// After a lexem is handled, parser.Position is passed to ClearBuffer as the count of
        /// leading characters to drop.
        /// </summary>
        private Parser parser = new Parser();

        /// <summary>
        /// Working counters are stepped by ApplySmartQuality and reloaded from config by
        /// ClearSmartQuality; ApplySmartQuality keeps the frame rate within 0..30.
        /// </summary>
        private int currentFPS = 15;
        /// <summary>
        /// An index into BitrateValues, not a bitrate, so the default 2 stands for 512000.
        /// </summary>
        private int currentBitrate = 2;
        /// <summary>
        /// ApplySmartQuality keeps this within 0..10.
        /// </summary>
        private int currentQuality = 5;

        /// <summary>
        /// The last* fields form the snapshot that SaveSmartQuality writes and RestoreSmartQuality
        /// writes back to config.
        /// </summary>
        private int lastFPS = 15;

        /// <summary>
        /// lastBitrate is the BitrateValues index from GetBitrate, clamped to 0; lastBitrateF keeps
        /// the exact bitrate, which may fall between table entries.
        /// </summary>
        private int lastBitrate = 2;
        private int lastBitrateF = 2;
        private int lastQuality = 5;


        /// <summary>
        /// ApplySmartQuality treats this as a position in config.VideoResolutionsList, while
        /// ClearSmartQuality loads it from the current resolution's Index; lastResolution holds an
        /// Index that RestoreSmartQuality matches against the list entries.
        /// </summary>
        private int curretResolution = 0;
        private int lastResolution = 0;

        /// <summary>
        /// Gates RestoreSmartQuality so it writes nothing until a snapshot has been taken.
        /// </summary>
        private bool isSaveSmartQuality = false;
        /// <summary>
        /// Set when any lexem is acted on since the last ClearSmartQuality, which then chooses
        /// restore over save.
        /// </summary>
        private bool enableChangingPropertyOnSMARTQ = false;
        
        /// <summary>
        /// Ascending bitrate ladder; GetBitrate's interval search depends on this order.
        /// </summary>
        private int[] BitrateValues = new[]
		{
			128000, 256000, 512000, 640000, 768000, 896000, 1024000, 2048000, 4096000, 8192000
		};

        /// <summary>
        /// Sound-rate ladder indexed by config.CurrentSoundRate; index 0 holds 0, which is where
        /// ClearSmartQuality resets the index.
        /// </summary>
        private int[] SoundRateValues = new[]
        {
            0, 8000, 12000, 16000, 22050, 24000, 32000
        };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="core"></param>
        public SmartQuality(Core core)
        {
            this.core = core;
            config = this.core.Config;

            Logger.Log.Debug("SmartQuality enabled");
        }

        /// <summary>
        /// Append dtmf symbol to buffer
        /// </summary>
        /// <param name="symbol">DTMF symbol</param>
        public void AppendDTMFSymbol(string symbol)
        {
            // Appending never parses; the buffer is acted on only when ApplySmartQuality is
            // called.
            incomingDtmf.Append(symbol);

            Logger.Log.Debug(this + " receive dtmf: " + symbol + " dtmf buffer: " + Dtmf());
        }

        /// <summary>
        /// Append camera change symbol to buffer
        /// </summary>
        public void AppenCameraChangeSymbol()
        {
            // A camera change is sent in-band as the two characters "CA", so it goes through the
            // same buffer and parser as DTMF.
            AppendDTMFSymbol("CA");
        }

        /// <summary>
        /// Clear buffer 
        /// </summary>
        public void ClearBuffer()
        {
            // The guard keeps an already empty buffer from logging a clear.
            if (incomingDtmf.Length > 0)
            {
                incomingDtmf.Remove(0, incomingDtmf.Length);
                Logger.Log.Debug("SmartQuality ClearBuffer");
            }
        }

        /// <summary>
        /// Clear buffer
        /// </summary>
        /// <param name="position">End position</param>
        public void ClearBuffer(int position)
        {
            // Removes only a prefix of 1..Length characters; a position of 0, a negative one or
            // one beyond the buffer empties it instead, e.g. buffer "12" with position 5 becomes
            // empty.
            if (0 < position && position <= incomingDtmf.Length)
            {
                incomingDtmf.Remove(0, position);
                Logger.Log.Debug("SmartQuality ClearBuffer");
            }
            else
            {
                ClearBuffer();
            }
        }

        /// <summary>
        /// Apply 
        /// </summary>
        public void ApplySmartQuality()
        {
            // With an empty buffer the parser is not called and no setting changes.
            if (incomingDtmf.Length == 0)
            {
                return;
            }

            Lexem[] lexem = null;

            try
            {
                // Lexems are handled in array order; a failed parse or a null array leaves the
                // buffer untouched for a later call.
                if (parser.TryParse(incomingDtmf.ToString(), out lexem) && lexem != null)
                {
                    for (int lexemIndex = 0; lexemIndex < lexem.Length; lexemIndex++)
                     {
                        // Each handled lexem sets the change flag and drops the consumed prefix
                        // before acting. Stepping past the last resolution pulls the position back
                        // without applying anything: with four resolutions, position 3 becomes 4,
                        // then 3 again, and SetQuality is not called.
                        if (lexem[lexemIndex] == Lexem.video_plus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            curretResolution++;

                            if (curretResolution < config.VideoResolutionsList.Length)
                            {
                                config.CurrentVideoResolution = config.VideoResolutionsList[curretResolution];
                                core.SetQuality();
                            }
                            else
                            {
                                curretResolution = config.VideoResolutionsList.Length - 1;
                            }
                        }

                        // Stepping below the first resolution resets the position to 0 without
                        // applying, so repeated minus steps at the bottom change nothing.
                        if (lexem[lexemIndex] == Lexem.video_minus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            curretResolution--;

                            if (0 <= curretResolution && curretResolution < config.VideoResolutionsList.Length)
                            {
                                config.CurrentVideoResolution = config.VideoResolutionsList[curretResolution];
                                core.SetQuality();
                            }
                            else
                            {
                                curretResolution = 0;
                            }
                        }

                        // The sound-rate index lives in core.Config rather than in a field here;
                        // from index 0 it goes to -1 and is reset to 0 without calling SetHDAudio,
                        // while from 1 it applies SoundRateValues[0].
                        if (lexem[lexemIndex] == Lexem.soundRate_minus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.Config.CurrentSoundRate -= 1;

                            if (0 <= core.Config.CurrentSoundRate && core.Config.CurrentSoundRate < SoundRateValues.Length)
                            {
                                core.ActiveSession.AudioChannel.SetHDAudio(SoundRateValues[core.Config.CurrentSoundRate]);
                            }else
                            {
                                core.Config.CurrentSoundRate = 0;
                            }
                        }

                        // At index 6 (32000) a plus step gives 7, which is reset to 6 without
                        // another SetHDAudio call.
                        if (lexem[lexemIndex] == Lexem.soundRate_plus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.Config.CurrentSoundRate += 1;

                            if (0 <= core.Config.CurrentSoundRate && core.Config.CurrentSoundRate < SoundRateValues.Length)
                            {
                                core.ActiveSession.AudioChannel.SetHDAudio(SoundRateValues[core.Config.CurrentSoundRate]);
                            }
                            else
                            {
                                core.Config.CurrentSoundRate = SoundRateValues.Length - 1;
                            }
                        }

                        // Leaving the 0..30 range clamps the counter without touching
                        // config.VideoFps, e.g. 0 minus one gives -1, which is reset to 0.
                        if (lexem[lexemIndex] == Lexem.fps_minus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            currentFPS--;

                            if (0 <= currentFPS && currentFPS <= 30)
                            {
                                config.VideoFps = currentFPS;
                                core.SetQuality();
                            }
                            else
                            {
                                currentFPS = 0;
                            }
                        }

                        // At 30 a plus step gives 31, clamped back to 30 with no SetQuality call.
                        if (lexem[lexemIndex] == Lexem.fps_plus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            currentFPS++;

                            if (0 <= currentFPS && currentFPS <= 30)
                            {
                                config.VideoFps = currentFPS;
                                core.SetQuality();
                            }
                            else
                            {
                                currentFPS = 30;
                            }
                        }

                        // Quality is bounded to 0..10 the same way and starts from 5 after
                        // construction.
                        if (lexem[lexemIndex] == Lexem.videoQuality_minus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            currentQuality--;

                            if (0 <= currentQuality && currentQuality <= 10)
                            {
                                config.VideoQuality = currentQuality;
                                core.SetQuality();
                            }
                            else
                            {
                                currentQuality = 0;
                            }
                        }

                        if (lexem[lexemIndex] == Lexem.videoQuality_plus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            currentQuality++;

                            if (0 <= currentQuality && currentQuality <= 10)
                            {
                                config.VideoQuality = currentQuality;
                                core.SetQuality();
                            }
                            else
                            {
                                currentQuality = 10;
                            }
                        }

                        // Bitrate lexems move currentBitrate along BitrateValues and write the
                        // table value, so here config.VideoBitrate lands on a table entry; from
                        // index 2 (512000) a minus step writes 256000.
                        if (lexem[lexemIndex] == Lexem.bitrate_minus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            currentBitrate--;

                            if (0 <= currentBitrate && currentBitrate < BitrateValues.Length)
                            {
                                config.VideoBitrate = BitrateValues[currentBitrate];
                                core.SetQuality();
                            }
                            else
                            {
                                currentBitrate = 0;
                            }
                        }

                        // From the last index 9 (8192000) a plus step gives 10, which is clamped
                        // back to 9.
                        if (lexem[lexemIndex] == Lexem.bitrate_plus)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            currentBitrate++;

                            if (0 <= currentBitrate && currentBitrate < BitrateValues.Length)
                            {
                                config.VideoBitrate = BitrateValues[currentBitrate];
                                core.SetQuality();
                            }
                            else
                            {
                                currentBitrate = BitrateValues.Length - 1;
                            }
                        }

                        // Lexems that change no quality setting still set the change flag, so the
                        // next ClearSmartQuality will restore the saved settings.
                        if (lexem[lexemIndex] == Lexem.notifyIncomingCall)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.NotifyIncomingCall();
                        }

                        // Lexems camera0 to camera9 each call InvokeChangeCamera with the matching
                        // number.
                        if (lexem[lexemIndex] == Lexem.camera0)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(0);
                        }

                        if (lexem[lexemIndex] == Lexem.camera1)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(1);
                        }

                        if (lexem[lexemIndex] == Lexem.camera2)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(2);
                        }

                        if (lexem[lexemIndex] == Lexem.camera3)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(3);
                        }

                        if (lexem[lexemIndex] == Lexem.camera4)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(4);
                        }

                        if (lexem[lexemIndex] == Lexem.camera5)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(5);
                        }

                        if (lexem[lexemIndex] == Lexem.camera6)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(6);
                        }

                        if (lexem[lexemIndex] == Lexem.camera7)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(7);
                        }

                        if (lexem[lexemIndex] == Lexem.camera8)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(8);
                        }

                        if (lexem[lexemIndex] == Lexem.camera9)
                        {
                            enableChangingPropertyOnSMARTQ = true;
                            ClearBuffer(parser.Position);

                            core.InvokeChangeCamera(9);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, with the exception and the current stack trace; changes
                // applied before the exception stay in config, and the buffer keeps whatever was
                // not yet cleared.
                Logger.Log.Error("SmartQuality error " + ex + " Outer stack trace: " + Environment.StackTrace);
            }
        }

        /// <summary>
        /// Returns the index i where BitrateValues[i] &lt;= value &lt; BitrateValues[i+1]. For
        /// example, 600000 gives 2 (512000 to 640000). Values below 128000 give -1, values at or
        /// above 8192000 the last index.
        /// </summary>
        private int GetBitrate(int value)
        {
            int i = 1;
            int rez = -1;

            // Only the half-open intervals between neighbours are tested, so 8192000 itself
            // matches none of them and is caught by the check after the loop.
            for(; i < BitrateValues.Length && rez < 0; i++)
            {
                if(BitrateValues[i-1] <= value && value < BitrateValues[i])
                {
                    rez = i-1;
                }
            }
            if (value >= BitrateValues[BitrateValues.Length - 1])
            {
                rez = BitrateValues.Length - 1;
            }

            return rez;
        }

        /// <summary>
        /// Returns the raw buffer text, which the debug log of each appended symbol also prints.
        /// </summary>
        public string Dtmf()
        {
            return incomingDtmf.ToString();
        }

        /// <summary>
        /// Length in characters, so one "CA" symbol counts as 2.
        /// </summary>
        public int Count
        {
            get
            {
                return incomingDtmf.Length;
            }
        }

        /// <summary>
        /// Save information for restore in the future
        /// </summary>
        public void SaveSmartQuality()
        {
            // Stores the resolution's Index, not its list position; RestoreSmartQuality searches
            // the list for it.
            lastResolution = config.CurrentVideoResolution.Index;
            lastFPS = config.VideoFps;

            lastBitrate = GetBitrate(config.VideoBitrate);
            // For an off-table value such as 600000, the index is 2, which maps to 512000, while
            // lastBitrateF keeps 600000.
            lastBitrateF = config.VideoBitrate;

            // Bitrates below the table are treated as index 0.
            if (lastBitrate < 0)
            {
                lastBitrate = 0;
            }
           

            lastQuality = config.VideoQuality;

            // Marks the snapshot as valid so RestoreSmartQuality will apply it.
            isSaveSmartQuality = true;
        }

        /// <summary>
        /// Restore saves information about application setting
        /// </summary>
        public void RestoreSmartQuality()
        {
            if (isSaveSmartQuality)
            {
                Logger.Log.Debug("RestoreSmartQuality");
                // Linear search for the entry whose Index equals the saved one; if none matches, i
                // ends at n and the current resolution is left as it is.
                int i = 0, n = config.VideoResolutionsList.Length;

                for (; i < n && lastResolution != config.VideoResolutionsList[i].Index; i++)
                {

                }

                if (i < n)
                {
                    config.CurrentVideoResolution = config.VideoResolutionsList[i];
                }

                // Values are written to config only; no SetQuality call is made here.
                config.VideoFps = lastFPS;

                config.VideoBitrate = BitrateValues[lastBitrate];
                config.VideoBitrate = lastBitrateF;

                config.VideoQuality = lastQuality;
            }

            // Always takes a snapshot afterwards, so a call with no earlier save just captures the
            // current config.
            SaveSmartQuality();
        }

        /// <summary>
        /// Clear old dtmf buffer
        /// </summary>
        public void ClearSmartQuality()
        {
            // If no lexem was acted on since the last clear, a fresh snapshot is taken; otherwise
            // config is rolled back to the snapshot taken before those changes.
            if (!enableChangingPropertyOnSMARTQ)
            {
                SaveSmartQuality();

            }
            else
            {
                RestoreSmartQuality();
            }

            // Unparsed symbols are dropped too.
            incomingDtmf.Remove(0, incomingDtmf.Length);

            // Counters are reloaded after the save or restore, so the next steps start from the
            // values now in config.
            curretResolution = config.CurrentVideoResolution.Index;
            currentFPS = config.VideoFps;

            // An off-table bitrate maps to its lower table neighbour, e.g. 700000 gives index 3
            // (640000); a value below 128000 gives -1, clamped to 0 below.
            currentBitrate = GetBitrate(config.VideoBitrate);

            if (currentBitrate < 0)
            {
                currentBitrate = 0;
            }

            currentQuality = config.VideoQuality;
            // The sound-rate index returns to 0 on every clear; it is not part of the snapshot.
            config.CurrentSoundRate = 0;

            // With the flag reset, the next clear with no lexems handled will save rather than
            // restore.
            enableChangingPropertyOnSMARTQ = false;
        }
    }
}
