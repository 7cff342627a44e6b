/*
 * Declares the P/Invoke entry points of phone.dll that the rest of Library builds on. Phone,
 * profile, session, endpoint and channel handles all travel as IntPtr. Creators such as
 * SP_PhoneAllocate, SP_PhoneCreateProfile, SP_PhoneCreateSession, SP_PhoneCreateEndPoint and
 * SP_PhoneCaptureDevice write a new handle through a ref IntPtr, and the other calls take it by
 * value. State is read and written per object through SP_State keys in Int, Str and Ptr forms,
 * which the helpers in Library.Config wrap. Callbacks and enumerators take raw function pointers,
 * so managed delegates must be converted and kept referenced by the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace Phone.Net
{
    public static partial class Library
    {
        /// <summary>
        /// Every import below binds to this file name. The runtime loads it on the first call to
        /// any of them, so a missing file shows up then as DllNotFoundException, not at startup.
        /// </summary>
        const String libraryName = "phone.dll";
        /// <summary>
        /// Separates the user part from the domain in a SIP address; TryParseUri splits on it.
        /// </summary>
        public const char sabaka = '@';

        #region Импорт библиотеки
        /// <summary>
        /// The new phone handle is written into ppPhone, and that value is the pPhone the other
        /// phone functions take. EnabledDebug is marshalled as a 4-byte Win32 BOOL. Every import
        /// here uses CharSet.Ansi with ExactSpelling false: strings cross as ANSI char pointers,
        /// and the runtime also looks for a name with an A suffix if the exact entry point is
        /// missing.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneAllocate", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneAllocate(ref IntPtr ppPhone, [MarshalAs(UnmanagedType.Bool)]  Boolean EnabledDebug);
        /// <summary>
        /// The SP_InitFlags values are distinct powers of two, so a combination such as
        /// SP_IP_QUEUE_EVENT | SP_IP_NO_VIDEO passes 1 + 4 = 5.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneInitialize", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneInitialize(IntPtr ppPhone, SP_InitFlags iFlags);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneFinalize", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneFinalize(IntPtr ppPhone);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneShutdown", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneShutdown(IntPtr ppPhone, Int32 iTimeout);
        /// <summary>
        /// Passes iTimeout through and fills the caller's SP_Message by reference;
        /// SP_PhoneDestroyMessage takes back the same struct type.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhonePeekMessage", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhonePeekMessage(IntPtr pPhone, Int32 iTimeout, ref SP_Message pMessage);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneDestroyMessage", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneDestroyMessage(IntPtr pPhone, ref SP_Message pMessage);

        /// <summary>
        /// iType chooses which SP_MessageType event the pointer serves. pCallback is a raw function
        /// pointer, so a delegate such as PhoneEventCallback must be converted, for example with
        /// Marshal.GetFunctionPointerForDelegate, and kept referenced while registered. Unlike the
        /// other imports, this one returns Int32, not SP_Result.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneSetCallback", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern Int32 SP_PhoneSetCallback(IntPtr pPhone, SP_MessageType iType, IntPtr pCallback);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneSetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneSetStateInt(IntPtr pPhone, SP_State iState, Int32 iValue);
        /// <summary>
        /// The string is marshalled as an ANSI, NUL-terminated copy that lasts for the duration of
        /// the call.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneSetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneSetStateStr(IntPtr pPhone, SP_State iState, String iValue);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneSetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneSetStatePtr(IntPtr pPhone, SP_State iState, IntPtr iValue);

        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneGetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneGetStateInt(IntPtr pPhone, SP_State iState, ref Int32 iValue);
        /// <summary>
        /// The caller owns the byte buffer and passes its size in iValue; the wrappers pass 128 and
        /// cut the result at the first zero byte.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneGetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneGetStateStr(IntPtr pPhone, SP_State iState, Byte[] Value, Int32 iValue);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneGetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneGetStatePtr(IntPtr pPhone, SP_State iState, ref IntPtr iValue);


        /// <summary>
        /// pAccount is passed by reference as a flat struct whose seven strings are fixed 64-byte
        /// ANSI fields. Each holds at most 63 characters plus a NUL, and the marshaller cuts longer
        /// values. The new profile handle comes back in ppProfile.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneCreateProfile", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneCreateProfile(IntPtr pPhone, ref SP_SipAccount pAccount, ref IntPtr ppProfile);
        /// <summary>
        /// Both functions take the profile handle by reference, so the native side writes a profile
        /// handle into the caller's variable.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneFirstProfile", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneFirstProfile(IntPtr pPhone, ref IntPtr pProfile);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneNextProfile", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneNextProfile(IntPtr pPhone, ref IntPtr pProfile);


        /// <summary>
        /// bActivate is a plain Int32 rather than a marshalled bool, so callers pass an integer
        /// such as 0 or 1.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileActivate", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileActivate(IntPtr pProfile, Int32 bActivate);
        /// <summary>
        /// The URI is passed as an ANSI string, and SP_ProfileRemoveBlfContact takes the same form.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileAddBlfContact", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileAddBlfContact(IntPtr pProfile, String uUri);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileRemoveBlfContact", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileRemoveBlfContact(IntPtr pProfile, String uUri);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileDestroy", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileDestroy(IntPtr pProfile);

        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileSetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileSetStateInt(IntPtr pProfile, SP_State State, Int32 Value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileSetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileSetStateStr(IntPtr pProfile, SP_State State, String Value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileSetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileSetStatePtr(IntPtr pProfile, SP_State State, IntPtr Value);

        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileGetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileGetStateInt(IntPtr pProfile, SP_State State, ref Int32 Value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileGetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileGetStateStr(IntPtr pProfile, SP_State State, Byte[] Value, Int32 length);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileGetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileGetStatePtr(IntPtr pProfile, SP_State State, ref IntPtr Value);
        /// <summary>
        /// Reads the phone handle of a profile into pPhone by reference.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ProfileGetPhone", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ProfileGetPhone(IntPtr pProfile, ref IntPtr pPhone);


        /// <summary>
        /// pDirection describes the endpoint as an SP_ChannelDirection, which embeds a 512-byte
        /// name field and an SP_IpAddress inline. The new handle is written to pEndPoint.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneCreateEndPoint", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneCreateEndPoint(IntPtr pPhone, ref SP_ChannelDirection pDirection, ref IntPtr pEndPoint);
        [DllImportAttribute(libraryName, EntryPoint = "SP_EndPointDestroy", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_EndPointDestroy(IntPtr pEndPoint);

        /// <summary>
        /// Creates a session from a phone and a profile handle; the session handle comes back by
        /// reference.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneCreateSession", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneCreateSession(IntPtr pPhone, IntPtr pProfile, ref IntPtr pSession);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionDestroy", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionDestroy(IntPtr pSession);

        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionRegister", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionRegister(IntPtr pSession, String uri, String DisplayName);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionAccept", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionAccept(IntPtr pSession);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionAnswer", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionAnswer(IntPtr pSession);
        /// <summary>
        /// code is an SP_SessionTerminationCode: SP_STC_NORMAL (0) or SP_STC_BUSY (1).
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionTerminate", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionTerminate(IntPtr pSession, SP_SessionTerminationCode code);

        /// <summary>
        /// iType is an Int32, so SP_DtmfType values are cast; (int)SP_DtmfType.SP_DTMF_SIP_INFO is
        /// 0. The signal is an ANSI string, and iDuration is an integer passed as is.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionDtmf", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionDtmf(IntPtr pSession, Int32 iType, String iSignal, Int32 iDuration);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionSetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionSetStateInt(IntPtr pSession, SP_State State, Int32 Value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionSetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionSetStateStr(IntPtr pSession, SP_State State, String Value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionSetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionSetStatePtr(IntPtr pSession, SP_State State, IntPtr Value);

        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionGetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionGetStateInt(IntPtr pSession, SP_State State, ref Int32 Value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionGetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionGetStateStr(IntPtr pSession, SP_State State, Byte[] Value, Int32 length);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionGetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionGetStatePtr(IntPtr pSession, SP_State State, ref IntPtr Value);
        /// <summary>
        /// SP_SessionGetProfile and SP_SessionGetPhone write the related handle into the ref
        /// argument.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionGetProfile", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionGetProfile(IntPtr pSession, ref IntPtr pProfile);
        [DllImportAttribute(libraryName, EntryPoint = "SP_SessionGetPhone", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_SessionGetPhone(IntPtr pSession, ref IntPtr pPhone);


        /// <summary>
        /// Enumerates devices of one SP_MediaSourceType through a raw callback pointer, with
        /// pContext passed by reference. DeviceEnumCallback in Library.Delegates has the form of
        /// such a callback: a channel direction, a device description and a user pointer.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneEnumDevice", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneEnumDevice(IntPtr phone, SP_MediaSourceType iDevType, ref IntPtr pContext, IntPtr pCallback);
        /// <summary>
        /// Device getters address a device by type and index instead of a handle. The Str form
        /// takes a caller buffer and its length, like the other string getters.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneGetDeviceStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneGetDeviceStateInt(IntPtr phone, SP_MediaSourceType iDevType, Int32 iIndex, SP_State iState, ref Int32 iValue);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneGetDeviceStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneGetDeviceStateStr(IntPtr phone, SP_MediaSourceType iDevType, Int32 iIndex, SP_State iState, Byte[] Value, Int32 length);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneGetDeviceStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneGetDeviceStatePtr(IntPtr phone, SP_MediaSourceType iDevType, Int32 iIndex, SP_State iState, ref IntPtr iValue);
        /// <summary>
        /// Opens the device described by pDevice and returns a channel handle by reference, of the
        /// same kind the SP_Channel functions below take.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneCaptureDevice", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneCaptureDevice(IntPtr phone, ref SP_ChannelDirection pDevice, ref IntPtr channel);

        /// <summary>
        /// iFlags and iContext are passed through as given. SP_CodecEnumCallback in Library.Config
        /// has the form of the callback, receiving one SP_Codec by reference.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneEnumCodecs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneEnumCodecs(IntPtr phone, Int32 iFlags, ref IntPtr iContext, IntPtr pCallback);
        /// <summary>
        /// iState chooses what Value means: SP_CS_ENABLE (0) or SP_CS_PRIORITY (1). iType and iMode
        /// identify the codec entry.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneSetCodecStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneSetCodecStateInt(IntPtr phone, SP_CodecType iType, Int32 iMode, SP_CodecState iState, Int32 Value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_PhoneGetCodecStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_PhoneGetCodecStateInt(IntPtr phone, SP_CodecType iType, Int32 iMode, SP_CodecState iState, ref Int32 Value);

        /// <summary>
        /// iDirection is an Int32, so SP_Direction values are cast: SP_MCD_SEND is 1 and
        /// SP_MCD_RECV is 2. SP_ChannelStop takes the same form.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelStart", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelStart(IntPtr pChannel, Int32 iDirection);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelStop", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelStop(IntPtr pChannel, Int32 iDirection);
        /// <summary>
        /// enable is marshalled explicitly as a 4-byte BOOL and only copied in; pDirection is
        /// passed by reference.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelRefer", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelRefer(IntPtr pChannel, ref SP_ChannelDirection pDirection, [In, MarshalAs(UnmanagedType.Bool)] bool enable);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelSetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelSetStateInt(IntPtr pChannel, SP_State state, Int32 value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelSetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelSetStateStr(IntPtr pChannel, SP_State state, String value);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelSetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelSetStatePtr(IntPtr pChannel, SP_State state, IntPtr value);
        /// <summary>
        /// Takes the rectangle variant by reference: an SP_VariantType tag followed inline by four
        /// floats. ChannelSetState unboxes into a local before calling it.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelSetState", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelSetState(IntPtr pChannel, SP_State state, ref SP_Variant_SP_VT_RECTF value);

        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelGetStateInt", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelGetStateInt(IntPtr pChannel, SP_State state, ref Int32 value);
        /// <summary>
        /// Uses a caller-owned buffer plus its length, as the other Str getters do.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelGetStateStr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelGetStateStr(IntPtr pChannel, SP_State state, Byte[] Value, Int32 length);
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelGetStatePtr", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelGetStatePtr(IntPtr pChannel, SP_State state, ref IntPtr value);


        /// <summary>
        /// enable has no MarshalAs attribute. The default P/Invoke marshalling of bool is the same
        /// 4-byte BOOL that SP_ChannelRefer requests explicitly.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelCapture", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelCapture(IntPtr pChannel, ref SP_ChannelDirection pDirection, Boolean enable);
        /// <summary>
        /// Takes the channel handle by value, as SP_SessionDestroy, SP_ProfileDestroy and
        /// SP_EndPointDestroy do for their handles.
        /// </summary>
        [DllImportAttribute(libraryName, EntryPoint = "SP_ChannelDestroy", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = false)]
        public static extern SP_Result SP_ChannelDestroy(IntPtr pChannel);
        #endregion
    }
}
