/*
 * Steps of the replication protocol that a client listener is told of, from class definitions
 * through the transfer manifest to completion or cancellation.
 */
using JalriDex.com.welvinor.taltalix.core.Objects;

namespace com.welvinor.taltalix.core.Interfaces
{
    public interface TaltalixReplicationClientListener
    {
        void didReceiveClassDefinitions();
        void didReceivePrepareToStartTransfer(TaltalixProgressSetupList transferSetup);
        void didReceiveTransferManifestSent();
        void didReceiveTransferComplete();
        void didReceiveShowScreen(int screenId);
        void didReceiveCancelTransfer();
    }
}
