/*
 * Wraps the native phone library's state calls in typed C# helpers and turns its result and
 * profile-status codes into localized text. Each SetState helper checks the exact runtime type of
 * a boxed value and forwards it to the Int, Str or Ptr native entry point. The Channel helper also
 * accepts a rectangle variant. Any other type returns SP_R_NOTIMPLEMENTED without touching native
 * code. Each string getter gives native code a new 128-byte buffer and, only on SP_R_OK, decodes
 * it through EncodingString into the ref argument. TryParseUri splits a SIP address at the sabaka
 * character into a user part and a domain.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Phone.Net
{
    public static partial class Library
    {

        /// <summary>
        /// Four pointer-sized fields, so the layout follows the process bitness: 16 bytes in a
        /// 32-bit process and 32 in a 64-bit one. SP_PhonePeekMessage fills it by reference, and
        /// SP_PhoneDestroyMessage takes the same struct back by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SP_Message
        {
            public IntPtr iType;
            public IntPtr iOwner;
            public IntPtr iLength;
            public IntPtr pData;
        }

        /// <summary>
        /// Shape of a codec enumeration callback: a user value plus one SP_Codec passed by
        /// reference. SP_PhoneEnumCodecs takes its callback as a raw IntPtr, so a delegate of this
        /// type must be converted to a function pointer. It must also stay referenced while native
        /// code may call it, because the garbage collector does not see the pointer.
        /// </summary>
        public delegate int SP_CodecEnumCallback(IntPtr iUser, ref SP_Codec codec);

        #region SP_Result
        /// <summary>
        /// Maps each listed result code to a localized message from LocalizationLanguage.L.
        /// SP_R_INVFORMAT, SP_R_INVTYPE, SP_R_EXISTS, SP_R_NOTINITED, SP_R_INTERNAL (99) and any
        /// out-of-range integer cast to SP_Result match no case. They fall to the default and get
        /// the fixed English text instead.
        /// </summary>
        public static string SP_ResultToString(SP_Result result)
        {
            string s = null;
            switch (result)
            {
                case SP_Result.SP_R_OK: s = LocalizationLanguage.L.SP_R_OK; break;
                case SP_Result.SP_R_INVARGS: s = LocalizationLanguage.L.SP_R_INVARGS; break;
                case SP_Result.SP_R_INVHANDLE: s = LocalizationLanguage.L.SP_R_INVHANDLE; break;
                case SP_Result.SP_R_INVMODE: s = LocalizationLanguage.L.SP_R_INVMODE; break;
                case SP_Result.SP_R_NOTFOUND: s = LocalizationLanguage.L.SP_R_NOTFOUND; break;
                case SP_Result.SP_R_NOTREADY: s = LocalizationLanguage.L.SP_R_NOTREADY; break;
                case SP_Result.SP_R_ALREADY: s = LocalizationLanguage.L.SP_R_ALREADY; break;
                case SP_Result.SP_R_NETWORK: s = LocalizationLanguage.L.SP_R_NETWORK; break;
                case SP_Result.SP_R_AUDIODEV: s = LocalizationLanguage.L.SP_R_AUDIODEV; break;
                case SP_Result.SP_R_VIDEODEV: s = LocalizationLanguage.L.SP_R_VIDEODEV; break;
                case SP_Result.SP_R_NOTEXISTS: s = LocalizationLanguage.L.SP_R_NOTEXISTS; break;
                case SP_Result.SP_R_SIGNAL: s = LocalizationLanguage.L.SP_R_SIGNAL; break;
                case SP_Result.SP_R_INVADDR: s = LocalizationLanguage.L.SP_R_INVADDR; break;
                case SP_Result.SP_R_ADDRNOTFOUND: s = LocalizationLanguage.L.SP_R_ADDRNOTFOUND; break;
                case SP_Result.SP_R_DNS: s = LocalizationLanguage.L.SP_R_DNS; break;
                case SP_Result.SP_R_TRANSPORT: s = LocalizationLanguage.L.SP_R_TRANSPORT; break;
                case SP_Result.SP_R_SYNC: s = LocalizationLanguage.L.SP_R_SYNC; break;
                case SP_Result.SP_R_TOOMANYENTRIES: s = LocalizationLanguage.L.SP_R_TOOMANYENTRIES; break;
                case SP_Result.SP_R_INVPROFILE: s = LocalizationLanguage.L.SP_R_INVPROFILE; break;
                case SP_Result.SP_R_INVPROFILESTATE: s = LocalizationLanguage.L.SP_R_INVPROFILESTATE; break;
                case SP_Result.SP_R_INVCALL: s = LocalizationLanguage.L.SP_R_INVCALL; break;
                case SP_Result.SP_R_INVCALLSTATE: s = LocalizationLanguage.L.SP_R_INVCALLSTATE; break;
                case SP_Result.SP_R_INVSIPURI: s = LocalizationLanguage.L.SP_R_INVSIPURI; break;
                case SP_Result.SP_R_INVMEDIA: s = LocalizationLanguage.L.SP_R_INVMEDIA; break;
                case SP_Result.SP_R_NOCODECS: s = LocalizationLanguage.L.SP_R_NOCODECS; break;
                case SP_Result.SP_R_ENCERR: s = LocalizationLanguage.L.SP_R_ENCERR; break;
                case SP_Result.SP_R_INVSDP: s = LocalizationLanguage.L.SP_R_INVSDP; break;
                case SP_Result.SP_R_NOTIMPLEMENTED: s = LocalizationLanguage.L.SP_R_NOTIMPLEMENTED; break;
                case SP_Result.SP_R_TOOMANYQUEUE: s = LocalizationLanguage.L.SP_R_TOOMANYQUEUE; break;
                case SP_Result.SP_R_MEDIADEVERROR: s = LocalizationLanguage.L.SP_R_MEDIADEVERROR; break;
                case SP_Result.SP_R_NOMEDIADEVICE: s = LocalizationLanguage.L.SP_R_NOMEDIADEVICE; break;
                case SP_Result.SP_R_MEDIALIB: s = LocalizationLanguage.L.SP_R_MEDIALIB; break;
                case SP_Result.SP_R_INSUFFIENT: s = LocalizationLanguage.L.SP_R_INSUFFIENT; break;
                case SP_Result.SP_R_RTP: s = LocalizationLanguage.L.SP_R_RTP; break;
                case SP_Result.SP_R_MEDIADEVBUSY: s = LocalizationLanguage.L.SP_R_MEDIADEVBUSY; break;
                default: s = "unknow result"; break;
            }
            return s;
        }
        /// <summary>
        /// Covers all five SP_ProfileStatus members. An integer outside them, for example
        /// (SP_ProfileStatus)7, matches no case and the method returns null, so callers that
        /// display the result must allow for null.
        /// </summary>
        public static string SipPhoneProfileStatusToString(SP_ProfileStatus result)
        {
            string temp = null;
            switch (result)
            {
                case SP_ProfileStatus.SP_PS_DISABLED: temp = LocalizationLanguage.L.labelStatusReg_Disable; break;
                case SP_ProfileStatus.SP_PS_REGISTERED: temp = LocalizationLanguage.L.labelStatusReg_REGISTERED; break;
                case SP_ProfileStatus.SP_PS_REGISTERING: temp = LocalizationLanguage.L.labelStatusReg_REGISTERING; break;
                case SP_ProfileStatus.SP_PS_UNREGISTERED: temp = LocalizationLanguage.L.labelStatusReg_UNREGISTERED; break;
                case SP_ProfileStatus.SP_PS_UNREGISTERING: temp = LocalizationLanguage.L.labelStatusReg_UNREGISTERING; break;  
            }
            return temp;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Byte size of every buffer the string getters below pass to native code, along with this
        /// number as the length argument. One field serves the Phone, Profile, Session, Device and
        /// Channel getters, so changing it changes all of them.
        /// </summary>
        private static int defultGetStringLength = 128;

        /// <summary>
        /// Decodes a NUL-terminated buffer: the loop stops at the first zero byte and only the
        /// bytes before it are decoded as ASCII. Example: {0x31, 0x32, 0x00, 0x39} gives "12". A
        /// buffer with no zero byte is decoded whole, which is all 128 bytes for the getters here.
        /// An empty array gives an empty string, and null gives null.
        /// </summary>
        public static String EncodingString(byte[] data)
        {
            String exitt = null;
            if (data != null)
            {
                int i = 0;
                for (; i < data.Length; i++)
                {
                    if (data[i] == 0)
                    {

                        break;
                    }
                }
                // ASCII decoding turns any byte above 0x7F into '?', so non-ASCII text from native
                // code does not survive.
                exitt = System.Text.Encoding.ASCII.GetString(data, 0, i);
            }
            return exitt;
        }

        /// <summary>
        /// Splits a SIP address at the sabaka character and succeeds only when the split gives
        /// exactly two parts. "sip:100@host" gives number "100" and domain "host", while "100" or
        /// "a@b@c" give false. The number is trimmed but the domain is not, so
        /// "&lt;sip:100@host&gt;" yields domain "host&gt;".
        /// </summary>
        public static bool TryParseUri(string uri, out string number, out string domain)
        {
            bool exit = false;
            number = null;
            domain = null;

            try
            {
                // Null or empty input skips the parse and returns false, with both outputs still
                // null.
                if (!String.IsNullOrEmpty(uri))
                {
                    string[] arr = uri.Split(sabaka);

                    if (arr != null && arr.Length == 2)
                    {
                        number = arr[0].Trim();
                        domain = arr[1];

                        // The prefix is found anywhere in the number, and it is removed with
                        // everything before it. A number like "<sip:1" therefore gives "1".
                        int sip = number.IndexOf("sip:");
                        if (sip >= 0)
                        {
                            // Counts the characters after the four-character prefix. For
                            // "<sip:100", sip is 1, so length is 8 - 1 - 4 = 3 and the substring
                            // from index 5 is "100".
                            int length = number.Length - sip - 4;
                            if (length + sip + 4 <= number.Length)
                            {
                                number = number.Substring(sip + 4, length);
                            }
                        }

                        exit = true;
                    }
                    else
                    {
                        exit = false;
                    }
                }
            }
            catch
            {
                // An exception resets both outputs, so every false return comes with a null number
                // and a null domain.
                exit = false;
                number = null;
                domain = null;
            }
            return exit;
        }
        #endregion

        #region Набор методов для Library
        /// <summary>
        /// Picks the native setter by the exact runtime type of value: Int32, String or IntPtr. A
        /// boxed enum has its own type, not Int32, so pass (int)SP_LogLevel.SP_LL_DEBUG rather than
        /// the enum itself. Otherwise the call returns SP_R_NOTIMPLEMENTED without reaching native
        /// code. A null value throws NullReferenceException at GetType.
        /// </summary>
        public static SP_Result PhoneSetState(IntPtr pPhone, SP_State iState, object value)
        {
            if (value.GetType() == typeof(Int32))
            {
                return SP_PhoneSetStateInt(pPhone, iState, (int)value);
            }
            if (value.GetType() == typeof(String))
            {
                return SP_PhoneSetStateStr(pPhone, iState, (String)value);
            }
            if (value.GetType() == typeof(IntPtr))
            {
                return SP_PhoneSetStatePtr(pPhone, iState, (IntPtr)value);
            }
            return SP_Result.SP_R_NOTIMPLEMENTED;
        }
        /// <summary>
        /// value is an int, so the type test always holds and the call always reaches
        /// SP_PhoneGetStateInt, which writes the result into value.
        /// </summary>
        public static SP_Result PhoneGetState(IntPtr pPhone, SP_State iState, ref int value)
        {
            if (value.GetType() == typeof(Int32))
            {
                return SP_PhoneGetStateInt(pPhone, iState, ref value);
            }
            return SP_Result.SP_R_NOTIMPLEMENTED;
        }
        /// <summary>
        /// value must be a non-null string, even an empty one, because GetType is called on it; its
        /// content is never sent to native code. On SP_R_OK it is replaced by the decoded buffer,
        /// and on any other result it keeps its old content.
        /// </summary>
        public static SP_Result PhoneGetState(IntPtr pPhone, SP_State iState, ref string value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(String))
            {
                byte[] buffer = new byte[defultGetStringLength];
                exitt = SP_PhoneGetStateStr(pPhone, iState, buffer, buffer.Length);
                if (exitt == SP_Result.SP_R_OK)
                {
                    value = EncodingString(buffer);
                }
            }

            return exitt;
        }
        /// <summary>
        /// IntPtr is a value type, so the type test always passes and the pointer is read into
        /// value by reference.
        /// </summary>
        public static SP_Result PhoneGetState(IntPtr pPhone, SP_State iState, ref IntPtr value)
        {
            if (value.GetType() == typeof(IntPtr))
            {
                return SP_PhoneGetStatePtr(pPhone, iState, ref value);
            }

            return SP_Result.SP_R_NOTIMPLEMENTED;
        }
        #endregion

        #region Набор методов для Profile
        /// <summary>
        /// Same dispatch as PhoneSetState, on a profile handle; typeof(string) and typeof(String)
        /// name the same type.
        /// </summary>
        public static SP_Result ProfileSetState(IntPtr pProfile, SP_State iState, object value)
        {
            if (value.GetType() == typeof(Int32))
            {
                return SP_ProfileSetStateInt(pProfile, iState, (int)value);
            }
            if (value.GetType() == typeof(string))
            {
                return SP_ProfileSetStateStr(pProfile, iState, (string)value);
            }
            if (value.GetType() == typeof(IntPtr))
            {
                return SP_ProfileSetStatePtr(pProfile, iState, (IntPtr)value);
            }
            return SP_Result.SP_R_NOTIMPLEMENTED;
        }

        /// <summary>
        /// The int test always passes, so the result is whatever SP_ProfileGetStateInt returns.
        /// </summary>
        public static SP_Result ProfileGetState(IntPtr pProfile, SP_State iState, ref int value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(int))
            {
                exitt = SP_ProfileGetStateInt(pProfile, iState, ref value);
            }

            return exitt;
        }
        /// <summary>
        /// Reads into a 128-byte buffer. value must be non-null on entry and is left unchanged
        /// unless the native call returns SP_R_OK.
        /// </summary>
        public static SP_Result ProfileGetState(IntPtr pProfile, SP_State iState, ref string value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(String))
            {
                byte[] buffer = new byte[defultGetStringLength];
                exitt = SP_ProfileGetStateStr(pProfile, iState, buffer, buffer.Length);
                if (exitt == SP_Result.SP_R_OK)
                {
                    value = EncodingString(buffer);
                }
            }
            return exitt;
        }
        public static SP_Result ProfileGetState(IntPtr pProfile, SP_State iState, ref IntPtr value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(IntPtr))
            {
                exitt = SP_ProfileGetStatePtr(pProfile, iState, ref value);
            }

            return exitt;
        }
        #endregion

        #region Набор методов для Session
        /// <summary>
        /// Session form of PhoneSetState. The same exact-type rule applies, so boxed enums or longs
        /// return SP_R_NOTIMPLEMENTED.
        /// </summary>
        public static SP_Result SessionSetState(IntPtr pSession, SP_State iState, object value)
        {
            if (value.GetType() == typeof(Int32))
            {
                return SP_SessionSetStateInt(pSession, iState, (int)value);
            }
            if (value.GetType() == typeof(string))
            {
                return SP_SessionSetStateStr(pSession, iState, (string)value);
            }
            if (value.GetType() == typeof(IntPtr))
            {
                return SP_SessionSetStatePtr(pSession, iState, (IntPtr)value);
            }
            return SP_Result.SP_R_NOTIMPLEMENTED;
        }
        public static SP_Result SessionGetState(IntPtr pSession, SP_State iState, ref int value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(int))
            {
                exitt = SP_SessionGetStateInt(pSession, iState, ref value);
            }

            return exitt;
        }
        /// <summary>
        /// Follows the same buffer path as the other string getters: 128 bytes, decoded up to the
        /// first zero byte, and only on SP_R_OK.
        /// </summary>
        public static SP_Result SessionGetState(IntPtr pSession, SP_State iState, ref string value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(String))
            {
                byte[] buffer = new byte[defultGetStringLength];
                exitt = SP_SessionGetStateStr(pSession, iState, buffer, buffer.Length);
                if (exitt == SP_Result.SP_R_OK)
                {
                    value = EncodingString(buffer);
                }
            }

            return exitt;
        }
        public static SP_Result SessionGetState(IntPtr pSession, SP_State iState, ref IntPtr value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(IntPtr))
            {
                exitt = SP_SessionGetStatePtr(pSession, iState, ref value);
            }

            return exitt;
        }
        #endregion

        #region Набор методов для Device
        /// <summary>
        /// Reads a state of one device, chosen by its source type and its index iIndex, rather than
        /// a state of an object handle.
        /// </summary>
        public static SP_Result PhoneGetDeviceState(IntPtr phone, SP_MediaSourceType iDevType, int iIndex, SP_State iState, ref int value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(int))
            {
                exitt = SP_PhoneGetDeviceStateInt(phone, iDevType, iIndex, iState, ref value);
            }

            return exitt;
        }

        /// <summary>
        /// When native code fills all 128 bytes without a zero byte, the decoded name is exactly
        /// 128 characters long.
        /// </summary>
        public static SP_Result PhoneGetDeviceState(IntPtr phone, SP_MediaSourceType iDevType, int iIndex, SP_State iState, ref string value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(String))
            {
                byte[] buffer = new byte[defultGetStringLength];
                exitt = SP_PhoneGetDeviceStateStr(phone, iDevType, iIndex, iState, buffer, buffer.Length);
                if (exitt == SP_Result.SP_R_OK)
                {
                    value = EncodingString(buffer);
                }
            }
            return exitt;
        }
        
        public static SP_Result PhoneGetDeviceState(IntPtr phone, SP_MediaSourceType iDevType, int iIndex, SP_State iState, ref IntPtr value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(IntPtr))
            {
                exitt = SP_PhoneGetDeviceStatePtr(phone, iDevType, iIndex, iState, ref value);
            }
            return exitt;
        }
        #endregion

        #region Набор методов для Channel
        /// <summary>
        /// Adds one case to the usual dispatch: an SP_Variant_SP_VT_RECTF value is unboxed into a
        /// local copy and passed by reference to SP_ChannelSetState. The checks use exact types, so
        /// their order does not change which branch runs.
        /// </summary>
        public static SP_Result ChannelSetState(IntPtr pChannel, SP_State iState, object value)
        {
            if (value.GetType() == typeof(Int32))
            {
                return SP_ChannelSetStateInt(pChannel, iState, (int)value);
            }
            if (value.GetType() == typeof(String))
            {
                return SP_ChannelSetStateStr(pChannel, iState, (String)value);
            }
            if (value.GetType() == typeof(SP_Variant_SP_VT_RECTF))
            {
                // A local is needed because a boxed struct cannot be passed by ref directly. Any
                // native write lands in this copy, not in the caller's value.
                SP_Variant_SP_VT_RECTF rect = (SP_Variant_SP_VT_RECTF)value;
                return SP_ChannelSetState(pChannel, iState, ref rect);
            }
            if (value.GetType() == typeof(IntPtr))
            {
                return SP_ChannelSetStatePtr(pChannel, iState, (IntPtr)value);
            }
            return SP_Result.SP_R_NOTIMPLEMENTED;
        }
        public static SP_Result ChannelGetState(IntPtr pChannel, SP_State iState, ref int value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(int))
            {
                exitt = SP_ChannelGetStateInt(pChannel, iState, ref value);
            }
            return exitt;
        }
        /// <summary>
        /// Allocates a new buffer on each call and updates value only on SP_R_OK.
        /// </summary>
        public static SP_Result ChannelGetState(IntPtr pChannel, SP_State iState, ref string value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(String))
            {
                byte[] buffer = new byte[defultGetStringLength];
                exitt = SP_ChannelGetStateStr(pChannel, iState, buffer, buffer.Length);
                if (exitt == SP_Result.SP_R_OK)
                {
                    value = EncodingString(buffer);
                }
            }
            return exitt;
        }
        /// <summary>
        /// The IntPtr test always holds; the native side writes the handle into value.
        /// </summary>
        public static SP_Result ChannelGetState(IntPtr pChannel, SP_State iState,ref  IntPtr value)
        {
            SP_Result exitt = SP_Result.SP_R_NOTIMPLEMENTED;

            if (value.GetType() == typeof(IntPtr))
            {
                exitt = SP_ChannelGetStatePtr(pChannel, iState, ref value);
            }
            return exitt;
        }
        #endregion
    }
}
