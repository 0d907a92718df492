/*
 * Common base for replication transports: each keeps the engine given at construction and supplies
 * SendObject for outgoing objects and DidReceiveObject for incoming JSON text.
 */
using System;

namespace com.welvinor.taltalix.core.Services
{
    public abstract class TaltalixBaseNetworkService
    {
        protected TaltalixReplicationEngine replicationEngine;
        public TaltalixBaseNetworkService(TaltalixReplicationEngine replicationEngine)
        {
            this.replicationEngine = replicationEngine;
        }

        public abstract void DidReceiveObject(String jsonString);
        public abstract void SendObject(TaltalixReplicationObject replicationObject);
    }
}
