namespace com.welvinor.taltalix.core.Interfaces
{
    /// <summary>
    /// Told of each replication object that comes in, and of each one the peer has acknowledged.
    /// </summary>
    public interface TaltalixTransferListener
    {
        void HandleObjectReceived(TaltalixReplicationObject obj);
        /// <summary>
        /// Gets only the data type of the acknowledged object, not the object itself.
        /// </summary>
        void ReplicationObjectJustSent(int dataType);
    }
}
