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
    public class TaltalixDiscoveryService : TaltalixBaseNetworkService
    {
        private static string TAG = "TaltalixDiscoveryService";
        private TransactionServer transactionServer;
        private BroadcastServer broadcastServer;
        private List<TaltalixPeerDevice> discoveredDevices;
        private List<TaltalixPeerDevice> connectedDevices;
        private string myIPAddress;
        private TaltalixDeviceDiscoveryListener discoveryListener;

        public TaltalixDiscoveryService(TaltalixReplicationEngine replicationEngine)
            : base(replicationEngine)
        {
            this.transactionServer = new TransactionServer(this);
            this.broadcastServer = new BroadcastServer(this);
            this.discoveredDevices = new List<TaltalixPeerDevice>();
            this.connectedDevices = new List<TaltalixPeerDevice>();
        }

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

        internal List<TaltalixPeerDevice> GetAvailableDevices()
        {
            return this.discoveredDevices;
        }

        public string getMyIpAddress()
        {
            string returnVal = "0.0.0.0";
            List<string> names = new List<string>();

            var hostNames = NetworkInformation.GetHostNames();
            foreach (var item in hostNames)
            {
                if (item.IPInformation != null &&
                  (item.IPInformation.NetworkAdapter.IanaInterfaceType == 71 /* Wi-Fi */ ||
                   item.IPInformation.NetworkAdapter.IanaInterfaceType == 6  /* Ethernet */))
                {
                    string displayName = item.DisplayName;
                    names.Add(displayName);
                }
            }

            if (names.Count < 1)
            {
                return null;
            }
            else if (names.Count == 1)
            {
                returnVal = names[0];
            }
            else
            {
                returnVal = names[names.Count - 1];
            }

            return returnVal;
        }

        public TaltalixPeerDevice getMyDevice()
        {
            return this.replicationEngine.getMyDevice();
        }

        public void handleDataReceived(string jsonString)
        {
            try
            {

                if (null == jsonString || jsonString.Length == 0)
                    return;

                //Parse the inbound message
                JObject rootObject = JObject.Parse(jsonString);
                string methodName = rootObject.Value<string>("methodName");
                JArray methodReturn = rootObject.Value<JArray>("methodReturn");
                JArray methodArguments = rootObject.Value<JArray>("methodArguments");
                JObject device = rootObject.Value<JObject>("fromDevice");

                if (methodName.Equals("startPicturePairing"))
                {
                    this.didReceiveStartPicturePairing(methodArguments, device, methodReturn);
                }
                else if (methodName.Equals("completePicturePairing"))
                {
                    this.didReceiveCompletePicturePairing(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("cancelPicturePairing"))
                {
                    this.didReceiveCancelPicturePairing(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("transferManifest"))
                {
                    this.didReceiveTransferManifest(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("sendObject"))
                {
                    this.didReceiveObject(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("endTransfer"))
                {
                    this.didReceiveTransferComplete(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("exchangeClassDefinitions"))
                {
                    this.didReceiveExchangeClassDefinitions(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("ShowScreen"))
                {
                    this.didReceiveShowScreen(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("cancelTransfer"))
                {
                    this.didReceiveCancelTransfer(methodArguments, device, methodReturn);
                }

                else if (methodName.Equals("DoesFileExist"))
                {
                    this.didReceiveDoesFileExist(methodArguments, device, methodReturn);
                }
                else if (methodName.Equals("FileReceived"))
                {
                    this.didReceiveFileConfirmation(methodArguments, device, methodReturn);
                }
                else if (methodName.Equals("keepAlive"))
                {
                    this.didReceiveKeepAlive(methodArguments, device, methodReturn);
                }

            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "handleDataReceived()", e);
            }
        }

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
                    SendVoidResponseFromMethodCall("keepAlive");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveKeepAlive()", e);
                }
            }
        }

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
                    filepath = token.Value<string>("methodArgumentValue");

                    token = token.Next;
                    filelength = token.Value<long>("methodArgumentValue");

                    //Notify the caller
                    this.replicationEngine.didReceiveFileReceived(filepath, filelength);

                    SendVoidResponseFromMethodCall("FileReceived");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveFileConfirmation()", e);
                }
            }
        }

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
                    filepath = token.Value<string>("methodArgumentValue");

                    token = token.Next;
                    filelength = token.Value<long>("methodArgumentValue");

                    //Notify the caller
                    bool doesFileExist =
                    this.replicationEngine.didReceiveDoesFileExist(filepath, filelength);

                    //Construct the result
                    JObject rootObject = new JObject();
                    JArray methodReturn = new JArray();
                    JObject retValue = new JObject();
                    retValue["methodReturnType"] = "BOOLEAN";
                    retValue["methodReturnValue"] = GetBooleanString(doesFileExist);
                    methodReturn.Add(retValue);
                    rootObject["methodName"] = "DoesFileExist";
                    rootObject["methodReturn"] = methodReturn;

                    //Put my device information
                    rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                    //Send the result
                    this.transactionServer.SendData(rootObject);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveDoesFileExist()", e);
                }
            }
        }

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
                    SendVoidResponseFromMethodCall("cancelTransfer");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveCancelTransfer()", e);
                }
            }
        }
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
                    screenId = token.Value<int>("methodArgumentValue"); ;

                    //Notify the caller
                    this.replicationEngine.didReceiveShowScreen(screenId);

                    //Notify the originator that we have completed the method and we are done
                    SendVoidResponseFromMethodCall("ShowScreen");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveShowScreen()", e);
                }
            }
        }

        private void didReceiveExchangeClassDefinitions(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null == methodReturnValues)
            {
                try
                {
                    //Extract the entire argument list
                    JObject object1 = null;
                    JObject object2 = null;

                    //Get the object associated with this argument
                    JToken token = methodArguments.First;
                    object1 = token.Value<JObject>("methodArgumentValue");

                    //Let the service know that we received the object
                    object2 = this.replicationEngine.didReceiveExchangeClassDefinitions(object1, TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsReceiver);

                    JObject rootObject = new JObject();
                    JArray methodReturn = new JArray();
                    JObject retValue = new JObject();
                    retValue["methodReturnType"] = "STRING";
                    retValue["methodReturnValue"] = object2;
                    methodReturn.Add(retValue);
                    rootObject["methodName"] = "exchangeClassDefinitions";
                    rootObject["methodReturn"] = methodReturn;

                    //Put my device information
                    rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                    //Send the result
                    this.transactionServer.SendData(rootObject);
                    Task task = Task.Run(async () =>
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
                JObject object1 = null;
                JToken token = methodReturnValues.First;
                object1 = token.Value<JObject>("methodReturnValue");

                //Let the service know that we received the object
                this.replicationEngine.didReceiveExchangeClassDefinitions(object1, TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsSender);

            }
        }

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

                    SendVoidResponseFromMethodCall("endTransfer");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveTransferComplete()", e);
                }
            }
        }

        private void didReceiveObject(JArray methodArguments, JObject sender, JArray methodReturnValues)
        {
            if (null != methodReturnValues)
            {
                JToken token = methodReturnValues.First;
                JObject replicationObjectHeader = token.Value<JObject>("methodReturnValue");
                int taltalixDataType = replicationObjectHeader.Value<int>("data.type");

                //Notify the caller
                this.replicationEngine.dataJustSent(taltalixDataType);
            }
            else
            {
                try
                {
                    //Extract and convert the json object so we can figure out what type it is.
                    JToken token = methodArguments.First;
                    JObject theObject = token.Value<JObject>("methodArgumentValue");

                    //Let the service know that we received the object
                    this.replicationEngine.receivedJSONMessage(theObject);

                    JObject rootObject = new JObject();
                    JArray methodReturn = new JArray();
                    JObject retValue = new JObject();
                    retValue["methodReturnType"] = "JSON_OBJECT";
                    JObject retObject = new JObject();
                    retObject["data.type"] = theObject.Value<int>("data.type");

                    retValue["methodReturnValue"] = retObject;
                    methodReturn.Add(retValue);
                    rootObject["methodName"] = "sendObject";
                    rootObject["methodReturn"] = methodReturn;

                    //Put my device information
                    rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                    //Send the result
                    this.transactionServer.SendData(rootObject);
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveObject()", e);
                }
            }
        }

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
                    JObject object1 = token.Value<JObject>("methodArgumentValue");

                    //Let the service know that we received the object
                    this.replicationEngine.didReceivePrepareToReceive(object1);

                    //Notify the originator that we have completed the method and we are done
                    SendVoidResponseFromMethodCall("transferManifest");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveTransferManifest()", e);
                }
            }
        }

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
                    this.SendVoidResponseFromMethodCall("cancelPicturePairing");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveCancelPicturePairing()", e);
                }
            }
        }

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
                    intValue = token.Value<int>("methodArgumentValue");

                    TaltalixPicturePairManager pairManager = TaltalixPicturePairManager.Instance;
                    pairManager.actualPictureIndex = (int)intValue;

                    //Notify the caller
                    this.replicationEngine.receivedCompletePicturePairing();

                    //Notify the caller that the requester has completed the call
                    this.SendVoidResponseFromMethodCall("completePicturePairing");
                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveCompletePicturePairing()", e);
                }
            }
        }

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
                    expectedPictureIndex = token.Value<int>("methodArgumentValue");

                    //Now extract the device information
                    if (null != sender)
                    {
                        peerDevice = new TaltalixPeerDevice();
                        peerDevice.ipAddress = sender.Value<string>("ipAddress");
                        peerDevice.manufacture = sender.Value<string>("manufacture");
                        peerDevice.model = sender.Value<string>("model");
                        peerDevice.uuid = sender.Value<string>("uuid");

                        deviceGroupName = peerDevice.getGroupName();
                        deviceDeviceID = peerDevice.uuid;
                    }

                    //Create a pairing manager - may already exist but still good to call to make sure
                    TaltalixPicturePairManager pairManager = TaltalixPicturePairManager.Instance;

                    pairManager.peerAdvertisedName = deviceGroupName;
                    pairManager.expectedPictureIndex = (int)expectedPictureIndex;
                    pairManager.targetDeviceID = deviceDeviceID;
                    pairManager.targetPeerDevice = peerDevice;

                    //Notify to show the picture
                    this.replicationEngine.showPicturePairing();

                    //Add to list of connected devices
                    if (!this.connectedDevices.Contains(peerDevice))
                        this.connectedDevices.Add(peerDevice);

                    //Notify the originator that we have completed the method and we are done
                    this.SendVoidResponseFromMethodCall("startPicturePairing");

                    //Stop Broadcasting
                    broadcastServer.Stop();

                }
                catch (Exception e)
                {
                    TaltalixLog.LogException(TAG, "didReceiveStartPicturePairing()", e);
                }
            }
        }

        private void SendVoidResponseFromMethodCall(string methodName)
        {
            try
            {
                JObject rootObject = new JObject();
                JArray methodReturn = new JArray();
                JObject retValue = new JObject();
                retValue["methodReturnType"] = "VOID";
                retValue["methodReturnValue"] = "VOID";
                methodReturn.Add(retValue);
                rootObject["methodName"] = methodName;
                rootObject["methodReturn"] = methodReturn;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send the result
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendVoidResponseFromMethodCall()", e);
            }
        }

        private string GetBooleanString(bool b)
        {
            string booleanValue = ((b == true) ? "TRUE" : "FALSE");

            return booleanValue;
        }

        private JObject GetMyDeviceAsJObject()
        {
            JObject deviceObject = null;

            try
            {
                //Create our Device JSON here so we can attach it to any outbound messages
                TaltalixPeerDevice me = getMyDevice();
                JObject jsonDevice = new JObject();
                jsonDevice["ipAddress"] = getMyIpAddress();
                jsonDevice["manufacture"] = me.manufacture;
                jsonDevice["model"] = me.model;
                jsonDevice["deviceID"] = me.imei;
                jsonDevice["uuid"] = me.uuid;
                jsonDevice["os"] = me.os;
                jsonDevice["os.version"] = me.osVerison;
                jsonDevice["appplicationDomain"] = me.applicationDomain;
                jsonDevice["AllJoynSupported"] = me.alljoynSupported;

                deviceObject = jsonDevice;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "GetMyDeviceAsJObject()", e);
            }

            return (deviceObject);
        }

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

        public void SendCancelTransfer()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                rootObject["methodName"] = "cancelTransfer";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendCancelTransfer()", e);
            }
        }
        public void SendShowScreen(JalriDexConstants.EScreenNames screenId)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject scrString = new JObject();
                scrString["methodArgumentType"] = "INTEGER";
                scrString["methodArgumentValue"] = (int)screenId;
                methodArguments.Add(scrString);

                rootObject["methodName"] = "ShowScreen";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendShowScreen()", e);
            }
        }

        public void SendClassDefinitions()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                TaltalixClassDefinitions.Instance.LoadLocalClassDefinitions(TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsSender);
                JObject localdefinitions = TaltalixClassDefinitions.Instance.supportedLocalDefinitionsToJSONObject();

                JObject scrJson = new JObject();
                scrJson["methodArgumentType"] = "JSON_OBJECT";
                scrJson["methodArgumentValue"] = localdefinitions;
                methodArguments.Add(scrJson);

                rootObject["methodName"] = "exchangeClassDefinitions";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendClassDefinitions()", e);
            }
        }

        public void SendTransferComplete()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                rootObject["methodName"] = "endTransfer";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendTransferComplete()", e);
            }
        }

        public override void SendObject(TaltalixReplicationObject replicationObject)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject scrJson = new JObject();
                scrJson["methodArgumentType"] = "STRING";
                scrJson["methodArgumentValue"] = replicationObject.ToJSON();
                methodArguments.Add(scrJson);

                rootObject["methodName"] = "sendObject";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendObject()", e);
            }
        }

        public void SendTransferManifest(TaltalixProgressSetupList progressSetup)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject messageObject = new JObject();
                messageObject["methodArgumentType"] = "JSON_OBJECT";
                messageObject["methodArgumentValue"] = progressSetup.ToJSON();
                methodArguments.Add(messageObject);

                rootObject["methodName"] = "transferManifest";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "sendTransferManifest()", e);
            }
        }

        public void SendCancelPicturePairing()
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                rootObject["methodName"] = "cancelPicturePairing";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendCancelPicturePairing()", e);
            }
        }

        public void SendCompletePicturePairing(int selectedPictureIndex)
        {
            try
            {
                //Construct the result
                JObject rootObject = new JObject();
                JArray methodArguments = new JArray();

                JObject scrString = new JObject();
                scrString["methodArgumentType"] = "INTEGER";
                scrString["methodArgumentValue"] = selectedPictureIndex;
                methodArguments.Add(scrString);

                rootObject["methodName"] = "completePicturePairing";
                rootObject["methodArguments"] = methodArguments;

                //Put my device information
                rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

                //Send data
                this.transactionServer.SendData(rootObject);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendCompletePicturePairing()", e);
            }
        }

        public void SendStartPicturePairing()
        {
            Task task = Task.Run(async () =>
            {
                try
                {
                    int pictureIndex = TaltalixPicturePairManager.Instance.expectedPictureIndex;

                    //Send START
                    //Construct the result
                    JObject rootObject = new JObject();
                    JArray methodArguments = new JArray();

                    //Add the parameter
                    JObject messageObject = new JObject();
                    messageObject["methodArgumentType"] = "INTEGER";
                    messageObject["methodArgumentValue"] = pictureIndex;
                    methodArguments.Add(messageObject);

                    rootObject["methodName"] = "startPicturePairing";
                    rootObject["methodArguments"] = methodArguments;

                    //Put my device information
                    rootObject["fromDevice"] = this.GetMyDeviceAsJObject();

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
                discoveredDevices.Add(peerDevice);
                deviceDiscoveryChange = EDeviceDiscoveryDeviceType.eDeviceDiscoveryChangeTypeAdvertisedAdded;
            }

            //Notify
            if (this.discoveryListener != null)
            {
                discoveryListener.deviceDiscoveryUpdate(peerDevice, deviceDiscoveryChange);
            }
        }


        internal void SetDiscoverabilityListener(TaltalixDeviceDiscoveryListener listener)
        {
            this.discoveryListener = listener;
        }

        internal void StopBroadcasting()
        {
            this.broadcastServer.Stop();
        }


        internal void ShutDown()
        {
            System.Diagnostics.Debug.WriteLine(TAG + ": Shutting down.");

            this.transactionServer.ShutDown();
            this.broadcastServer.ShutDown();
            this.discoveredDevices.Clear();
            this.connectedDevices.Clear();
        }

        internal void DisconnectFromDevice()
        {
            this.transactionServer.DisconnectFromDevice();
        }

        public void SocketClosed()
        {
            if (this.discoveryListener != null)
            {
                discoveryListener.deviceDiscoveryUpdate(null, EDeviceDiscoveryDeviceType.eDeviceDiscoveryChangeTypeGroupLeft);
            }
        }
    }
}
