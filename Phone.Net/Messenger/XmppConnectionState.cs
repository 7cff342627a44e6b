namespace Messenger
{
    /// <summary>
    /// Steps of the connection to the XMPP server, from the TCP connect to a ready session
    /// </summary>
    public enum XmppConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Securing,
        Authenticating,
        Authenticated
    }
}
