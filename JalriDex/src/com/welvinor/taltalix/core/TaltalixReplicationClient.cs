/*
 * Forms the application-facing front of the replication layer. Calls from the app are forwarded to
 * a TaltalixReplicationEngine, and the engine calls back the internal did… methods, which pass
 * events on to registered listeners. connect must run first, because it creates the engine that
 * every forwarding method uses; before that those methods throw NullReferenceException. Received
 * and sent objects fan out to any number of transfer listeners. Session events (class definitions,
 * manifests, screens, completion, cancel) go to the single replicationClientListener, and pairing
 * prompts go to picturePairingListener.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Info;
using com.welvinor.taltalix.core.Objects;
using com.welvinor.taltalix.core.Interfaces;

namespace com.welvinor.taltalix.core
{
    public class TaltalixReplicationClient
    {
        /// <summary>
        /// One shared client, built at type initialisation and returned by Instance.
        /// </summary>
        private static readonly TaltalixReplicationClient instance =
            new TaltalixReplicationClient();
        
        private TaltalixReplicationEngine replicationEngine;

        /// <summary>
        /// Listeners are notified in registration order, and each one appears at most once.
        /// </summary>
        protected List<TaltalixTransferListener> transferListeners;

        public TaltalixDeviceDiscoveryListener deviceDiscoveryListener { get; private set; }
        public TaltalixPicturePairingListener picturePairingListener { get; set; }

        public TaltalixReplicationClientListener replicationClientListener { get; set; }

        public TaltalixReplicationClient()
        {
            transferListeners = new List<TaltalixTransferListener>();
        }
        public static TaltalixReplicationClient Instance
        {
            get
            {
                return instance;
            }
        } // end Instance

        public void connect()
        {
            // Each call builds a fresh engine and starts its discovery. The engine's constructor
            // creates its services and fills in the shared description of this phone.
            this.replicationEngine = new TaltalixReplicationEngine(this);
            this.replicationEngine.connect();
        }

        public void lookForNearbyDevices()
        {
        }
        public string getMyDeviceDisplayName()
        {
            return replicationEngine.getMyDeviceDisplayName();

        }
        public TaltalixPeerDevice getMyDevice()
        {
            return replicationEngine.getMyDevice();
        }


        public List<TaltalixPeerDevice> GetAvailableDevices()
        {
            return replicationEngine.GetAvailableDevices();
        }

        /// <summary>
        /// Pairing prompts are dropped when no picture pairing listener is set.
        /// </summary>
        internal void showPicturePairing()
        {
            if (picturePairingListener != null)
            {
                picturePairingListener.ShowPicturePairing();
            }
        }

        public void CompletePicturePairing()
        {
            this.replicationEngine.CompletePicturePairing();
        }

        /// <summary>
        /// replicationClientListener is used without a null check here and in the other session
        /// callbacks, so it must be assigned before the engine can deliver these events.
        /// </summary>
        internal void didReceiveExchangeClassDefinitions()
        {
            this.replicationClientListener.didReceiveClassDefinitions();
            
        }

        public void addTransferListener(TaltalixTransferListener listener)
        {
            // Duplicate registrations are ignored, so a listener is never called twice for one
            // object.
            if (!this.transferListeners.Contains(listener))
            {
                this.transferListeners.Add(listener);
            }
        }

        public void removeTransferListener(TaltalixTransferListener listener)
        {
            // Removing a listener that was never registered does nothing.
            if (this.transferListeners.Contains(listener))
            {
                this.transferListeners.Remove(listener);
            }
        }

        public void didReceiveObject(TaltalixReplicationObject transferObject)
        {
            if (this.transferListeners != null)
            {
                // A listener must not add or remove listeners inside HandleObjectReceived, because
                // changing the list during foreach throws InvalidOperationException. The object
                // passed on may be null when the engine met an unrecognised data type.
                foreach (TaltalixTransferListener listener in this.transferListeners)
                {
                    listener.HandleObjectReceived(transferObject);
                }
            }
        }

        internal void didReceiveSetUpObject(JalriDex.com.welvinor.taltalix.core.Objects.TaltalixProgressSetupList transferSetupObject)
        {
            this.replicationClientListener.didReceivePrepareToStartTransfer(transferSetupObject);
        }

        internal void didReceiveTransferComplete()
        {
            this.replicationClientListener.didReceiveTransferComplete();
        }



        /// <summary>
        /// The listener is kept here and also handed down to the discovery service, so connect must
        /// have run.
        /// </summary>
        public void SetDiscoverabilityListener(TaltalixDeviceDiscoveryListener listener)
        {
            deviceDiscoveryListener = listener;
            replicationEngine.SetDiscoverabilityListener(listener);
        }


        public void StopBroadcasting()
        {
            // For stopping
            this.replicationEngine.StopBroadcasting();
        }

        public void StartPicturePairing()
        {
            this.replicationEngine.StartPicturePairing();
        }

        /// <summary>
        /// As with showPicturePairing, nothing happens without a picture pairing listener.
        /// </summary>
        internal void receivedCompletePicturePairing()
        {
            if (this.picturePairingListener != null)
            {
                this.picturePairingListener.ReceivedCompletePicturePairing();
            }
        }

        public void SendClassDefinitions()
        {
            this.replicationEngine.SendClassDefinitions();
        }

        internal void SendObject(TaltalixReplicationObject replicationObject)
        {
            this.replicationEngine.SendObject(replicationObject);
        }

        /// <summary>
        /// The engine calls this after an object of the given data type has gone out, so each
        /// transfer listener hears of it in registration order.
        /// </summary>
        internal void dataJustSent(int dataType)
        {
            if (this.transferListeners != null)
            {
                foreach (TaltalixTransferListener listener in this.transferListeners)
                {
                    listener.ReplicationObjectJustSent(dataType);
                }
            }
        }

        /// <summary>
        /// Forwards the setup list to the engine; the manifest-sent notice arrives separately
        /// through TransferManifestSent.
        /// </summary>
        public void SendTransferManifest(JalriDex.com.welvinor.taltalix.core.Objects.TaltalixProgressSetupList progressSetup)
        {
            this.replicationEngine.SendTransferManifest(progressSetup);
        }

        internal void TransferManifestSent()
        {
            this.replicationClientListener.didReceiveTransferManifestSent();
        }

        public void SendTransferComplete()
        {
            this.replicationEngine.SendTransferComplete();
        }

        /// <summary>
        /// Outgoing screens use the enum, while incoming ones arrive as a plain int in
        /// didReceiveShowScreen.
        /// </summary>
        public void SendShowScreen(JalriDex.com.welvinor.taltalix.core.JalriDexConstants.EScreenNames screenId)
        {
            this.replicationEngine.SendShowScreen(screenId);
        }

        internal void didReceiveShowScreen(int screenId)
        {
            this.replicationClientListener.didReceiveShowScreen(screenId);
        }

        /// <summary>
        /// Release all resources held by the underlying service, use this when the 
        /// application is closing down.
        /// </summary>
        public void ShutDown()
        {
            // Afterwards the engine's services are null, so forwarding methods throw until connect
            // builds a new engine.
            this.replicationEngine.ShutDown();
        }

        public void CancelTransfer()
        {
            // This only sends the request to the peer; the local listener is told through
            // didReceiveCancelTransfer when a cancel arrives.
            this.replicationEngine.SendCancelTransfer();
        }

        internal void didReceiveCancelTransfer()
        {
            this.replicationClientListener.didReceiveCancelTransfer();
        }
        
        /// <summary>
        /// Close any connections with the remote device.
        /// </summary>
        public void DisconnectFromDevice()
        {
            this.replicationEngine.DisconnectFromDevice();
        }
        }
} // end namespace
