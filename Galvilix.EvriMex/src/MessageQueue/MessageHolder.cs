namespace Galvilix.EvriMex.MessageQueue
{
    /// <summary>
    /// used to hold message information
    /// </summary>
    public class MessageHolder
    {
        /// <summary>
        /// The message and its label are public fields. Callers can replace them at any time after
        /// construction.
        /// </summary>
        public Message Message;
        public string Label;

        public MessageHolder(Message m, string l)
        {
            Message = m;
            Label = l;
        }
       
    }
}
