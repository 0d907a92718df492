/*
 * Replication transport built on the shared base class, which keeps the engine passed to the
 * constructor. Its ShutDown only writes a debug line and releases nothing.
 */
using System;
using System.Diagnostics;

namespace com.welvinor.taltalix.core.Services
{
    public class TaltalixAllJoynService : TaltalixBaseNetworkService
    {
        private const String TAG = "TaltalixAllJoynService";

        /// <summary>
        /// The engine is stored by the base class as replicationEngine.
        /// </summary>
        public TaltalixAllJoynService(TaltalixReplicationEngine replicationEngine) : base(replicationEngine)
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
            Debug.WriteLine("TaltalixAllJoynService: Shutting down.");
        }
    }
}
