/*
 * Collects the audio input, audio output and video device names and the codec list from a native
 * device manager, then writes modified codec settings back. GetDevices binds instance methods to
 * static delegates and passes their function pointers to the enumeration calls. The callbacks then
 * fill the lists and codecs of the Configuration that GetDevices stored first. Failures from each
 * step are gathered and shown as one numbered message, while only the codec enumeration decides
 * the returned result. SetDevice later walks the same Configuration's codecs and sends enable and
 * priority values for those marked modified.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Phone.Net
{
    public class Device
    {
        public Configuration Config
        {
            get { return config; }
            set { config = value; }
        }
        private Configuration config; 

        /// <summary>
        /// Kept in static fields so the delegates stay reachable while native code may still call
        /// through their pointers; each GetDevices call replaces them, so callbacks go to the
        /// instance that made the latest call.
        /// </summary>
        private static Library.DeviceEnumCallback OnDeviceEnumCallbackIn; 
        private static Library.DeviceEnumCallback OnDeviceEnumCallbackOut;
        private static Library.DeviceEnumCallback OnDeviceEnumCallbackVideo;
        private static Library.SP_CodecEnumCallback OnCodecEnumCallback;

        private static IntPtr intPtrDeviceEnumCallbackAudioIn = IntPtr.Zero;
        private static IntPtr intPtrDeviceEnumCallbackAudioOut = IntPtr.Zero;
        private static IntPtr intPtrDeviceEnumCallbackVideo = IntPtr.Zero;
        private static IntPtr intPtrDeviceEnumCallbackCodec = IntPtr.Zero;
        private IntPtr deviceAudioIn = IntPtr.Zero, deviceAudioOut = IntPtr.Zero, deviceVideo = IntPtr.Zero, deviceCodec = IntPtr.Zero;
        private int countI = 1, countO=1, countV=1;

        /// <summary>
        /// A null config leaves the field null, so SetDevice does nothing until GetDevices or the
        /// Config setter supplies one.
        /// </summary>
        public Device(Configuration config, bool hasVideo)
        {
            if (config != null) this.config = config;
        }

        public bool GetDevices(Configuration config, IntPtr deviceManager)
        {
            bool res = true;
            // Returns before any state changes, so lists and callbacks from an earlier call stay
            // as they were.
            if (config == null) return false;
            
            try
            {
                if (Logger.Log.EnableDeb) Logger.Log.Debug(this.ToString() + " GetDevices");

                this.config = config;

                //сброс счётчиков и списков устройств
                countI = 1; countO = 1; countV = 1;
                // Lists are cleared first because the callbacks only append; without this a second
                // call would duplicate every name.
                this.config.SystemAudioInputDeviceName.Clear();
                this.config.SystemAudioOutDeviceName.Clear();
                this.config.SystemVideoDeviceName.Clear();
                OnDeviceEnumCallbackIn = GetDeviceAudioIn;
                OnDeviceEnumCallbackOut = GetDeviceAudioOut;
                OnDeviceEnumCallbackVideo = GetDeviceVideo;

                OnCodecEnumCallback = GetCodecs;


                intPtrDeviceEnumCallbackAudioIn = Marshal.GetFunctionPointerForDelegate(OnDeviceEnumCallbackIn);
                intPtrDeviceEnumCallbackAudioOut = Marshal.GetFunctionPointerForDelegate(OnDeviceEnumCallbackOut);
                intPtrDeviceEnumCallbackVideo = Marshal.GetFunctionPointerForDelegate(OnDeviceEnumCallbackVideo);
                intPtrDeviceEnumCallbackCodec = Marshal.GetFunctionPointerForDelegate(OnCodecEnumCallback);

                // Holds one message per failed step; a failure does not stop the later steps, so
                // all of them are attempted and reported together.
                List<string> d = new List<string>();

                ///////////////////////////////////////////////
                //Список аудио входных устройств
                Library.SP_Result ok = Library.SP_PhoneEnumDevice(deviceManager,
                                            Library.SP_MediaSourceType.SP_MST_MICROPHONE,
                                            ref deviceAudioIn,
                                            intPtrDeviceEnumCallbackAudioIn);
                if (ok != Library.SP_Result.SP_R_OK) d.Add(LocalizationLanguage.L.mes_soundInDevice + ": " + Library.SP_ResultToString(ok));

                ////////////////////////////////////////////////////
                //Список аудио выходных устройств
                ok = Library.SP_PhoneEnumDevice(deviceManager,
                                            Library.SP_MediaSourceType.SP_MST_SPEAKERS,
                                            ref deviceAudioOut,
                                            intPtrDeviceEnumCallbackAudioOut);
                if (ok != Library.SP_Result.SP_R_OK) d.Add(LocalizationLanguage.L.mes_soundOutDevice + ": " + Library.SP_ResultToString(ok));

                ///////////////////////////////////////////////////////
                //Список видео устройств
                ok = Library.SP_PhoneEnumDevice(deviceManager,
                                            Library.SP_MediaSourceType.SP_MST_CAMERA,
                                            ref deviceVideo,
                                            intPtrDeviceEnumCallbackVideo);
                // Having no camera is not reported as an error, but it switches video off in the
                // configuration below.
                switch (ok)
                {
                    case Library.SP_Result.SP_R_OK: break;
                    case Library.SP_Result.SP_R_NOMEDIADEVICE: break;
                    default: d.Add(LocalizationLanguage.L.mes_videoDevice + ": " + Library.SP_ResultToString(ok)); break;
                }
                if (ok == Library.SP_Result.SP_R_NOMEDIADEVICE) this.config.EnableVideo = false;

                /////////////////////////////////////////////////////
                //Список кодеков
                ok = Library.SP_PhoneEnumCodecs(deviceManager,
                                                0,
                                                ref deviceCodec,
                                                intPtrDeviceEnumCallbackCodec);
                // SP_R_NOCODECS is left out of the message yet still makes the method return
                // false, since the result is true only when codec enumeration returns SP_R_OK;
                // device failures above are shown but do not change it.
                switch (ok)
                {
                    case Library.SP_Result.SP_R_OK: break;
                    case Library.SP_Result.SP_R_NOCODECS: break;
                    default: d.Add(LocalizationLanguage.L.SP_R_NOCODECS + ": " + Library.SP_ResultToString(ok)); break;
                }

                //Если нет аудио кодеков то это критичная ошибка
                res = ok == Library.SP_Result.SP_R_OK;

                // Example: two failures give the mes_init text, then the lines "1) ..." and "2)
                // ...", each ended with a newline.
                if (d.Count > 0)
                {
                    string mes = LocalizationLanguage.L.mes_init + Environment.NewLine;
                    for (int i = 0; i < d.Count; i++) mes += (i + 1) + ") " + d[i] + Environment.NewLine;
                    Logger.ShowError(mes);
                }
            }
            catch (Exception e)
            {
                // Any exception in the steps above ends the method with false and shows the
                // message instead of propagating.
                res = false;
                string mes = this.ToString() + ". GetDevices error: " + e.Message;
                Logger.ShowError(mes);
            }
            return res;
        }

        /// <summary>
        /// Called by native code once per enumerated codec; files each codec in the configuration
        /// under its reported type and returns 0 every time.
        /// </summary>
        int GetCodecs(IntPtr iUser, ref Library.SP_Codec codec)
        {
            Logger.Log.Debug("iCodec = " + codec.iCodec + "; bEnabled = " + codec.Enabled + "; iPriority = " + codec.iPriority);
            config.AddCodec(codec.iType, new Codec(codec));
            return 0;
        }

        /// <summary>
        /// Only codecs flagged as modified are sent. Priority is set only when enabling succeeded,
        /// and Report gets the result of the last call made, so an error may come from either step.
        /// For a codec enabled with priority 3, the logged value reads "EnabledPRIORITY: 3".
        /// </summary>
        void SetCodecs(IntPtr phone)
        {
            Library.SP_Result ok;
            foreach (Codec audioCodec in config.AudioCodecs)
            {
                if (audioCodec.isModif)
                {
                    ok = Library.SP_PhoneSetCodecStateInt(phone, audioCodec.CodecType, audioCodec.IMode,
                        Library.SP_CodecState.SP_CS_ENABLE, Convert.ToInt32(audioCodec.Enable));
                    if (ok == Library.SP_Result.SP_R_OK) ok = Library.SP_PhoneSetCodecStateInt(phone, audioCodec.CodecType, audioCodec.IMode,
                        Library.SP_CodecState.SP_CS_PRIORITY, audioCodec.Priority);

                    Report(audioCodec, ok, (audioCodec.Enable ? "Enabled" : "Disabled") + "PRIORITY: " + audioCodec.Priority);
                }
            }

            foreach (Codec videoCodec in config.VideoCodecs)
            {
                if (videoCodec.isModif)
                {
                    ok = Library.SP_PhoneSetCodecStateInt(phone, videoCodec.CodecType, videoCodec.IMode,
                        Library.SP_CodecState.SP_CS_ENABLE, Convert.ToInt32(videoCodec.Enable));
                    if (ok == Library.SP_Result.SP_R_OK) ok = Library.SP_PhoneSetCodecStateInt(phone, videoCodec.CodecType, videoCodec.IMode,
                        Library.SP_CodecState.SP_CS_PRIORITY, videoCodec.Priority);

                    Report(videoCodec, ok, (videoCodec.Enable ? "Enabled" : "Disabled") + "PRIORITY: " + videoCodec.Priority);
                }
            }
        }

        /// <summary>
        /// Logs success at debug level and failure at error level, naming the codec by its iCodec
        /// and adding the native result text.
        /// </summary>
        private static void Report(Codec codec, Library.SP_Result ok, string value)
        {
            if (ok == Library.SP_Result.SP_R_OK)
                Logger.Log.Debug(LocalizationLanguage.L.mes_setCodec +
                    " " + codec.SP_Codec().iCodec + ": " + value);
            else
                Logger.Log.Error(LocalizationLanguage.L.mes_setCodec + " " + codec.SP_Codec().iCodec +
                    ": " + value + " error: " + Library.SP_ResultToString(ok));
        }


        //Заполняем список
        int GetDeviceAudioIn(ref Library.SP_ChannelDirection channelDirection,
            ref Library.SP_MediaDevDesc MediaDevDesc, IntPtr user)
        {
            // The entry is the native index, then ") ", then the device name, so index 0 named Mic
            // becomes "0) Mic".
            string mes = channelDirection.iIndex + ") " + MediaDevDesc.name;
            config.SystemAudioInputDeviceName.Add(mes);
            countI++;
            return 0;
        }

        int GetDeviceAudioOut(ref Library.SP_ChannelDirection channelDirection,
            ref Library.SP_MediaDevDesc MediaDevDesc, IntPtr user)
        {
            // Same format as the input list, added to the output device names.
            string mes = channelDirection.iIndex + ") " + MediaDevDesc.name;
            config.SystemAudioOutDeviceName.Add(mes);
            countO++;
            return 0;
        }

        int GetDeviceVideo(ref Library.SP_ChannelDirection channelDirection,
            ref Library.SP_MediaDevDesc MediaDevDesc, IntPtr user)
        {
            // Video entries hold only the device name, without the index prefix used by the audio
            // lists.
            string mes = MediaDevDesc.name;
            config.SystemVideoDeviceName.Add(mes);
            countV++;
            return 0;
        }

        /// <summary>
        /// The handle goes straight to SetCodecs as the phone for codec state calls; a zero handle
        /// or missing configuration skips the update silently.
        /// </summary>
        public void SetDevice(IntPtr deviceManager)
        {
            if (Logger.Log.EnableDeb) Logger.Log.Debug(this.ToString() + " SetDevice");

            if (deviceManager != IntPtr.Zero && config != null)
            {
                SetCodecs(deviceManager);
            }
        }
    }
}
