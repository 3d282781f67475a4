namespace Ixtarex.Engine
{
    // IMPORTANT!!
    // Use lowercase for first characters
    public enum MessagingTransportType
    {
        /// <summary>
        /// The member names are the transport identifiers as written, so they stay lowercase.
        /// </summary>
        secured, inbox, apns, mpns, gcm, wns
    }
}
