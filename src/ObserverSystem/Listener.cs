namespace ObserverSystem
{
    public interface Listener
    {
        /// <summary>
        /// Every message, whatever its kind, reaches a listener through this one method as
        /// Msg.Base.
        /// </summary>
        void OnEvent(ObserverSystem.Msg.Base msg);
    }
} // End of namespace
