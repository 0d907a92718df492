/*
 * Replication transport built on the shared base class, which keeps the engine passed to the
 * constructor. Its ShutDown only writes a debug line and releases nothing.
 */
using System;
using System.Diagnostics;

namespace com.welvinor.taltalix.core.Services
{
    public class TaltalixCloudService : TaltalixBaseNetworkService
    {
        private const String TAG = "TaltalixCloudService";

        /// <summary>
        /// The engine is stored by the base class as replicationEngine.
        /// </summary>
        public TaltalixCloudService(TaltalixReplicationEngine replicationEngine) : base(replicationEngine)
        { 
               
        }

        public override void SendObject(TaltalixReplicationObject replicationObject)
        {
            throw new Exception("Not implemented");
        }

        public override void DidReceiveObject(String jsonString)
        {
            throw new Exception("Not implemented");
        }

        internal void ShutDown()
        {
            Debug.WriteLine("TaltalixCloudService: Shutting down.");
        }
    }
}
