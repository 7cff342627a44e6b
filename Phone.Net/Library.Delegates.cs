using System;

namespace Phone.Net
{
    public static partial class Library
    {
        //(PHONE_EVENT)(SP_HANDLE phone, int iUser, int iEvent);
        public delegate int PhoneEventCallback(IntPtr pPhone, IntPtr nUser, int iEvent);
        //(PROFILE_STATE_CHANGED)(SP_HANDLE profile, int iUser, struct SP_ProfileStateArgs* args);
        public delegate int ProfileStateChangedCalback(IntPtr pProfile, IntPtr nUser, ref SP_ProfileStateArgs args);
        //(PROFILE_BLFSTATE_CHANGED)(SP_HANDLE profile, int iUser, struct SP_ProfileBlfStateArgs* args);
        public delegate int ProfileBlfStateChangedCallback(IntPtr pProfile, IntPtr nUser, ref SP_ProfileBlfStateArgs args);
        //(PROFILE_BLF_NOTIFY)(SP_HANDLE profile, int iUser, struct SP_ProfileBlfNotifyArgs* args);
        public delegate int ProfileBlfNotifyCallback(IntPtr pProfile, IntPtr nUser, ref SP_ProfileBlfNotifyArgs args);
        //(SESSION_INCOMING)(SP_HANDLE phone, int iUser, struct SP_SessionIncomingArgs* args);
        public delegate int SessionIncomingCalback(IntPtr pSession, IntPtr nUser, ref SP_SessionIncomingArgs args);
        // (SESSION_STATE_CHANGED)(SP_HANDLE phone, int iUser, struct SP_SessionStateArgs* args)
        public delegate int SessionStateChangedCallback(IntPtr pSession, IntPtr nUser, ref SP_SessionStateArgs args);
        // (CHANNEL_STATE_CHANGED)(SP_HANDLE* pchannel, int nUser, SP_MediaChannelStateArgs* pArgs);
        public delegate int ChannelStateChangedCallback(IntPtr pChannel, IntPtr nUser, ref SP_MediaChannelStateArgs pArgs);
        //(MEDIA_FRAME)(HP_HANDLE* channel, int nUser, struct SP_MediaFrame* args);
        public delegate int MediaFrameCallback(IntPtr pChannel, IntPtr nUser, ref SP_MediaFrame pArgs);

        /// <summary>
        /// Called once per device during SP_PhoneEnumDevice. Both structures are engine-owned, so
        /// copy the strings out before returning.
        /// </summary>
        public delegate int DeviceEnumCallback(ref SP_ChannelDirection channelDirection, ref SP_MediaDevDesc MediaDevDesc, IntPtr user);

        /// <summary>
        /// The delegates below are managed-side event signatures used by wrapper classes, not
        /// passed to native code.
        /// </summary>
        public delegate void DelegateBlfCall(User user);
        public delegate void DelegateCallChange(Session session);
        public delegate void DelegateCallChangeArg(Session session, SP_SessionStateArgs args);
        public delegate void DelegateCallIncoming(Session session, bool arg);
        public delegate void DelegateFrameCallback(Channel chanel, SP_MediaFrame pArgs);
        public delegate void DelegateMessageShow(string message);
        public delegate void DelegateProfileChange(SP_ProfileStatus ProfileStatus, SP_ProfileStateArgs args);
        public delegate void DelegateStateChange(SP_MediaSourceType media, bool value);
        public delegate void DelegateVideoCallback(SP_PixelFormat format, int width, int height, byte[] array);

        /// <summary>
        /// Parameterless and single-value notification shapes.
        /// </summary>
        public delegate void Procedure();
        public delegate void ProcedureBool(bool value);
        public delegate void ProcedureInt(int index);

    }
}
