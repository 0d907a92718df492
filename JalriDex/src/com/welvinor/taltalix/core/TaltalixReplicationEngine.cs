/*
 * Sits between TaltalixReplicationClient and the transport services. Outgoing requests from the
 * client go to the discovery service, while the internal did… and received… methods handle
 * messages arriving from the peer and turn them into client callbacks. The constructor creates the
 * AllJoyn, discovery and cloud services with a back-reference to this engine and fills a static
 * description of this phone shared by all engines. Incoming JSON is dispatched by its data type
 * key into typed replication objects or a progress setup list. ShutDown stops all three services
 * and clears the description; after that this engine's forwarding methods fail.
 */
using System;
using Newtonsoft.Json.Linq;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;

using com.welvinor.taltalix.core.Services;
using JalriDex.com.welvinor.taltalix.core;
using System.Collections.Generic;
using JalriDex.com.welvinor.taltalix.core.Objects;
using com.welvinor.taltalix.core.Objects;
using Ailon.WP.Utils;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;

namespace com.welvinor.taltalix.core
{
    public class TaltalixReplicationEngine
    {
        private TaltalixAllJoynService allJoynService;
        private TaltalixDiscoveryService discoveryService;
        private TaltalixCloudService cloudService;

        /// <summary>
        /// Static, so every engine shares it; it is built once and rebuilt only after ShutDown
        /// clears it.
        /// </summary>
        private static TaltalixPeerDevice myDevice;
        
        private TaltalixReplicationClient replicationClient;

        public TaltalixReplicationEngine(TaltalixReplicationClient client)
        {
            this.replicationClient = client;

            this.allJoynService = new TaltalixAllJoynService(this);
            this.discoveryService = new TaltalixDiscoveryService(this);
            this.cloudService = new TaltalixCloudService(this);
            
            this.initialzeMyDeviceDetails();
        }

        private void initialzeMyDeviceDetails()
        {
            // A later engine reuses the existing description instead of reading the device again.
            if (myDevice == null)
            {
                myDevice = new TaltalixPeerDevice();
                myDevice.manufacture = DeviceStatus.DeviceManufacturer;
                myDevice.model = Ailon.WP.Utils.PhoneNameResolver.Resolve(DeviceStatus.DeviceManufacturer, DeviceStatus.DeviceName).CanonicalModel;

                // The Base64 text of these raw bytes becomes imei, and the decimal text of that
                // string's hash code becomes uuid.
                byte[] uniqueId = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");

                string uniStr = System.Convert.ToBase64String(uniqueId);
                myDevice.imei = uniStr;
                myDevice.uuid = uniStr.GetHashCode() + "";
                myDevice.os = JalriDexConstants.DEVICE_VALUE_OS;
                myDevice.osVerison = DeviceStatus.DeviceFirmwareVersion;
                myDevice.applicationDomain = JalriDexConstants.DEVICE_VALUE_APPLICATION_DOMAIN;
                myDevice.alljoynSupported = JalriDexConstants.DEVICE_VALUE_ALLJOYN_NOT_SUPPORTED;
            }
        }
        internal string getMyDeviceDisplayName()
        {
            // Throws NullReferenceException once ShutDown has cleared myDevice and before a new
            // engine rebuilds it.
            return myDevice.DisplayName;
        }

        public TaltalixPeerDevice getMyDevice()
        {
            return myDevice;
        }

        internal List<TaltalixPeerDevice> GetAvailableDevices()
        {
            return this.discoveryService.GetAvailableDevices();
        }
        
        internal void connect()
        {
            this.discoveryService.Start();
        }

        /// <summary>
        /// A cancel message has come in over the wire.  Need to stop in our tracks.
        /// </summary>
        internal void didReceiveTransferCancel()
        {
            this.replicationClient.didReceiveCancelTransfer();
        }

        internal void didReceiveShowScreen(int screenId)
        {
            this.replicationClient.didReceiveShowScreen(screenId);
        }

        internal JObject didReceiveExchangeClassDefinitions(JObject remoteDefinitions, TaltalixClassDefinitions.EClassDefintionConfiguration config)
        {
            JObject message = null;

            TaltalixClassDefinitions classDefinitions = TaltalixClassDefinitions.Instance;
            // Local definitions for the given configuration load before the remote ones. The
            // returned message is built from the supported local definitions.
            classDefinitions.LoadLocalClassDefinitions(config);

            if (classDefinitions != null)
            {
                classDefinitions.LoadRemoteClassDefinitions(remoteDefinitions);
                message = classDefinitions.supportedLocalDefinitionsToJSONObject();
                // Client listeners are told only after both the local and remote definitions are
                // loaded.
                this.replicationClient.didReceiveExchangeClassDefinitions();
            }

            return message;
        }

        /// <summary>
        /// Transfer has been completed.
        /// </summary>
        internal void didReceiveTransferComplete()
        {
            if (this.replicationClient != null)
            {
                this.replicationClient.didReceiveTransferComplete();
            }
        }

        /// <summary>
        /// A JSON message has come in over the wire and been decoded to be sent to
        /// the consumers of this service.
        /// </summary>
        /// <param name="jsonPayload"></param>
        internal void receivedJSONMessage(JObject jsonPayload)
        {
            // The type key selects the wrapper class, and each wrapper's constructor writes its
            // own type back into the same JObject.
            int dataType = (int)jsonPayload.GetValue(JalriDexConstants.DATA_TYPE_KEY);

            TaltalixReplicationObject replicationObject = null;

            // For example, a payload whose type equals DATATYPE_PHOTO becomes a
            // TaltalixPhotoObject. A value that matches no case leaves replicationObject null, and
            // that null is still forwarded to the client.
            switch (dataType)
            {
                case JalriDexConstants.DATATYPE_CONTACT:
                    {
                        replicationObject = new TaltalixContactObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_REMINDER:
                    {
                        replicationObject = new TaltalixReminderObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_CALENDAR_EVENT:
                    {
                        replicationObject = new TaltalixCalendarObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_DOCUMENT:
                    {
                        replicationObject = new TaltalixDocumentObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_MESSAGE:
                    {
                        replicationObject = new TaltalixMessageObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_CALLLOG:
                    {
                        replicationObject = new TaltalixCallLogObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_SETTING:
                    {
                        replicationObject = new TaltalixSettingObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_APPS:
                    {
                        replicationObject = new TaltalixAppObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_AUDIO:
                    {
                        replicationObject = new TaltalixAudioObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_PHOTO:
                    {
                        replicationObject = new TaltalixPhotoObject(jsonPayload);
                        break;
                    }
                case JalriDexConstants.DATATYPE_VIDEO:
                    {
                        replicationObject = new TaltalixVideoObject(jsonPayload);
                        break;
                    }

            } // end of switch of dataType

            // Send back to enterprise app
            if (this.replicationClient != null)
            {
                this.replicationClient.didReceiveObject(replicationObject);
            }
        }

        /// <summary>
        /// The peer asks whether a file of this length is in the app's own storage.
        /// </summary>
        internal bool didReceiveDoesFileExist(string filepath, long filelength)
        {
            // The using blocks dispose the store and the stream, including on the early return.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.FileExists(filepath))
                {
                    return false;
                }

                using (IsolatedStorageFileStream file = storage.OpenFile(filepath, FileMode.Open, FileAccess.Read))
                {
                    // True only for an exact length match. For a 2048-byte file, a request for
                    // 2048 returns true and one for 2047 returns false. A missing file returns
                    // false without anything being opened.
                    return file.Length == filelength;
                }
            }
        }

        /// <summary>
        /// The peer confirms a file it received. This phone sends no files, so the confirmation is only logged.
        /// </summary>
        internal void didReceiveFileReceived(string filepath, long filelength)
        {
            Debug.WriteLine("TaltalixReplicationEngine: peer received file " + filepath + " (" + filelength + " bytes)");
        }

        internal void didReceivePrepareToReceive(JObject jsonPayload)
        {
            // Send back to enterprise app
            int dataType = (int)jsonPayload.GetValue(JalriDexConstants.DATA_TYPE_KEY);
            // Payloads of any other data type are ignored here, with no callback.
            if (dataType == JalriDexConstants.DATATYPE_PROGRESS_SETUP)
            {
                TaltalixProgressSetupList transferSetupObject = new TaltalixProgressSetupList(jsonPayload);

                if (this.replicationClient != null)
                {
                    this.replicationClient.didReceiveSetUpObject(transferSetupObject);
                }
            }
        }

        internal void receivedCompletePicturePairing()
        {
            this.replicationClient.receivedCompletePicturePairing();
        }

        internal void showPicturePairing()
        {
            this.replicationClient.showPicturePairing();
        }
        /// <summary>
        /// With no connected device, nothing is sent and no error is raised. Otherwise the index
        /// chosen in TaltalixPicturePairManager.Instance goes to the discovery service, for example
        /// 2 for the yellow picture.
        /// </summary>
        internal void CompletePicturePairing()
        {
            // Need to connect to single device
            if (this.discoveryService.ConnectedDeviceCount() > 0)
            {
                int selectedIndex = TaltalixPicturePairManager.Instance.actualPictureIndex;

                this.discoveryService.SendCompletePicturePairing(selectedIndex);
            }
        }

        internal void SetDiscoverabilityListener(com.welvinor.taltalix.core.Interfaces.TaltalixDeviceDiscoveryListener listener)
        {
            this.discoveryService.SetDiscoverabilityListener(listener);
        }

        internal void StopBroadcasting()
        {
            this.discoveryService.StopBroadcasting();
        }

        internal void StartPicturePairing()
        {
            this.discoveryService.SendStartPicturePairing();
        }

        internal void SendClassDefinitions()
        {
            this.discoveryService.SendClassDefinitions();
        }

        internal void SendObject(TaltalixReplicationObject replicationObject)
        {
            this.discoveryService.SendObject(replicationObject);
        }

        internal void dataJustSent(int dataType)
        {
            this.replicationClient.dataJustSent(dataType);
        }

        internal void SendTransferManifest(TaltalixProgressSetupList progressSetup)
        {
            this.discoveryService.SendTransferManifest(progressSetup);
        }

        internal void TransferManifestSent()
        {
            this.replicationClient.TransferManifestSent();
        }

        internal void SendTransferComplete()
        {
            this.discoveryService.SendTransferComplete();
        }

        internal void SendShowScreen(JalriDexConstants.EScreenNames screenId)
        {
            this.discoveryService.SendShowScreen(screenId);
        }

        /// <summary>
        /// Release all resources held by the underlying service, use this when the 
        /// application is closing down.
        /// </summary>
        internal void ShutDown()
        {
            // Each service is shut down before its reference is dropped. Afterwards every method
            // that forwards to discoveryService throws NullReferenceException, so the client must
            // call connect to get a new engine.
            this.allJoynService.ShutDown();
            this.discoveryService.ShutDown();
            this.cloudService.ShutDown();
            // Clearing the static description makes the next engine read the device properties
            // again.
            myDevice=null;

            this.allJoynService = null;
            this.discoveryService = null;
            this.cloudService = null;
        }

        internal void SendCancelTransfer()
        {
            // This only sends the request; cancels arriving from the peer are handled by
            // didReceiveTransferCancel.
            this.discoveryService.SendCancelTransfer();
        }

        internal void DisconnectFromDevice()
        {
            this.discoveryService.DisconnectFromDevice();
        }
    }
} // end namespace
