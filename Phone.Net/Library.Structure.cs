using System;
using System.Runtime.InteropServices;

namespace Phone.Net
{
    public static partial class Library
    {

        #region Библиотека.

        #region Структуры
        /// <summary>
        /// Integer rectangle given as edges, not as width and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_Rect
        {
            public Int32 left;
            public Int32 top;
            public Int32 right;
            public Int32 bottom;
        }

        /// <summary>
        /// Float rectangle carried inside SP_Variant_SP_VT_RECTF.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_RectF
        {
            public float left;
            public float top;
            public float right;
            public float bottom;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_Point
        {
            public Int32 x;
            public Int32 y;
        }
        #endregion

        #region Константы
        //May be througth >1024 of other applications.
        public const Int32 SP_MAX_PROFILE_STR = 64;
        //May be througth >128 of other applications.
        public const Int32 SP_MAX_DEV_NAME = 128;
        //May be througth >256 of other applications.
        public const Int32 SP_MAX_PATH = 512;
        //May be througth >64 of other applications.
        public const Int32 SP_MAX_NAME = 64;
        //May be througth >64 of other applications.
        public const Int32 SP_MAX_DESCRIPTION = 128;
        //May be througth >16 of other applications.
        public const Int32 SP_MAX_IPADDRESS = 16;
        //May be througth >16 of other applications.
        public const Int32 SP_VARIANT_VALUE = 32;
        // максимальная громкость
        public const Int32 SP_DEFAULT_VOLUME = 256;
        #endregion

        #region Enums
        //-------------------------------------------------------------------------
        public enum SP_InitFlags
        {
            /// <summary>
            /// Bit flags that may be OR-ed together for SP_PhoneInitialize.
            /// </summary>
            SP_IP_NULL = 0,
            /// <summary>
            /// When set, events are read with SP_PhonePeekMessage rather than through callbacks.
            /// </summary>
            SP_IP_QUEUE_EVENT = 1,
            SP_IP_SINGLE_THREAD = 2,
            SP_IP_NO_VIDEO = 4,
            SP_IP_NO_AUDIO = 8,
            SP_IP_CONFIG = 16,
            SP_IP_CONFIG_ACC = 32, //Complete setting all how settings in system.
        };

        /// <summary>
        /// Selects which callback SP_PhoneSetCallback installs. It also matches the iType of
        /// SP_Message.
        /// </summary>
        public enum SP_MessageType
        {
            SP_M_PHONE_NONE = 0,
            SP_M_PHONE_EVENT = 1,
            SP_M_PROFILE_STATECHANGED = 2,
            SP_M_PROFILE_BLFSTATECHANGED = 3,
            SP_M_PROFILE_BLFNOTIFY = 4,
            SP_M_SESSION_INCOMING = 5,
            SP_M_SESSION_STATECHANGED = 6,
            SP_M_CHANNEL_STATECHANGED = 7,
            SP_M_MEDIA_FRAME = 8,
            /// <summary>
            /// End marker, not a real message.
            /// </summary>
            SP_M_PHONE_LAST = 9
        };

        //-------------------------------------------------------------------------
        //enum which used by SP_PhoneCreateProfile()
        //!!! PLEASE DONT MAKE ANY IMPORTED ENUM BIGGER THEN 1024 since 1024+ may be used
        //by other applications
        //-------------------------------------------------------------------------
        public enum SP_State
        {
            /// <summary>
            /// The numbering starts at 1 and the following members continue sequentially, so
            /// inserting a member shifts every later value and breaks the native mapping. Append
            /// new members only.
            /// </summary>
            SP_S_USERDATA = 1, //integer, userdata
            SP_S_STATUS,       //enum (SP_ProfileStatus), status of profile.
            SP_S_QUEUE_EVENT,  //integer, queuing of engine's event via message queu.
            SP_S_DIRECTION,    //enum (SP_Direction), media type.
            SP_S_PICKUPID,     //integer, 0 if normal call
            SP_S_LOGDIR,       //путь к папке, что бы включить лог учите "SP_PhoneSetStateStr (phone, SP_S_LOGDIR, "c:\\phone.sdk\\logs")"
            SP_S_LOGLEVEL,     //enum (SP_LogLevel), level of log.
            SP_S_LOGSTYLE,     //enum (SP_LogStyle), output of log.
            SP_S_SNDVOL,       //Integer [0..256] modify microphone volume
            SP_S_RECVOL,       //Integer [0..?] modyfy speakers volume
            SP_S_VIDEOSIZE,    //enum (SP_VideoSize), size of camera (SP_CaptureCaps.eSize)
            SP_S_VIDEOBITRATE, //integer, bitrate of video channel
            SP_S_VIDEOFPS,     //integer, fps of video channel
            SP_S_VIDEOPXFMT,   //enum (SP_PixelFormat), pixel format (SP_CaptureCaps.format)
            SP_S_VIDEOGOPSIZE, //integer, gop size of video channel
            SP_S_SIPPROCOLDIR,   //path (sip procol dump direcotry)
            SP_S_SETFROMUSER,    // Set incoming or outgoing SIP From Uri (string)
            SP_S_SETFROMDISPLAY, // Set incoming or outgoing SIP From Uri (string)
            SP_S_DEFPIXELXFORMAT, //enum (SP_PixelFormat), change default pixel-format.
            SP_S_VIDEOQUALITY,    //integer [0..100], changing quality of video channel (will produce lower/higher traffic)
            SP_S_SIPADDRESS,/* string. SIP IP interface */
            SP_S_RTPADDRESS,/* string. RTP IP interface */
            SP_S_RTPPORTMIN,/* int. RTP port min */
            SP_S_RTPPORTMAX, /* int. RTP port max */
            SP_S_REALWIDTH, /* int. Real output video width  .. get-only (state - setup: getStateInt)*/
            SP_S_REALHEIGHT, /* int. Real output video heigth .. get-only (state - setup: getStateInt)*/
            SP_S_SIPAGENTNAME, /* string. Modify SIP Agent name property */
            SP_S_AUDIODEVFORMAT, /* Audio device format .. get-only (state - setup: getStateInt)*/
            SP_S_RECVMUTE,   /* mute - SP_MCD_RECV (bool)*/
            SP_S_SENDMUTE,   /* mute - SP_MCD_SEND (bool)*/
            SP_S_WNDHANDLE, /* window - SP_MST_CAMERA, SP_MST_SCREENCAPTURE, SP_MST_RENDERER, SP_MST_IMAGE (HWND)*/
            SP_S_VIDEOOUTRECT, /* destination - SP_MST_RENDERER (в ПоИнтах)*/
            SP_S_VIDEOZORDER, /* i не совсем, глубина <frame/window - SP_MST_CAMERA, SP_MST_SCREENCAPTURE, SP_MST_RENDERER, SP_MST_IMAGE (int)*/
            SP_S_ECHOCANCEL, /* reverb - SP_MST_MICROPHONE|SP_MST_SPEAKERS (enum (SP_MediaChannelType)) (bool)*/
            SP_S_RESAMPLEQUALITY, /* Quality audio resample (int) - SP_AudioResampleQuality*/
            SP_S_H264PRESET, /* H264 Preset (int) - SP_H264Preset*/
            SP_S_H264LEVEL,

            /// <summary>
            /// Explicitly placed apart from the sequential block. Per its note it is a string
            /// holding two '&lt;'-separated values.
            /// </summary>
            SP_S_MAGICAUDIO = 128 // Это два значения через '<'. Первое SP_AudioSampleRate. Второе StereoOn 
        };
        public enum SP_PlayMediaFileFlags
        {
            SP_PFF_NONE = 0,
            SP_PFF_LOOP = 1,

        };
        public enum SP_DtmfType
        {
            SP_DTMF_SIP_INFO = 0,
        };
        /// <summary>
        /// The values are implicit from 0 and must match the engine order.
        /// SipPhoneProfileStatusToString depends on them.
        /// </summary>
        public enum SP_ProfileStatus
        {
            SP_PS_DISABLED,
            SP_PS_REGISTERING,
            SP_PS_REGISTERED,
            SP_PS_UNREGISTERING,
            SP_PS_UNREGISTERED,
        };
        public enum SP_ProfileBlfStatus
        {
            SP_PSS_SUBSCRIBED = 1,
            SP_PSS_UNSUBSCRIBED = 2,
        };
        /// <summary>
        /// Implicit values from 0. The order is shared with the engine, so reorder nothing.
        /// </summary>
        public enum SP_SessionStatus
        {
            //normal call end.
            SP_SS_TERMINATED,
            SP_SS_REGISTERING,
            //call start
            SP_SS_TRYING,
            //Call in stage waiting answer to call
            SP_SS_RINGING,
            SP_SS_PROGRESS,
            //Conversation between are started
            SP_SS_ANSWERED,
            SP_SS_DTMF,
        };

        public enum SP_SessionTerminationCode
        {
            SP_STC_NORMAL,
            SP_STC_BUSY,
        };
        /// <summary>
        /// Implicit values from 0. They are passed as the device type to enumeration and
        /// device-state calls.
        /// </summary>
        public enum SP_MediaSourceType
        {
            SP_MST_NONE,
            SP_MST_MICROPHONE,
            SP_MST_SPEAKERS,
            SP_MST_CAMERA,
            SP_MST_SCREENCAPTURER,
            SP_MST_FILEREADER,
            SP_MST_FILEWRITER,
            SP_MST_CALLBACK,
            SP_MST_RENDERER,
            SP_MST_RTP,
            SP_MST_ENDPOINT,
        };
        public enum SP_MediaChannelType
        {
            SP_MCT_NONE,
            SP_MCT_AUDIO,
            SP_MCT_VIDEO,
            SP_MCT_IMAGE,
        };
        /// <summary>
        /// Starts at 1, so a zero-initialized value is none of these.
        /// </summary>
        public enum SP_MediaChannelStatus
        {
            SP_MCS_CREATED = 1,
            SP_MCS_DESTROYED = 2,
            SP_MCS_STARTED = 3,
            SP_MCS_STOPED = 4,
            SP_MCS_SETUP = 5,
            SP_MCS_READY = 6,
            SP_MCS_PORTUNREACHABLE = 7
        };
        public enum SP_RendererType
        {
            SP_RT_NONE,
            SP_RT_DIRECT3D9,
            SP_RT_OPENGL,
            SP_RT_XVIDEO,
        };
        /// <summary>
        /// Used as SP_S_DIRECTION and in channel events. SP_MCD_NONE is 0.
        /// </summary>
        public enum SP_Direction
        {
            SP_MCD_NONE,
            SP_MCD_SEND,
            SP_MCD_RECV,
        };
        public enum SP_DirectionFlag
        {
            SP_DF_NOTVISIBLE = 1,
        };
        public enum SP_Event
        {
            SP_M_SHURDOWNED = 1,
        };
        public enum SP_AudioChannelsCount
        {
            MONO = 1,
            STEREO = 2,
        };
        /// <summary>
        /// Marshalled as Int32 in SP_AudioFormat and SP_MediaFormat. The value is the rate in Hz.
        /// </summary>
        public enum SP_AudioSampleRate
        {
            Hz_8000 = 8000,
            Hz_11025 = 11025,
            Hz_12000 = 12000,
            Hz_16000 = 16000,
            Hz_22050 = 22050,
            Hz_24000 = 24000,
            Hz_32000 = 32000,
            Hz_44100 = 44100,
            Hz_48000 = 48000
        };
        public enum SP_AudioBitsPerSample
        {
            SP_ABPS_16 = 16,
        };
        /// <summary>
        /// Implicit values from 0, matching the engine's order for SP_S_VIDEOSIZE.
        /// </summary>
        public enum SP_VideoSize
        {
            SP_VS_NONE,
            SP_VS_SUB_QCIF,
            SP_VS_QCIF,
            SP_VS_CIF,
            SP_VS_4CIF,
            SP_VS_16CIF,
            SP_VS_CGA,
            SP_VS_QVGA,
            SP_VS_VGA,
            SP_VS_WVGA,
            SP_VS_WGA,
            SP_VS_SVGA,
            SP_VS_XGA,
            SP_VS_HD720,
            SP_VS_WXGA,
            SP_VS_UVGA,
            SP_VS_SXGA, // не работает на W7 64 x64
        };

        /// <summary>
        /// The values run from 0 up to SP_R_RTP (34). SP_R_MEDIADEVBUSY is fixed at 35 and the next
        /// four follow from it (36 to 39), and SP_R_INTERNAL is 99. Inserting a member above 35
        /// shifts the implicit codes.
        /// </summary>
        public enum SP_Result
        {
            // Operation successfully completed.
            SP_R_OK,
            // Invalid argument(s) in the method
            SP_R_INVARGS,
            // Specified handle is invalid.
            SP_R_INVHANDLE,
            // Operation is not supported by current mode.
            SP_R_INVMODE,
            // Searching element not found.
            SP_R_NOTFOUND,
            //  Any element are not ready for current operation.
            SP_R_NOTREADY,
            // Element already exists and not allowed to create/insert.
            SP_R_ALREADY,
            // Error of connection.
            SP_R_NETWORK,
            SP_R_AUDIODEV,
            SP_R_VIDEODEV,
            SP_R_NOTEXISTS,
            // Signal start/end error.
            SP_R_SIGNAL,
            // Invalid address string (example: 192.168.1.1:5068)
            SP_R_INVADDR,
            // Address not found (DNS problem)
            SP_R_ADDRNOTFOUND,
            SP_R_DNS,
            // transport section error.
            SP_R_TRANSPORT,
            // Error of synchronization of target function.
            SP_R_SYNC,
            // Too many entries - finished.
            SP_R_TOOMANYENTRIES,
            // Invalid profile
            SP_R_INVPROFILE,
            // Invalid profile state for requested operation
            SP_R_INVPROFILESTATE,
            SP_R_INVCALL,
            // Invalid call just for current state
            SP_R_INVCALLSTATE,
            // Invalid SIP uri
            SP_R_INVSIPURI,
            // Invalid media
            SP_R_INVMEDIA,
            // No any codecs ofund
            SP_R_NOCODECS,
            // encoding error
            SP_R_ENCERR,
            SP_R_INVSDP,
            // Not implemented now
            SP_R_NOTIMPLEMENTED,
            //Too many queue requests
            SP_R_TOOMANYQUEUE,
            SP_R_MEDIADEVERROR,
            SP_R_NOMEDIADEVICE,
            SP_R_MEDIALIB,
            //Insuffient memory to serve requested operation
            SP_R_INSUFFIENT,
            //Some error in RTP level
            SP_R_RTP,
            /// <summary>
            /// Explicitly numbered, so members above it keep their values even if this one moves.
            /// </summary>
            SP_R_MEDIADEVBUSY = 35,
            SP_R_INVFORMAT,
            SP_R_INVTYPE,
            SP_R_EXISTS,
            SP_R_NOTINITED,
            SP_R_INTERNAL = 99,
        };

        public enum SP_AudioResampleQuality
        {
            SP_ARQ_LINEAR = 0,
            SP_ARQ_FASTEST = 1,
            SP_ARQ_BEST = 2,
        };

        /// <summary>
        /// The value 3 is unused. Keep the gaps, because they are native codes.
        /// </summary>
        public enum SP_PixelFormat
        {
            SP_PF_NONE = 0,
            SP_PF_RGB24 = 1,
            SP_PF_BGR24 = 2,
            SP_PF_YUV420P = 4,
            SP_PF_YUY2 = 5,
            SP_PF_ARGB = 6,
            SP_PF_ABGR = 7,
        };

        public enum SP_LogLevel
        {
            // no logging
            SP_LL_DISABLE = 0,
            //This severity indicates a fatal error, which will typically cause the application to terminate
            SP_LL_FATAL = 1,
            // This severity level indicates a error that requires immediate correction but which will not typically cause the application to terminate.
            SP_LL_ERROR = 2,
            //This severity level indicates a situation that may not be an error, but which should be brought to the administrator’s attention because it may indicate a problem.
            SP_LL_WARNING = 3,
            // Enables logging of information messages, which highlight the progress of the application.
            SP_LL_INFO = 4,
            // Enables logging of debug-level messages.
            SP_LL_DEBUG = 5,
            // This level is used for extensive logging, such as a complete dump of a network conversation
            SP_LL_LDEBUG = 6
        };

        public enum SP_LogStyle
        {
            // output into the file
            SP_LL_FILE = 1, 
            // output into the console 
            SP_LL_CONSOLE = 2
        }

        /// <summary>
        /// Audio codecs sit below 64, video from 64 and AAC at 128. SP_CT_LAST is a bound, not a
        /// codec.
        /// </summary>
        public enum SP_CodecType
        {
            // Специально для объявления ошибки
            SP_CT_NONE = 0,
            //8KHz & 8K >16bit> 128 Kb/s| 8КГц| 0,625КБайт/c|Сжатие | 0
            SP_CT_PCM = 1,
            SP_CT_G711A = 2,
            SP_CT_G711U = 3,
            SP_CT_GSM = 4,
            SP_CT_G723 = 5,
            SP_CT_G729 = 6,
            SP_CT_ILBC = 7,
            SP_CT_SPEEX = 8,
            SP_CT_H263 = 64,
            SP_CT_H263P = 65,
            SP_CT_H264 = 66,
            SP_CT_AAC = 128,
            SP_CT_LAST = 129,
        };
        public enum SP_CodecState
        {
            SP_CS_ENABLE = 0,
            SP_CS_PRIORITY = 1
        }

        /// <summary>
        /// The value is the H.264 level times ten; for example 31 means level 3.1.
        /// </summary>
        public enum SP_H264Level
        {
            SP_H264LEVEL_1 = 10,
            SP_H264LEVEL_11 = 11,
            SP_H264LEVEL_12 = 12,
            SP_H264LEVEL_13 = 13,
            SP_H264LEVEL_2 = 20,
            SP_H264LEVEL_21 = 21,
            SP_H264LEVEL_22 = 22,
            SP_H264LEVEL_3 = 30,
            SP_H264LEVEL_31 = 31,
            SP_H264LEVEL_32 = 32,
            SP_H264LEVEL_4 = 40,
            SP_H264LEVEL_41 = 41,
            SP_H264LEVEL_42 = 42,
            SP_H264LEVEL_5 = 50,
            SP_H264LEVEL_51 = 51
        }

        public enum SP_H264Preset
        {
            BASE = 1,
            MAIN = 2,
            FAST = 3,
            FASTFIRSTPASS = 4,
            VERYFAST = 5,
            MEDIUM = 6,
            HIGH = 7
        };

        /// <summary>
        /// The type tag written at the head of a variant. Only SP_VT_RECTF has a managed wrapper
        /// here.
        /// </summary>
        public enum SP_VariantType
        {
            /// <summary>
            /// Undefined value, use SP_VARIANT_VALUE
            /// </summary>
            SP_VT_NULL = 0,
            /// <summary>
            /// Int32, use
            /// </summary>
            SP_VT_INT32 = 1,
            SP_VT_POINTER = 2,
            SP_VT_STRING = 3,
            SP_VT_IPADDRESS = 4,
            SP_VT_RECT = 5,
            SP_VT_RECTF = 6,
        };
        #endregion

        #region Structure.

#pragma warning disable 1591
        /// <summary>
        /// The address is an inline ANSI buffer of 16 bytes including the terminator, enough for a
        /// dotted IPv4 string but not for IPv6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_IpAddress
        {
            public Int32 type;
            public Int32 length;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SP_MAX_IPADDRESS)]
            public String address;
            public UInt16 port;
        }
#pragma warning restore 1591

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_AudioFormat
        {
            public SP_AudioChannelsCount iChannels;
            public SP_AudioSampleRate iSampleRate;
            public SP_AudioBitsPerSample iBitsPerSample;
        }

        /// <summary>
        /// The 64-character fields are inline buffers, so longer values are cut by the marshaller.
        /// Whether iSize must be set before SP_PhoneCreateProfile is up to the engine; the field is
        /// present for that purpose.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_SipAccount
        {
            public Int32 iSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String DisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String UserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String AuthUserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String Password;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String Domain;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String Registrar;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String Proxy;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_ProfileStateArgs
        {
            public SP_ProfileStatus iState;
            public Int32 iCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_DESCRIPTION)]
            public String szDesc;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_ProfileBlfStateArgs
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String szUri;
            public SP_ProfileBlfStatus iState;
            public Int32 iCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_DESCRIPTION)]
            public String szDesc;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_ProfileBlfNotifyArgs
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String szUri;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String szLocalUri;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String szRemoteUri;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String szState;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String szCallId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String szDirection;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_SessionIncomingArgs
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String Uri;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String DisplayName;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL; SizeConst has no effect here.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool, SizeConst = 1)]
            public bool WithVideo;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_SessionStateArgs
        {
            public SP_SessionStatus iState;
            public SP_SessionTerminationCode iCode;
            public Int32 SipCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_DESCRIPTION)]
            public String Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String Dtmf;
        };
        /// <summary>
        /// Describes a media source or sink for capture, refer and endpoint calls. name takes up to
        /// 512 ANSI bytes inline, and address is embedded by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_ChannelDirection
        {
            public SP_MediaSourceType iType;
            public SP_MediaChannelType media;
            public Int32 iIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_PATH)]
            public String name;
            public IntPtr handle;
            public SP_IpAddress address;
            public Int32 iFlags;
        };

        /// <summary>
        /// Codec record laid out inline inside SP_MediaChannelStateArgs, so any field change shifts
        /// its layout too.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_Codec
        {
            public SP_CodecType iCodec;
            public SP_MediaChannelType iType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String ShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_DESCRIPTION)]
            public String LongName;
            public Int32 iMode;
            public Int32 iPriority;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_NAME)]
            public String RtpName;
            public Int32 RtpPayload;
            public Int32 ClockRate;
            public Int32 ChannelsCount;
            public Int32 AvgBitrate;
            public Int32 AvgCpuPerc;
            /// <summary>
            /// Without a MarshalAs attribute, a struct bool marshals as a 4-byte BOOL.
            /// </summary>
            public bool Enabled;
        };
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_MediaChannelStateArgs
        {
            public IntPtr pSession;
            public SP_MediaChannelType iType;
            public SP_MediaChannelStatus iState;
            public SP_Direction iDirection;
            public SP_Codec targetCodec;
            public SP_Codec listenerCodec;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_MediaFormat
        {
            public SP_MediaChannelType type;
            public SP_CodecType codec;
            public SP_AudioChannelsCount channels;
            public SP_AudioSampleRate sample_rate;
            public SP_PixelFormat px_fmt;
            public Int32 pitch;
            public Int32 width;
            public Int32 height;
        }

        /// <summary>
        /// data points to engine-owned memory valid only during the callback. size is its length in
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_MediaFrame
        {
            public IntPtr session;
            public IntPtr channel;
            public SP_MediaFormat format;
            public int size;
            public IntPtr data;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_MediaDevDesc
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Phone.Net.Library.SP_MAX_DEV_NAME)]
            public string name;
        }

        //typedef struct
        //{
        //	int type; //SP_VariantType
        //	union
        //	{
        //		bool bValue;
        //		int iValue;
        //		int* piValue;
        //		float* pfValue;
        //		char szValue[SP_VARIANT_VALUE];
        //		LPSP_IpAddress pipValue;
        //		LPSP_Rect pRectValue;
        //		LPSP_RectF pRectFValue;
        //	} value;
        //} SP_Variant;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_Variant_SP_VT_RECTF
        {
            /// <summary>
            /// Must be set to SP_VT_RECTF so the engine reads the union as a RectF. The rectangle
            /// here is laid out inline, whereas the native union holds a pointer; the engine's own
            /// handling decides how it reads this layout.
            /// </summary>
            public SP_VariantType type;
            public SP_RectF rectf;
        }

        #endregion

        #endregion

    }
}
