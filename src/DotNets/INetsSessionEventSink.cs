namespace QUAREVIA.DotNets
{
    /// <summary>
    /// Receives the messages and the close of NETS sessions.
    /// </summary>
    public interface INetsSessionEventSink
    {
        /// <summary>
        /// A message arrived on the session. Returns false to stop dispatching the waiting messages.
        /// </summary>
        bool OnMessage(NetsSession session, NetsMessage message);

        /// <summary>
        /// The session was closed; error is set when the connection failed or the peer closed it.
        /// </summary>
        void OnClose(NetsSession session, NetsError? error);
    }
}
