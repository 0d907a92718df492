/*
 * Runs the peer-to-peer messaging for device discovery, picture pairing and replication transfer,
 * over a broadcast server and a transaction server that both hold a reference back to this
 * service. Every message is a JSON object carrying a method name, an arguments array or a return
 * array, and the sender's device description. A message with a return array is a reply; one
 * without is a request. handleDataReceived parses each inbound message and dispatches it by method
 * name to a didReceive handler. For a request the handler notifies the replication engine and
 * answers through the transaction server; for a reply it finishes the local side of a call this
 * device made. The public Send methods build requests in the same shape, while DeviceUpdate and
 * SocketClosed pass discovery changes to an optional listener.
 */
using System;
using System.Collections.Generic;
using com.welvinor.taltalix.core.Services;
using System.Threading.Tasks;
using com.welvinor.taltalix.core.Objects;
using com.welvinor.taltalix.core.Interfaces;
using Newtonsoft.Json.Linq;
using Windows.Networking.Connectivity;
using Newtonsoft.Json;
using JalriDex;
using System.Diagnostics;
using com.welvinor.taltalix.core;
using JalriDex.com.welvinor.taltalix.core;
using JalriDex.com.welvinor.taltalix.core.Analytics;
using JalriDex.com.welvinor.taltalix.core.Objects;

namespace com.welvinor.taltalix.core.Services
{
    /// <summary>
    /// Built on the base network service with the engine it is given; every engine callback below
    /// goes through the inherited replicationEngine.
    /// </summary>
    public class TaltalixDiscoveryService : TaltalixBaseNetworkService
    {
        /// <summary>
        /// Tag passed to every log call in this class so that its entries can be told apart.
        /// </summary>
        private static string TAG = "TaltalixDiscoveryService";
        private TransactionServer transactionServer;
        private BroadcastServer broadcastServer;
        /// <summary>
        /// Devices reported through DeviceUpdate, each added once according to the device type's
        /// equality; only ShutDown clears this list.
        /// </summary>
        private List<TaltalixPeerDevice> discoveredDevices;
        /// <summary>
        /// Peers recorded when a start-picture-pairing request arrives; ConnectedDeviceCount reads
        /// it and ShutDown clears it.
        /// </summary>
        private List<TaltalixPeerDevice> connectedDevices;
        private string myIPAddress;
        /// <summary>
        /// Optional receiver of discovery changes; it may stay null, so every use of it is guarded.
        /// </summary>
        private TaltalixDeviceDiscoveryListener discoveryListener;

        public TaltalixDiscoveryService(TaltalixReplicationEngine replicationEngine)
            : base(replicationEngine)
        {
            // Both servers receive this service so they can call back into it; neither one runs
            // until Start is called.
            this.transactionServer = new TransactionServer(this);
            this.broadcastServer = new BroadcastServer(this);
            this.discoveredDevices = new List<TaltalixPeerDevice>();
            this.connectedDevices = new List<TaltalixPeerDevice>();
        }

        /// <summary>
        /// Starts the broadcast server first and then the transaction server. Later,
        /// StopBroadcasting, a start-picture-pairing request or a class-definition request stops
        /// only the broadcast side.
        /// </summary>
        public void Start()
        {
            this.broadcastServer.Start();
            this.transactionServer.Start();
        }

        public void Stop()
        {
            throw new Exception("Not implemented");
        }

        public override void DidReceiveObject(string jsonString)
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see devices that DeviceUpdate adds
        /// later, and any change a caller makes affects duplicate detection.
        /// </summary>
        internal List<TaltalixPeerDevice> GetAvailableDevices()
        {
            return this.discoveredDevices;
        }

        /// <summary>
        /// Picks this machine's address from the IP host names on Wi-Fi or Ethernet adapters and
        /// returns null when there are none. With several candidates, the last one enumerated wins:
        /// a Wi-Fi address followed by an Ethernet address yields the Ethernet one.
        /// </summary>
        public string getMyIpAddress()
        {
            string returnVal = "0.0.0.0";
            List<string> names = new List<string>();

            var hostNames = NetworkInformation.GetHostNames();
            foreach (var item in hostNames)
            {
                // Host names with no IPInformation are skipped, which also keeps the adapter
                // lookup from dereferencing null.
                if (item.IPInformation != null &&
                  (item.IPInformation.NetworkAdapter.IanaInterfaceType == 71 /* Wi-Fi */ ||
                   item.IPInformation.NetworkAdapter.IanaInterfaceType == 6  /* Ethernet */))
                {
                    // An IP host name's DisplayName is its address text, so the list collects
                    // address strings in enumeration order.
                    names.Add(item.DisplayName);
                }
            }

            if (names.Count < 1)
            {
                // Callers get null here rather than the initial placeholder, and
                // GetMyDeviceAsJObject then puts no usable address in the sender description.
                return null;
            }
            else if (names.Count == 1)
            {
                returnVal = names[0];
            }
            else
            {
                // This gives the same result as the single-candidate case: the last candidate
                // enumerated.
                returnVal = names[names.Count - 1];
            }

            return returnVal;
        }

        /// <summary>
        /// Delegates to the replication engine. That device object supplies the sender fields on
        /// outbound messages, and it is also the device DeviceUpdate ignores.
        /// </summary>
        public TaltalixPeerDevice getMyDevice()
        {
            return this.replicationEngine.getMyDevice();
        }

        /// <summary>
        /// Entry point for every inbound message. It reads the four envelope parts once and hands
        /// all of them to the matching handler, which decides between its request and reply branch
        /// by whether the return array is present.
        /// </summary>
        public void handleDataReceived(string jsonString)
        {
            try
            {

                // Null or empty input returns without logging anything and without a reply.
                if (null == jsonString || jsonString.Length == 0)
                    return;

                //Parse the inbound message
                JObject rootObject = JObject.Parse(jsonString);
                // Newtonsoft's Value<T> yields null for an absent key, so a request leaves
                // methodReturn null; the handlers rely on this to choose their branch. A message
                // with no method name makes the Equals calls below throw, and the catch logs that.
                string methodName = rootObject.Value<string>(JalriDexConstants.METHOD_NAME);
                JArray methodReturn = rootObject.Value<JArray>(JalriDexConstants.METHOD_RETURN);
                JArray methodArguments = rootObject.Value<JArray>(JalriDexConstants.METHOD_ARGUMENTS);
                JObject device = rootObject.Value<JObject>(JalriDexConstants.METHOD_SENDER);

                // Names are compared exactly and case-sensitively; a name that matches none of
                // these branches is dropped with no reply and no log entry.
                if (methodName.Equals(JalriDexConstants.METHOD_NAME_START_PICTURE_PAIRING))
                {
                    this.didReceiveStartPicturePairing(methodArguments, device, methodReturn);
                }
                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_COMPLETE_PICTURE_PAIRING))
                {
                    this.didReceiveCompletePicturePairing(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_CANCEL_PICTURE_PAIRING))
                {
                    this.didReceiveCancelPicturePairing(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_TRANSFER_MANIFEST))
                {
                    this.didReceiveTransferManifest(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_SEND_OBJECT))
                {
                    this.didReceiveObject(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_TRANSFER_COMPLETE))
                {
                    this.didReceiveTransferComplete(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_EXCHANGE_CLASS_DEFINITIONS))
                {
                    this.didReceiveExchangeClassDefinitions(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_SHOW_SCREEN))
                {
                    this.didReceiveShowScreen(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_CANCEL_TRANSFER))
                {
                    this.didReceiveCancelTransfer(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_DOES_FILE_EXIST))
                {
                    this.didReceiveDoesFileExist(methodArguments, device, methodReturn);
                }
                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_FILE_RECEIVED))
                {
                    this.didReceiveFileConfirmation(methodArguments, device, methodReturn);
                }
                else if (methodName.Equals(JalriDexConstants.METHOD_NAME_KEEP_ALIVE))
                {
                    this.didReceiveKeepAlive(methodArguments, device, methodReturn);
                }

            }
            catch (Exception e)
            {
                // Malformed JSON ends here, along with any exception that escapes a handler's
                // reply branch; in those cases the sender gets no reply.
                TaltalixLog.LogException(TAG, "handleDataReceived()", e);
            }
        }

        /// <summary>
        /// Answers a keep-alive request with a void reply; a keep-alive reply needs no further
        /// work.
        /// </summary>
        private void didReceiveKeepAlive(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_KEEP_ALIVE);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveKeepAlive()", e);
                }
            }
        }

        /// <summary>
        /// Arguments are positional: the first entry's value is the file path and the second's is
        /// the length. With fewer than two entries the token walk dereferences null, the exception
        /// is logged, and no reply goes back.
        /// </summary>
        private void didReceiveFileConfirmation(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    string filepath = null;
                    long filelength = 0;

                    JToken token = methodArguments.First;
                    filepath = token.Value<string>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    token = token.Next;
                    filelength = token.Value<long>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    //Notify the caller
                    this.replicationEngine.didReceiveFileReceived(filepath, filelength);

                    // The acknowledgement is sent only after the engine call returns, so when it
                    // reaches the peer the engine here has already handled the file.
                    SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_FILE_RECEIVED);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveFileConfirmation()", e);
                }
            }
        }

        /// <summary>
        /// Reads the same path-and-length pair as a file confirmation, asks the engine whether that
        /// file already exists, and sends the answer back as a boolean reply instead of a void one.
        /// </summary>
        private void didReceiveDoesFileExist(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    string filepath = null;
                    long filelength = 0;

                    JToken token = methodArguments.First;
                    filepath = token.Value<string>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    token = token.Next;
                    filelength = token.Value<long>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    //Notify the caller
                    bool doesFileExist =
                    this.replicationEngine.didReceiveDoesFileExist(filepath, filelength);

                    //Construct the result
                    JObject rootObject = new JObject();
                    JArray methodReturn = new JArray();
                    JObject retValue = new JObject();
                    retValue[JalriDexConstants.METHOD_RETURN_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_BOOLEAN;
                    // The answer travels as the protocol's own true or false string from
                    // GetBooleanString, under the boolean type tag, not as a JSON boolean.
                    retValue[JalriDexConstants.METHOD_RETURN_VALUE] = GetBooleanString(doesFileExist);
                    methodReturn.Add(retValue);
                    rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_DOES_FILE_EXIST;
                    // No arguments key is set, so the peer's dispatcher treats this message as a
                    // reply.
                    rootObject[JalriDexConstants.METHOD_RETURN] = methodReturn;

                    //Put my device information
                    rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                    //Send the result
                    this.transactionServer.SendData(rootObject);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveDoesFileExist()", e);
                }
            }
        }

        /// <summary>
        /// Tells the engine the transfer was cancelled and only then acknowledges it; if the engine
        /// throws, no acknowledgement is sent.
        /// </summary>
        private void didReceiveCancelTransfer(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    //Notify the caller
                    this.replicationEngine.didReceiveTransferCancel();

                    //Notify the originator that we have completed the method and we are done
                    SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_CANCEL_TRANSFER);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveCancelTransfer()", e);
                }
            }
        }
        /// <summary>
        /// Takes one integer argument, the numeric value of a screen name enum as written by
        /// SendShowScreen, and passes it to the engine before replying.
        /// </summary>
        private void didReceiveShowScreen(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    int screenId = 0;

                    JToken token = methodArguments.First;
                    screenId = token.Value<int>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    //Notify the caller
                    this.replicationEngine.didReceiveShowScreen(screenId);

                    //Notify the originator that we have completed the method and we are done
                    SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_SHOW_SCREEN);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveShowScreen()", e);
                }
            }
        }

        /// <summary>
        /// Handles both halves of the class-definition handshake started by SendClassDefinitions.
        /// As a request, the peer's definitions go to the engine in receiver mode, and the local
        /// definitions the engine returns are sent back. As a reply, the returned definitions go to
        /// the engine in sender mode and nothing more is sent.
        /// </summary>
        private void didReceiveExchangeClassDefinitions(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null == methodReturnValues)
            {
                try
                {
                    //Extract the entire argument list
                    JObject remoteDefinitions = null;
                    JObject localDefinitions = null;

                    //Get the object associated with this argument
                    JToken token = methodArguments.First;
                    remoteDefinitions = token.Value<JObject>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    //Let the service know that we received the object
                    localDefinitions = this.replicationEngine.didReceiveExchangeClassDefinitions(remoteDefinitions, TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsReceiver);

                    JObject rootObject = new JObject();
                    JArray methodReturn = new JArray();
                    JObject retValue = new JObject();
                    retValue[JalriDexConstants.METHOD_RETURN_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_STRING;
                    retValue[JalriDexConstants.METHOD_RETURN_VALUE] = localDefinitions;
                    methodReturn.Add(retValue);
                    rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_EXCHANGE_CLASS_DEFINITIONS;
                    rootObject[JalriDexConstants.METHOD_RETURN] = methodReturn;

                    //Put my device information
                    rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                    //Send the result
                    this.transactionServer.SendData(rootObject);
                    // Broadcasting is stopped five seconds after the reply is handed to the
                    // transaction server, on a thread-pool task. The handler returns without
                    // waiting, and an exception inside that task does not reach the catch below.
                    Task.Run(async () =>
                    {
                        await Task.Delay(5000);
                        broadcastServer.Stop();
                    });
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveExchangeClassDefinitions()", e);
                }
            }
            else
            {
                //extract the returned object and notify the service
                JObject remoteDefinitions = null;
                // This branch has no try of its own, so a missing or malformed return value throws
                // into handleDataReceived and is logged there.
                JToken token = methodReturnValues.First;
                remoteDefinitions = token.Value<JObject>(JalriDexConstants.METHOD_RETURN_VALUE);

                //Let the service know that we received the object
                this.replicationEngine.didReceiveExchangeClassDefinitions(remoteDefinitions, TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsSender);

            }
        }

        /// <summary>
        /// Tells the engine the transfer is complete before acknowledging; the sender's reply
        /// branch does nothing further.
        /// </summary>
        private void didReceiveTransferComplete(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    //Notify the caller
                    this.replicationEngine.didReceiveTransferComplete();

                    SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_TRANSFER_COMPLETE);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveTransferComplete()", e);
                }
            }
        }

        /// <summary>
        /// As a request, hands the received object to the engine and replies with a small object
        /// that holds only the object's data type. As a reply, reads that data type back and
        /// reports to the engine that data of this type has been sent.
        /// </summary>
        private void didReceiveObject(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                JToken token = methodReturnValues.First;
                JObject replicationObjectHeader = token.Value<JObject>(JalriDexConstants.METHOD_RETURN_VALUE);
                // For example, a reply whose returned object has its data type key set to 3
                // results in dataJustSent(3).
                int taltalixDataType = replicationObjectHeader.Value<int>(JalriDexConstants.DATA_TYPE_KEY);

                //Notify the caller
                this.replicationEngine.dataJustSent(taltalixDataType);
            }
            else
            {
                try
                {
                    //Extract and convert the json object so we can figure out what type it is.
                    JToken token = methodArguments.First;
                    JObject theObject = token.Value<JObject>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    //Let the service know that we received the object
                    this.replicationEngine.receivedJSONMessage(theObject);

                    // The object reaches the engine before the reply is built, so if the engine
                    // throws, nothing is sent back and the sender never reaches dataJustSent for
                    // this object.
                    JObject rootObject = new JObject();
                    JArray methodReturn = new JArray();
                    JObject retValue = new JObject();
                    retValue[JalriDexConstants.METHOD_RETURN_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_JSON_OBJECT;
                    JObject retObject = new JObject();
                    retObject[JalriDexConstants.DATA_TYPE_KEY] = theObject.Value<int>(JalriDexConstants.DATA_TYPE_KEY);

                    retValue[JalriDexConstants.METHOD_RETURN_VALUE] = retObject;
                    methodReturn.Add(retValue);
                    rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_SEND_OBJECT;
                    rootObject[JalriDexConstants.METHOD_RETURN] = methodReturn;

                    //Put my device information
                    rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                    //Send the result
                    this.transactionServer.SendData(rootObject);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveObject()", e);
                }
            }
        }

        /// <summary>
        /// As a request, passes the progress setup sent by SendTransferManifest to the engine so it
        /// can prepare to receive, then acknowledges. That acknowledgement, arriving back at the
        /// sender, takes the reply branch and triggers TransferManifestSent there.
        /// </summary>
        private void didReceiveTransferManifest(JArray methodArguments, JObject _sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                this.replicationEngine.TransferManifestSent();
            }
            else
            {
                try
                {
                    //Extract and convert the json object so we can figure out what type it is.
                    JToken token = methodArguments.First;
                    JObject progressSetup = token.Value<JObject>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    //Let the service know that we received the object
                    this.replicationEngine.didReceivePrepareToReceive(progressSetup);

                    //Notify the originator that we have completed the method and we are done
                    SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_TRANSFER_MANIFEST);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveTransferManifest()", e);
                }
            }
        }

        /// <summary>
        /// Only acknowledges the request; this handler does not notify the engine.
        /// </summary>
        private void didReceiveCancelPicturePairing(JArray methodArguments, JObject _sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    //Notify the originator that we have completed the method and we are done
                    this.SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_CANCEL_PICTURE_PAIRING);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveCancelPicturePairing()", e);
                }
            }
        }

        /// <summary>
        /// Stores the peer's selected picture index as the pairing manager's actual index before
        /// the engine is told that pairing completed, so the value is already on the shared
        /// singleton when receivedCompletePicturePairing runs.
        /// </summary>
        private void didReceiveCompletePicturePairing(JArray methodArguments, JObject _sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    //Extract the index of the picture that has been selected
                    int intValue = 0;

                    JToken token = methodArguments.First;
                    intValue = token.Value<int>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    TaltalixPicturePairManager pairManager = TaltalixPicturePairManager.Instance;
                    pairManager.actualPictureIndex = intValue;

                    //Notify the caller
                    this.replicationEngine.receivedCompletePicturePairing();

                    //Notify the caller that the requester has completed the call
                    this.SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_COMPLETE_PICTURE_PAIRING);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveCompletePicturePairing()", e);
                }
            }
        }

        /// <summary>
        /// Receiver side of pairing. It records the requesting peer and the picture index it
        /// expects in the shared pairing manager, asks the engine to show the picture, counts the
        /// peer as connected, acknowledges, and stops broadcasting, because a peer has been found.
        /// </summary>
        private void didReceiveStartPicturePairing(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                //We are done
            }
            else
            {
                try
                {
                    //Extract the entire argument list - in this case - only one
                    int expectedPictureIndex = 0;

                    string deviceGroupName = null;
                    string deviceDeviceID = null;

                    TaltalixPeerDevice peerDevice = null;

                    JToken token = methodArguments.First;
                    expectedPictureIndex = token.Value<int>(JalriDexConstants.METHOD_ARGUMENT_VALUE);

                    //Now extract the device information
                    if (null != sender)
                    {
                        peerDevice = new TaltalixPeerDevice();
                        peerDevice.ipAddress = sender.Value<string>(JalriDexConstants.DEVICE_KEY_IP_ADDRESS);
                        peerDevice.manufacture = sender.Value<string>(JalriDexConstants.DEVICE_KEY_MANUFACTURE);
                        peerDevice.model = sender.Value<string>(JalriDexConstants.DEVICE_KEY_MODEL);
                        peerDevice.uuid = sender.Value<string>(JalriDexConstants.DEVICE_KEY_UUID);

                        deviceGroupName = peerDevice.getGroupName();
                        deviceDeviceID = peerDevice.uuid;
                    }

                    //Create a pairing manager - may already exist but still good to call to make sure
                    TaltalixPicturePairManager pairManager = TaltalixPicturePairManager.Instance;

                    // The shared manager is filled before showPicturePairing runs, so anything
                    // that reads it during that call sees this peer and this index.
                    pairManager.peerAdvertisedName = deviceGroupName;
                    pairManager.expectedPictureIndex = expectedPictureIndex;
                    pairManager.targetDeviceID = deviceDeviceID;
                    pairManager.targetPeerDevice = peerDevice;

                    //Notify to show the picture
                    this.replicationEngine.showPicturePairing();

                    //Add to list of connected devices
                    if (!this.connectedDevices.Contains(peerDevice))
                        this.connectedDevices.Add(peerDevice);

                    //Notify the originator that we have completed the method and we are done
                    this.SendVoidResponseFromMethodCall(JalriDexConstants.METHOD_NAME_START_PICTURE_PAIRING);

                    //Stop Broadcasting
                    broadcastServer.Stop();

                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveStartPicturePairing()", e);
                }
            }
        }

        /// <summary>
        /// Builds the standard acknowledgement: the request's method name plus a return array with
        /// one entry whose type and value are both the void marker. The non-null return array
        /// routes the message to the peer's reply branch. Failures are logged, not thrown, so
        /// callers cannot tell whether the acknowledgement was sent.
        /// </summary>
        private void SendVoidResponseFromMethodCall(string methodName)
        {
            try
            {
                JObject rootObject = new JObject();
                JArray methodReturn = new JArray();
                JObject retValue = new JObject();
                retValue[JalriDexConstants.METHOD_RETURN_TYPE] = JalriDexConstants.METHOD_RETURN_TYPE_VOID;
                retValue[JalriDexConstants.METHOD_RETURN_VALUE] = JalriDexConstants.METHOD_RETURN_TYPE_VOID;
                methodReturn.Add(retValue);
                rootObject[JalriDexConstants.METHOD_NAME] = methodName;
                rootObject[JalriDexConstants.METHOD_RETURN] = methodReturn;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send the result
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendVoidResponseFromMethodCall()", e);
            }
        }

        /// <summary>
        /// Maps a bool to the protocol's own true and false strings, used in boolean return values.
        /// </summary>
        private string GetBooleanString(bool b)
        {
            return b ? JalriDexConstants.PRIMATIVE_TYPE_BOOLEAN_TRUE : JalriDexConstants.PRIMATIVE_TYPE_BOOLEAN_FALSE;
        }

        /// <summary>
        /// Builds the sender description attached to every outbound message. Fields come from the
        /// engine's device, except the address, which getMyIpAddress looks up again on each call.
        /// If anything throws, for example when the engine has no device, the error is logged and
        /// null is returned.
        /// </summary>
        private JObject GetMyDeviceAsJObject()
        {
            JObject deviceObject = null;

            try
            {
                //Create our Device JSON here so we can attach it to any outbound messages
                TaltalixPeerDevice me = getMyDevice();
                JObject jsonDevice = new JObject();
                jsonDevice[JalriDexConstants.DEVICE_KEY_IP_ADDRESS] = getMyIpAddress();
                jsonDevice[JalriDexConstants.DEVICE_KEY_MANUFACTURE] = me.manufacture;
                jsonDevice[JalriDexConstants.DEVICE_KEY_MODEL] = me.model;
                jsonDevice[JalriDexConstants.DEVICE_KEY_IMEI] = me.imei;
                jsonDevice[JalriDexConstants.DEVICE_KEY_UUID] = me.uuid;
                jsonDevice[JalriDexConstants.DEVICE_KEY_OS] = me.os;
                jsonDevice[JalriDexConstants.DEVICE_KEY_OS_VERSION] = me.osVerison;
                jsonDevice[JalriDexConstants.DEVICE_KEY_APPLICATION_DOMAIN] = me.applicationDomain;
                jsonDevice[JalriDexConstants.DEVICE_KEY_ALLJOYN_SUPPORTED] = me.alljoynSupported;

                deviceObject = jsonDevice;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "GetMyDeviceAsJObject()", e);
            }

            return (deviceObject);
        }

        /// <summary>
        /// Counts peers recorded by start-picture-pairing requests, not devices found by discovery.
        /// </summary>
        public int ConnectedDeviceCount()
        {
            return (this.connectedDevices.Count);
        }

        public void SendKeepAlive()
        {
            try
            {
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SendFileConfirmation(JArray methodArguments)
        {
            try
            {
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendFileConfirmation()", e);
            }
        }

        public void SendDoesFileExist(string filePath, long fileLength)
        {
            try
            {
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendDoesFileExist()", e);
            }
        }

        /// <summary>
        /// Like the other request builders below, sets the method name, an arguments array and the
        /// sender description but no return array, so the peer's handler takes its request branch.
        /// This request carries no arguments; the peer cancels through its engine and sends a void
        /// acknowledgement.
        /// </summary>
        public void SendCancelTransfer()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_CANCEL_TRANSFER;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendCancelTransfer()", e);
            }
        }
        /// <summary>
        /// The enum is sent as its integer value under the integer type tag, and the peer reads it
        /// back with Value&lt;int&gt;.
        /// </summary>
        public void SendShowScreen(JalriDexConstants.EScreenNames screenId)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject argument = new JObject();
                argument[JalriDexConstants.METHOD_ARGUMENT_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_INTEGER;
                argument[JalriDexConstants.METHOD_ARGUMENT_VALUE] = (int)screenId;
                methodArguments.Add(argument);

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_SHOW_SCREEN;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendShowScreen()", e);
            }
        }

        /// <summary>
        /// Loads this device's definitions in sender mode and sends them as the first half of the
        /// handshake; the peer's reply lands in the reply branch of
        /// didReceiveExchangeClassDefinitions.
        /// </summary>
        public void SendClassDefinitions()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                // Loading has to come before the serialization on the next line, which reads the
                // same shared class-definitions singleton.
                TaltalixClassDefinitions.Instance.LoadLocalClassDefinitions(TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsSender);
                JObject localdefinitions = TaltalixClassDefinitions.Instance.supportedLocalDefinitionsToJSONObject();

                JObject argument = new JObject();
                argument[JalriDexConstants.METHOD_ARGUMENT_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_JSON_OBJECT;
                argument[JalriDexConstants.METHOD_ARGUMENT_VALUE] = localdefinitions;
                methodArguments.Add(argument);

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_EXCHANGE_CLASS_DEFINITIONS;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendClassDefinitions()", e);
            }
        }

        /// <summary>
        /// Sends a request with no arguments; the peer notifies its engine and sends back a void
        /// acknowledgement.
        /// </summary>
        public void SendTransferComplete()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_TRANSFER_COMPLETE;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendTransferComplete()", e);
            }
        }

        /// <summary>
        /// Sends one replication object. The peer reads the argument value as a JSON object holding
        /// a data type key, hands it to its engine, and echoes that type back; the echo ends here
        /// in dataJustSent.
        /// </summary>
        public override void SendObject(TaltalixReplicationObject replicationObject)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject argument = new JObject();
                argument[JalriDexConstants.METHOD_ARGUMENT_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_STRING;
                argument[JalriDexConstants.METHOD_ARGUMENT_VALUE] = replicationObject.ToJSON();
                methodArguments.Add(argument);

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_SEND_OBJECT;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendObject()", e);
            }
        }

        /// <summary>
        /// The progress setup is serialized into the single argument; once the peer's
        /// acknowledgement comes back, the engine's TransferManifestSent is called.
        /// </summary>
        public void SendTransferManifest(TaltalixProgressSetupList progressSetup)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject argument = new JObject();
                argument[JalriDexConstants.METHOD_ARGUMENT_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_JSON_OBJECT;
                argument[JalriDexConstants.METHOD_ARGUMENT_VALUE] = progressSetup.ToJSON();
                methodArguments.Add(argument);

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_TRANSFER_MANIFEST;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "sendTransferManifest()", e);
            }
        }

        /// <summary>
        /// Sends a request with no arguments; the peer only acknowledges it.
        /// </summary>
        public void SendCancelPicturePairing()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_CANCEL_PICTURE_PAIRING;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendCancelPicturePairing()", e);
            }
        }

        /// <summary>
        /// The selected index becomes the actual picture index in the peer's pairing manager.
        /// </summary>
        public void SendCompletePicturePairing(int selectedPictureIndex)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject argument = new JObject();
                argument[JalriDexConstants.METHOD_ARGUMENT_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_INTEGER;
                argument[JalriDexConstants.METHOD_ARGUMENT_VALUE] = selectedPictureIndex;
                methodArguments.Add(argument);

                rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_COMPLETE_PICTURE_PAIRING;
                rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                //Put my device information
                rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendCompletePicturePairing()", e);
            }
        }

        /// <summary>
        /// Initiator side of pairing. It runs on a thread-pool task and returns at once, so
        /// failures are only logged and callers cannot wait for completion. The expected index and
        /// target device are read from the shared pairing manager when the task runs, so both must
        /// be set before calling. A connection to that device is opened before the data is sent.
        /// </summary>
        public void SendStartPicturePairing()
        {
            Task.Run(async () =>
            {
                try
                {
                    int pictureIndex = TaltalixPicturePairManager.Instance.expectedPictureIndex;

                    //Send START
                    //Construct the result
                    JObject rootObject = new JObject();
                    JArray methodArguments = new JArray();

                    //Add the parameter
                    JObject argument = new JObject();
                    argument[JalriDexConstants.METHOD_ARGUMENT_TYPE] = JalriDexConstants.METHOD_ARGUMENT_PRIMATIVE_TYPE_INTEGER;
                    argument[JalriDexConstants.METHOD_ARGUMENT_VALUE] = pictureIndex;
                    methodArguments.Add(argument);

                    rootObject[JalriDexConstants.METHOD_NAME] = JalriDexConstants.METHOD_NAME_START_PICTURE_PAIRING;
                    rootObject[JalriDexConstants.METHOD_ARGUMENTS] = methodArguments;

                    //Put my device information
                    rootObject[JalriDexConstants.METHOD_SENDER] = this.GetMyDeviceAsJObject();

                    //Open a socket
                    await this.transactionServer.OpenConnection(TaltalixPicturePairManager.Instance.targetPeerDevice);

                    //Send data
                    this.transactionServer.SendData(rootObject);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "SendStartPicturePairing()", e);
                }
            });
        }

        /// <summary>
        /// Records a device reported by discovery and tells the listener whether it is new or
        /// already known. The engine's own device is dropped here, so this machine never lists
        /// itself.
        /// </summary>
        internal void DeviceUpdate(TaltalixPeerDevice peerDevice)
        {
            //Ignore ourself
            if (peerDevice.Equals(replicationEngine.getMyDevice()))
            {
                Debug.WriteLine("Ignoring our own message");
                return;
            }

            EDeviceDiscoveryDeviceType deviceDiscoveryChange = EDeviceDiscoveryDeviceType.eDeviceDiscoveryChangeTypeUnknown;

            //We need to see if this device is a duplicate of an existing one.
            if (discoveredDevices.Contains(peerDevice))
            {
                //Mark it as update
                deviceDiscoveryChange = EDeviceDiscoveryDeviceType.eDeviceDiscoveryChangeTypeUpdate;
            }
            else
            {
                // A device seen for the first time is appended. A repeat leaves the existing entry
                // in place and only reports an update, so that entry's fields are not refreshed in
                // the list.
                discoveredDevices.Add(peerDevice);
                deviceDiscoveryChange = EDeviceDiscoveryDeviceType.eDeviceDiscoveryChangeTypeAdvertisedAdded;
            }

            //Notify
            if (this.discoveryListener != null)
            {
                // The listener is notified of both new and repeated devices.
                discoveryListener.deviceDiscoveryUpdate(peerDevice, deviceDiscoveryChange);
            }
        }


        /// <summary>
        /// Replaces any earlier listener; passing null turns notifications off.
        /// </summary>
        internal void SetDiscoverabilityListener(TaltalixDeviceDiscoveryListener listener)
        {
            this.discoveryListener = listener;
        }

        /// <summary>
        /// Stops only the broadcast server; the transaction server keeps running.
        /// </summary>
        internal void StopBroadcasting()
        {
            this.broadcastServer.Stop();
        }


        /// <summary>
        /// Shuts down the transaction server before the broadcast server, then empties both device
        /// lists. ConnectedDeviceCount then reads zero, and any later DeviceUpdate reports each
        /// device as newly added.
        /// </summary>
        internal void ShutDown()
        {
            System.Diagnostics.Debug.WriteLine(TAG + ": Shutting down.");

            this.transactionServer.ShutDown();
            this.broadcastServer.ShutDown();
            this.discoveredDevices.Clear();
            this.connectedDevices.Clear();
        }

        /// <summary>
        /// Delegates to the transaction server and leaves both device lists as they are.
        /// </summary>
        internal void DisconnectFromDevice()
        {
            this.transactionServer.DisconnectFromDevice();
        }

        /// <summary>
        /// Reports the closed connection to the listener as a group-left change with no device;
        /// both device lists stay unchanged.
        /// </summary>
        public void SocketClosed()
        {
            if (this.discoveryListener != null)
            {
                discoveryListener.deviceDiscoveryUpdate(null, EDeviceDiscoveryDeviceType.eDeviceDiscoveryChangeTypeGroupLeft);
            }
        }
    }
}
