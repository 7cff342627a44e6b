/*
 * Wraps one native media channel handle (Id) and turns each request into a Library call: start and
 * stop, choosing capture and playback devices, send and receive mute, volume, echo cancelling, HD
 * audio, video encoding settings, z order and the video output rectangle. Nearly every method
 * first requires a non-zero Id, and most also require State to be neither DESTROYED nor CREATED;
 * otherwise it logs or silently returns false or does nothing. Nothing in this class assigns
 * State, Type, Direction or Id, so the owner must keep them current. Destroy frees the native
 * channel, while Clear only forgets the handle. SetVideoProperty reads the shared Configuration
 * and may overwrite its current resolution.
 */
using System;
using System.Linq;
using static Phone.Net.LocalizationLanguage;

namespace Phone.Net
{
    /// <summary>
    /// Канал кодека звукового устройтва
    /// </summary>
    public class Channel
    {
        #region Параметры
        /// <summary>
        /// Имя
        /// </summary>
        public string Name;

        /// <summary>
        /// имя выбранного устройства
        /// </summary>
        public string FileName;

        /// <summary>
        /// state
        /// </summary>
        public Library.SP_MediaChannelStatus State;

        /// <summary>
        /// handle сессии звонка
        /// </summary>
        public IntPtr pSession;

        /// <summary>
        /// Only read by Info for logging.
        /// </summary>
        public Library.SP_Direction Direction;

        public Library.SP_Codec targetCodec;

        public Library.SP_Codec listenerCodec;

        /// <summary>
        /// Read by SetVideoProperty, where H263 caps the video resolution.
        /// </summary>
        public Library.SP_CodecType CodecType;

        /// <summary>
        /// Configuration given to the constructor, shared with the caller; SetVideoProperty reads
        /// the video settings from it and can overwrite CurrentVideoResolution.
        /// </summary>
        public Configuration config;

        /// <summary>
        /// Device type and index last passed to Capture, stored before the native call, so they
        /// hold the requested device even when the call fails.
        /// </summary>
        public Library.SP_MediaSourceType CaptureSource;

        public int CaptureSourceIndex = 0;

        /// <summary>
        /// Device type and index last passed to Refer, stored before the native call, like
        /// CaptureSource.
        /// </summary>
        public Library.SP_MediaSourceType ReferSource;

        public int ReferSourceIndex = 0;

        /// <summary>
        /// Признак включения записи с источника
        /// </summary>
        public bool IsCapture { get; set; }
        /// <summary>
        /// Включена ли запись с устройства или воспроизведение на будо какое либо
        /// </summary>
        public bool IsRefer { get; set; }

        /// <summary>
        /// id канала
        /// </summary>
        public IntPtr Id { get; set; }
        /// <summary>
        /// Тип канала
        /// </summary>
        public Library.SP_MediaChannelType Type { get; set; }

        /// <summary>
        /// Признак назначения устройства
        /// </summary>
        public bool IsDeviceSet { get; set; }

        /// <summary>
        /// Get information string channel
        /// </summary>
        public string Info()
        {
            // Builds the summary appended to most log messages in this class; Id is printed as the
            // handle's numeric value, so a cleared channel shows 0.
            return string.Format(" Name : '{0}' Id : {1}; type = {2}; state = {3}; Direction = {4}", Name, Id, Type, State, Direction);
        }

        #endregion        

        #region Служебные переменные

        /// <summary>
        /// Максимальное значение громкости исходящего звука
        /// </summary>
        int MaxSoundValueOut = 512;

        /// <summary>
        /// Максимальное значение громкости входящего звука
        /// </summary>
        int MaxSoundValueIn = 512;

        #endregion

        #region Открытые методы

        /// <summary>
        /// Конструктор
        /// </summary>
        public Channel(Configuration config)
        {
            // Only keeps the configuration; the handle and the other fields stay default until the
            // owner sets them.
            this.config = config;
        }

        /// <summary>
        /// Source index to channel
        /// </summary>
        public void ZOrder(int order)
        {
            // Unlike most methods, only the handle is checked, not State.
            if (Id != IntPtr.Zero)
            {
                Library.SP_Result result = Library.SP_Result.SP_R_OK;

                // The order value is sent as is; a failure is only logged and never reported to
                // the caller.
                result = Library.ChannelSetState(Id, Library.SP_State.SP_S_VIDEOZORDER, order);
                if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug("Channel Z order = " + order + " info: " + Info());
                }
                else
                {
                    Logger.Log.Error("Channel Z order = " + order + " result " + result + " info: " + Info());
                }
            }
        }
        /// <summary>
        /// Set video properties channel
        /// </summary>
        public void SetVideoProperty()
        {
            // Any exception, such as a resolutions list with fewer than three entries, is caught
            // and only its message is logged.
            try
            {
                // Video settings need a channel that has left CREATED and is not destroyed;
                // otherwise nothing is sent and nothing is logged.
                if (Id != IntPtr.Zero  && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED && State!= Library.SP_MediaChannelStatus.SP_MCS_CREATED)
                {
                    Library.SP_Result result = Library.SP_Result.SP_R_OK;

                    // Each setting is sent on its own; a failed one is logged and the following
                    // ones are still sent.
                    result = Library.ChannelSetState(Id, Library.SP_State.SP_S_VIDEOGOPSIZE, config.VideoGopsize);
                    if (result != Library.SP_Result.SP_R_OK)
                    {
                        Logger.Log.Error("Set video channel property VIDEOGOPSIZE error " + result);
                    }

                    result = Library.ChannelSetState(Id, Library.SP_State.SP_S_VIDEOBITRATE, config.VideoBitrate);
                    if (result != Library.SP_Result.SP_R_OK)
                    {
                        Logger.Log.Error("Set video channel property VIDEOBITRATE error " + result);
                    }

                    result = Library.ChannelSetState(Id, Library.SP_State.SP_S_VIDEOFPS, config.VideoFps);
                    if (result != Library.SP_Result.SP_R_OK)
                    {
                        Logger.Log.Error("Set video channel property VIDEOFPS error " + result);
                    }

                    // H263 is limited to the lower resolutions. An index above 16CIF is replaced with
                    // the entry at position 2 of the resolutions list, and this writes back into
                    // the shared configuration, so later channels see the reduced value too.
                    if (CodecType == Library.SP_CodecType.SP_CT_H263 && config.CurrentVideoResolution.Index > (int)Library.SP_VideoSize.SP_VS_16CIF)
                    {
                        config.CurrentVideoResolution = config.VideoResolutionsList[2];
                    }

                    // Results for size and quality are not checked, so failures here go
                    // unreported.
                    Library.ChannelSetState(Id, Library.SP_State.SP_S_VIDEOSIZE, config.CurrentVideoResolution.Index);
                    // Quality is scaled by ten, e.g. a configured 5 is sent as 50.
                    int value = config.VideoQuality * 10;
                    Library.ChannelSetState(Id, Library.SP_State.SP_S_VIDEOQUALITY, value);

                    Logger.Log.Debug(string.Format("Set video channel id {5} property: size = {0} fps = {1} quality = {2} bitrate = {3} gopsize = {4} ", config.CurrentVideoResolution.Name, config.VideoFps, value, config.VideoBitrate, config.VideoGopsize, Id));
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log.Error("Set video property error " + ex.Message);
            }
        }
        /// <summary>
        /// Включить запись звука/видео с заданного устройства (назначить его устройством захвата)
        /// </summary>
        /// <returns>true если успешно, иначе false</returns>
        public bool Capture(Library.SP_MediaSourceType Source, int SourceIndex, bool Enable)
        {
            // Builds a direction from the device type and index and leaves its media field at
            // default, unlike ReferAudio.
            Library.SP_ChannelDirection Direction = new Library.SP_ChannelDirection();
            Direction.iType = Source;
            Direction.iIndex = SourceIndex;
            return Capture(ref Direction, Enable);
        }

        /// <summary>
        /// Включить запись звука/видео с заданного устройства (назначить его устройством захвата)
        /// </summary>
        /// <returns>true если успешно, иначе false</returns>
        public bool Capture(ref Library.SP_ChannelDirection pDirection, bool Enable)
        {
            // The result reports whether the native call succeeded, not whether capture is now on:
            // a successful disable returns true and leaves IsCapture false.
            bool isCapture = false;

            if (Id != IntPtr.Zero && State!= Library.SP_MediaChannelStatus.SP_MCS_DESTROYED  && State != Library.SP_MediaChannelStatus.SP_MCS_CREATED)
            {
                Library.SP_Result result = Library.SP_Result.SP_R_OK;

                CaptureSource = pDirection.iType;
                CaptureSourceIndex = pDirection.iIndex;

                // The direction is passed by reference to the native call.
                result = Library.SP_ChannelCapture(Id, ref pDirection, Enable);
                if(result == Library.SP_Result.SP_R_OK)
                {
                    isCapture = true;
                    IsCapture = Enable;                    
                    Logger.Log.Info("Channel Capture " + Type + ": " + Library.SP_ResultToString(result) + ". " + Info());
                }
                else
                {
                    // Any failure clears IsCapture, even if capture was on before the call.
                    IsCapture = false;
                }

                // SP_R_NOTREADY is logged at debug level instead of as an error.
                if (result == Library.SP_Result.SP_R_NOTREADY)
                {
                    Logger.Log.Debug("Channel Capture " + Type + ": " + Library.SP_ResultToString(result) + ". " + Info());
                } else if (result != Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Error("Channel Capture " + Type + ": " + Library.SP_ResultToString(result) + ". " + Info());
                }
            }
            else
            {
                // When the channel is not ready nothing is sent, IsCapture is left unchanged and
                // false is returned.
                Logger.Log.Error("Channel Capture error. " + Info());
            }
            return isCapture;
        }

        /// <summary>
        /// Assigns or releases the playback (refer) device in the same way as Capture: it stores
        /// ReferSource and ReferSourceIndex first, sets IsRefer to Enable on success, clears it on
        /// failure, and returns true only for SP_R_OK.
        /// </summary>
        public bool Refer(ref Library.SP_ChannelDirection pDirection, bool Enable)
        {
            bool isRefer = false;

            if (Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED && State != Library.SP_MediaChannelStatus.SP_MCS_CREATED)
            {
                Library.SP_Result result = Library.SP_Result.SP_R_OK;

                ReferSource = pDirection.iType;
                ReferSourceIndex = pDirection.iIndex;

                result = Library.SP_ChannelRefer(Id, ref pDirection, Enable);
                if (result == Library.SP_Result.SP_R_OK)
                {
                    isRefer = true;
                    IsRefer = Enable;
                    Logger.Log.Info("Channel Refer " + Type + ": " + Library.SP_ResultToString(result) + ". " + Info());
                }
                else
                {
                    IsRefer = false;
                }

                if (result == Library.SP_Result.SP_R_NOTREADY)
                {
                    Logger.Log.Debug("Channel Refer " + Type + ": " + Library.SP_ResultToString(result) + ". " + Info());
                }
                else if (result != Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Error("Channel Refer " + Type + ": " + Library.SP_ResultToString(result) + ". " + Info());
                }
            }
            else
            {
                Logger.Log.Error("Channel Refer error: " + Info());
            }
            return isRefer;
        }

        /// <summary>
        /// Включить воспроизведение звука на заданном устройстве
        /// </summary>
        /// <returns>true если успешно, иначе false</returns>
        public bool ReferAudio(Library.SP_MediaSourceType Source, int SourceIndex, bool Enable)
        {
            Library.SP_ChannelDirection Direction = new Library.SP_ChannelDirection();
            Direction.iType = Source;
            Direction.iIndex = SourceIndex;
            // Marks the direction as audio before handing it to Refer.
            Direction.media = Library.SP_MediaChannelType.SP_MCT_AUDIO;
            return Refer(ref Direction, Enable);
        }

        /// <summary>
        /// Административное отключение высокачественного звука
        /// </summary>
        public bool SetHDAudio(int rate)
        {
            bool ret = false;
            // CREATED is allowed here, unlike for mute and volume; only a zero handle or a
            // DESTROYED channel returns false without a call.
            if(Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED)
            {
                Library.SP_Result result = Library.SP_Result.SP_R_OK;
                // The rate is sent unchanged as the SP_S_MAGICAUDIO value; true is returned only
                // for SP_R_OK.
                result = Library.ChannelSetState(Id, Library.SP_State.SP_S_MAGICAUDIO, rate);

                if (result != Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug("Channel set HD Audio error: " + Library.SP_ResultToString(result));
                    ret = false;
                }
                else if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug("Channel set HD Audio: " + rate);
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Остановить работу канала
        /// </summary>
        public void Stop(Library.SP_Direction direction)
        {
            // Only the handle is checked; the direction enum is passed as its integer value.
            if (Id != IntPtr.Zero)
            {
                Library.SP_Result result = Library.SP_Result.SP_R_OK;
                result = Library.SP_ChannelStop(Id, (int)direction);
                // Logged at debug level whatever the result, with an extra localized error entry
                // on failure; Id is kept, so a stopped channel can be started again.
                Logger.Log.Debug("Channel stop. " + Info());
                if (result != Library.SP_Result.SP_R_OK)
                {
                    string message = LocalizationLanguage.L.mes_channelClose + ": " + Library.SP_ResultToString(result);
                    Logger.Log.Error(message + " info " + Info());
                }
            }
        }

        /// <summary>
        /// Запустить работу канала
        /// </summary>
        public void Start(Library.SP_Direction direction)
        {
            // Same pattern as Stop: only the handle is checked and failures are logged, not
            // returned.
            if (Id != IntPtr.Zero)
            {
                Library.SP_Result result = Library.SP_Result.SP_R_OK;
                result = Library.SP_ChannelStart(Id, (int)direction);
                Logger.Log.Debug("Channel Start. " + result + " info:  " + Info());
                if (result != Library.SP_Result.SP_R_OK)
                {
                    string message = LocalizationLanguage.L.mes_channelOpen + ": " + Library.SP_ResultToString(result);
                    Logger.Log.Error(message + " info " + Info());
                }
            }
        }

        /// <summary>
        /// очистка
        /// </summary>
        public void Clear()
        {
            // Forgets the handle without calling the native destroy, so afterwards every method
            // treats the channel as absent.
            if (Id != IntPtr.Zero)
            {
                Logger.Log.Debug("Channel Clear. info " + Info());
                Id = IntPtr.Zero;

                IsCapture = false;
                IsRefer = false;
            }
        }

        /// <summary>
        /// Закрыть канал
        /// </summary>
        public void Destroy()
        {
            if (Id != IntPtr.Zero)
            {
                // Destroys the native channel; Id and both flags are cleared even if destroy
                // fails, so this object will not try again.
                Library.SP_Result result = Library.SP_ChannelDestroy(Id);

                if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug("Channel destroy. " + result + " info " + Info());
                }
                else
                {
                    Logger.Log.Error("Channel destroy. " + result + " info " + Info());
                }

                Id = IntPtr.Zero;
                IsCapture = false;
                IsRefer = false;
            }
        }

        /// <summary>
        /// Микрофон выкл/вкл
        /// </summary>
        public bool MicrophoneMute(bool enable)
        {
            // Built before the readiness check, so it records the state as it was when called.
            string channelInfo = string.Format(" Channel info id: {0}; type = {1}; state = {2}", Id, Type, State);

            if (Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED && State != Library.SP_MediaChannelStatus.SP_MCS_CREATED)
            {
                // The value sent is 1 to mute sending and 0 to unmute.
                bool mute = enable;
                // Convert.ToInt32 maps true to 1 and false to 0; true is returned only when the
                // call succeeds, and false as well when the channel is not ready.
                Library.SP_Result result = Library.ChannelSetState(Id, Library.SP_State.SP_S_SENDMUTE, Convert.ToInt32(mute));
                if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug(LocalizationLanguage.L.buttonMicMuteToolTip + ": " + (mute ? "Enabled" : "Disabled") + channelInfo);
                }
                else
                {                    
                    Logger.Log.Error(LocalizationLanguage.L.buttonMicMuteToolTip + ": " + (mute ? "Enabled" : "Disabled") + " code: " + Library.SP_ResultToString(result) + channelInfo);
                }
                return result == Library.SP_Result.SP_R_OK;
            }
            return false;
        }

        /// <summary>
        /// Динамик выкл/вкл
        /// </summary>
        public bool DynamicMute(bool enable)
        {
            string channelInfo = string.Format(" Channel info id: {0}; type = {1}; state = {2}", Id, Type, State);

            if (Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED && State != Library.SP_MediaChannelStatus.SP_MCS_CREATED)
            {
                bool mute = enable;
                // Same as MicrophoneMute but sets receive mute, which silences incoming sound.
                Library.SP_Result result = Library.ChannelSetState(Id, Library.SP_State.SP_S_RECVMUTE, Convert.ToInt32(mute));
                if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug(LocalizationLanguage.L.buttonDinamicMuteToolTip + ": " + (mute ? "Enabled" : "Disabled") + channelInfo);
                }
                else
                {
                    Logger.Log.Error(LocalizationLanguage.L.buttonDinamicMuteToolTip + ": " + (mute ? "Enabled" : "Disabled") + " code: " + Library.SP_ResultToString(result) + channelInfo);
                }
                return result == Library.SP_Result.SP_R_OK;
            }
            return false;
        }

        /// <summary>
        /// Громкость входящего звука
        /// </summary>
        /// <param name="value">Значение 0...100</param>
        public void SetSoundInValue(int value)
        {
            string channelInfo = string.Format(" Channel info id: {0}; type = {1}; state = {2}", Id, Type, State);

            if (Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED && State != Library.SP_MediaChannelStatus.SP_MCS_CREATED)
            {
                // Maps a 0 to 100 value onto 0 to 512 with integer division, e.g. 50 gives 256 and
                // 33 gives 16896 / 100 = 168. Values are not clamped, so 150 gives 768. Failures
                // are only logged.
                int val = value * MaxSoundValueIn / 100;
                Library.SP_Result result = Library.ChannelSetState(Id, Library.SP_State.SP_S_RECVOL, val);
                if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug(LocalizationLanguage.L.mes_soundInValue + ": " + val + channelInfo);
                }
                else
                {
                    Logger.Log.Error(LocalizationLanguage.L.mes_soundInValue + ": " + val + " code: " + Library.SP_ResultToString(result) + channelInfo);
                }
            }
        }

        /// <summary>
        /// Громкость исходящего звука
        /// </summary>
        /// <param name="value">Значение 0...100</param>
        public void SetSoundOutValue(int value)
        {
            string channelInfo = string.Format(" Channel info id: {0}; type = {1}; state = {2}", Id, Type, State);

            if (Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED && State != Library.SP_MediaChannelStatus.SP_MCS_CREATED)
            {
                // Same scaling as incoming volume, e.g. 75 gives 384, sent as send volume.
                int val = value * MaxSoundValueOut / 100;
                Library.SP_Result result = Library.ChannelSetState(Id, Library.SP_State.SP_S_SNDVOL, val);
                if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug(LocalizationLanguage.L.mes_soundOutValue + ": " + val + channelInfo);
                }
                else
                {
                    Logger.Log.Error(LocalizationLanguage.L.mes_soundOutValue + ": " + val + " code: " + Library.SP_ResultToString(result) + channelInfo);
                }
            }
        }

        /// <summary>
        /// Включить аппаратное подавление эха
        /// </summary>
        public void EchoCancel(bool value)
        {
            // As in SetHDAudio, CREATED is allowed and only DESTROYED or a zero handle skips the
            // call.
            if (Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED)
            {
                int echoOn = Convert.ToInt32(value);
                Library.SP_Result result = Library.SP_Result.SP_R_OK;
                result = Library.ChannelSetState(Id, Library.SP_State.SP_S_ECHOCANCEL, echoOn);
                if (result == Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Debug("Channel echo cancel: " + value);
                }
                else
                {
                    Logger.Log.Error("Channel echo cancel: " + value + " error: " + Library.SP_ResultToString(result));
                }
            }
        }

        /// <summary>
        /// Change video channel resize
        /// </summary>
        public void VideoResize(bool EnabledMinimize,bool doubleImage,int video)
        {
            try
            {
                // Logged before the readiness check, so calls on a channel that is not ready are
                // still traced.
                Logger.Log.Debug("Preview video resize to " + (EnabledMinimize ? "mini size" : "full size") + " info " + Info());
                if (Id != IntPtr.Zero && State != Library.SP_MediaChannelStatus.SP_MCS_DESTROYED && State != Library.SP_MediaChannelStatus.SP_MCS_CREATED)
                {
                    Library.SP_Result result = Library.SP_Result.SP_R_OK;

                    // Coordinates are fractions of the output area; the default 0 to 1 on both
                    // axes fills it.
                    Library.SP_RectF rectf = new Library.SP_RectF();
                    rectf.bottom = 1;
                    rectf.top = 0;
                    rectf.left = 0;
                    rectf.right = 1;

                    // Minimized video takes the bottom-right corner, from 0.7 to 1 horizontally
                    // and vertically.
                    if (EnabledMinimize)
                    {
                        rectf.bottom = 1;
                        rectf.top = 0.7f;
                        rectf.left = 0.7f;
                        rectf.right = 1;

                        // Split only applies when minimized: video 0 takes the left half and 1 the
                        // right half; any other value keeps the corner rectangle.
                        if (doubleImage)
                        {
                            if (video == 0)
                            {
                                rectf.bottom = 1;
                                rectf.top = 0;
                                rectf.left = 0;
                                rectf.right = 0.5f;
                            }

                            if (video == 1)
                            {
                                rectf.bottom = 1;
                                rectf.top = 0;
                                rectf.left = 0.5f;
                                rectf.right = 1;
                            }
                        }
                    }

                    // The rectangle is wrapped in a variant tagged as RECTF, which is how
                    // SP_S_VIDEOOUTRECT receives it.
                    Library.SP_Variant_SP_VT_RECTF variant = new Library.SP_Variant_SP_VT_RECTF();
                    variant.type = Library.SP_VariantType.SP_VT_RECTF;
                    variant.rectf = rectf;

                    result = Library.ChannelSetState(Id, Library.SP_State.SP_S_VIDEOOUTRECT, variant);
                    if (result != Library.SP_Result.SP_R_OK)
                    {
                        Logger.Log.Error("Preview video resize error: " + result + "info " + Info());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Preview video resize error: " + ex);
            }
        }

        #endregion
    }
}
