/*
 * Plays one phone in a contact transfer from the console, driven by callbacks from the replication
 * engine. Main checks the argument and the network, then Start connects the shared client and
 * registers this object for discovery, picture pairing and replication events, and as the contact
 * manager's UI delegate. The sending side pairs with the first device it hears of by showing a
 * random picture, and a matching choice leads to class definitions, a manifest built from the
 * contact count, and the transfer. Main waits on exitCode, which a picture mismatch sets to 1 and
 * the Enter key after completion or cancellation sets to 0.
 */
using System;
using System.Threading.Tasks;
using BraneRia.Resources;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Interfaces;
using com.welvinor.taltalix.core.Objects;
using com.welvinor.taltalix.managers;
using JalriDex.com.welvinor.taltalix.core;
using JalriDex.com.welvinor.taltalix.core.Objects;

namespace BraneRia
{
    /// <summary>
    /// One phone's side of a transfer: `send` sends this phone's contacts to a nearby phone that runs `receive`.
    /// </summary>
    public class Program : TaltalixDeviceDiscoveryListener, TaltalixPicturePairingListener,
        TaltalixReplicationClientListener, TaltalixDataManagerUIDelegate
    {
        /// <summary>
        /// Fixed at construction from the argument; it picks which branch of each shared callback
        /// runs, as in didReceiveClassDefinitions and dataCountUpdated.
        /// </summary>
        private readonly bool sending;
        private readonly TaltalixReplicationClient client = TaltalixReplicationClient.Instance;
        private readonly TaltalixContactManager contactManager = new TaltalixContactManager();
        /// <summary>
        /// Several callbacks may try to finish the run; TrySetResult keeps the first result and
        /// ignores the rest.
        /// </summary>
        private readonly TaskCompletionSource<int> exitCode = new TaskCompletionSource<int>();
        /// <summary>
        /// Set on the first discovered device so later discovery updates do not start a second
        /// pairing; nothing here clears it.
        /// </summary>
        private bool pairing;

        private Program(bool sending)
        {
            this.sending = sending;
        }

        public static int Main(string[] args)
        {
            // Exit code 2 for anything but exactly one argument equal to send or receive; the test
            // is case-sensitive, so Send is refused.
            if (args.Length != 1 || (args[0] != "send" && args[0] != "receive"))
            {
                Console.Error.WriteLine("usage: BraneRia send|receive");
                return 2;
            }

            // Exit code 1 before the client is touched, when the phone reports no network.
            if (!TaltalixNetworkManager.isConnected)
            {
                Console.WriteLine(AppResources.NoWiFiDialogTitle);
                Console.WriteLine(AppResources.NoWiFiDialogMessage);
                return 1;
            }
            Console.WriteLine(AppResources.AppHeaderNetworkName + " " + TaltalixNetworkManager.WiFiNetworkName());

            Program phone = new Program(args[0] == "send");
            phone.Start();
            // Blocks Main until exitCode is set by a callback or by the task that ExitOnNextLine
            // starts.
            return phone.exitCode.Task.Result;
        }

        private void Start()
        {
            client.connect();
            Console.WriteLine(client.getMyDeviceDisplayName());
            client.SetDiscoverabilityListener(this);
            client.picturePairingListener = this;
            client.replicationClientListener = this;

            contactManager.uiDelegate = this;
            // The contact manager takes incoming transfer objects as a transfer listener and
            // reports back to this object through uiDelegate.
            client.addTransferListener(contactManager);

            Console.WriteLine(AppResources.BroadcastingPageText1);
            if (sending)
            {
                // Only the sender loads its contacts, whose count goes into the manifest; the task
                // is not awaited, so Start returns while it runs.
                contactManager.InitDataAsync();
            }
        }

        /// <summary>The Exit button: at the next line on standard input, shut down and exit 0.</summary>
        private void ExitOnNextLine()
        {
            Console.WriteLine(AppResources.ThankYouScreenButtonExit + " (Enter)");
            // The wait runs on its own task so the engine callback that called this returns at
            // once; ShutDown comes before the result, so Main returns only after the client is
            // shut down.
            Task.Run(delegate()
            {
                Console.ReadLine();
                client.ShutDown();
                exitCode.TrySetResult(0);
            });
        }

        public void deviceDiscoveryUpdate(TaltalixPeerDevice device, EDeviceDiscoveryDeviceType changeType)
        {
            // A null device means the connection is gone; pairing is left as it is.
            if (device == null)
            {
                Console.WriteLine(AppResources.ConnectionLostDialogTitle);
                return;
            }
            Console.WriteLine(AppResources.DeviceDiscoveryPageText1 + " " + device.DisplayName + " " + device.ipAddress);

            // Only the sender starts pairing, and only for the first device reported.
            if (sending && !pairing)
            {
                pairing = true;
                TaltalixPicturePairManager pairManager = TaltalixPicturePairManager.Instance;
                pairManager.targetPeerDevice = device;
                // Next(3) gives 0, 1 or 2, the same three indexes that ShowPicturePairing lists.
                pairManager.expectedPictureIndex = new Random().Next(3);
                Console.WriteLine(AppResources.PicturePairingScreenSenderTitle + ": " +
                    pairManager.getPicturePathForIndex(pairManager.expectedPictureIndex));
                client.StartPicturePairing();
            }
        }

        public void ShowPicturePairing()
        {
            TaltalixPicturePairManager pairManager = TaltalixPicturePairManager.Instance;
            Console.WriteLine(AppResources.PicturePairingScreenReceiverTitle);
            for (int index = 0; index < 3; index++)
            {
                Console.WriteLine(index + ": " + pairManager.getPicturePathForIndex(index));
            }

            // The engine answers the peer once this returns; the choice comes later, asked again until it is a number.
            Task.Run(delegate()
            {
                int choice = 0;
                string line;
                // Reads until a line parses as an integer, repeating the title after each bad
                // line; any integer passes, so 7 is taken as it is. A null line means standard
                // input has ended.
                while ((line = Console.ReadLine()) != null && !int.TryParse(line, out choice))
                {
                    Console.WriteLine(AppResources.PicturePairingScreenReceiverTitle);
                }
                // With input ended there is no choice, so the pairing is never completed from this
                // side.
                if (line != null)
                {
                    pairManager.actualPictureIndex = choice;
                    client.CompletePicturePairing();
                }
            });
        }

        public void ReceivedCompletePicturePairing()
        {
            TaltalixPicturePairManager pairManager = TaltalixPicturePairManager.Instance;
            // For example expected 2 and chosen 0: the mismatch is printed and the exit code set
            // to 1, with no ShutDown call.
            if (pairManager.actualPictureIndex != pairManager.expectedPictureIndex)
            {
                Console.WriteLine(AppResources.PicturePairingScreenMismatchTitle);
                exitCode.TrySetResult(1);
                return;
            }
            Console.WriteLine(AppResources.PicturePairingConfirmationScreenHeaderText2);
            client.SendClassDefinitions();
        }

        public void didReceiveClassDefinitions()
        {
            TaltalixClassDefinitions definitions = TaltalixClassDefinitions.Instance;
            // The receiving side only prints supported and unsupported classes, light and heavy,
            // and sends nothing from here.
            if (!sending)
            {
                Console.WriteLine(AppResources.ReceiverLightClassesScreenHeaderSupported);
                PrintTitles(definitions.supportDataClassesLightCount(), definitions.supportedLightDataClassDefinitionForIndex);
                PrintTitles(definitions.supportDataClassesHeavyCount(), definitions.supportedHeavyDataClassDefinitionForIndex);
                Console.WriteLine(AppResources.ReceiverLightClassesScreenHeaderUnsupported);
                PrintTitles(definitions.unsupportDataClassesLightCount(), definitions.unsupportedLightDataClassDefinitionForIndex);
                PrintTitles(definitions.unsupportDataClassesHeavyCount(), definitions.unsupportedHeavyDataClassDefinitionForIndex);
                return;
            }

            // The sender's manifest covers light classes only: supported ones are transferring,
            // unsupported ones skipped.
            TaltalixProgressSetupList manifest = new TaltalixProgressSetupList();
            int total = 0;
            for (int index = 0; index < definitions.supportDataClassesLightCount(); index++)
            {
                TaltalixClassDefinitionObject definition = definitions.supportedLightDataClassDefinitionForIndex(index);
                // Only the class matching the contact manager gets a count; with 40 contacts and
                // two supported light classes, one of them the contact type, the items are 40 and
                // 0 and the total is 40.
                int count = definition.DataType == contactManager.ClassType ? contactManager.Count : 0;
                manifest.AddTransferringItem(definition.Title, definition.DataType, count);
                total += count;
            }
            for (int index = 0; index < definitions.unsupportDataClassesLightCount(); index++)
            {
                TaltalixClassDefinitionObject definition = definitions.unsupportedLightDataClassDefinitionForIndex(index);
                // Skipped classes carry a count of 0 and add nothing to total.
                manifest.AddSkippedItem(definition.Title, definition.DataType, 0);
            }
            manifest.AddTotalCount(total);
            manifest.SetTransferType(TaltalixProgressSetupList.TRANSFER_TYPE_DATA_CLASSES_LIGHT);
            Console.WriteLine(AppResources.SenderLightClassesScreenTitle + " " + total);
            // Contacts start moving only once didReceiveTransferManifestSent is called.
            client.SendTransferManifest(manifest);
        }

        private static void PrintTitles(int count, Func<int, TaltalixClassDefinitionObject> definitionForIndex)
        {
            for (int index = 0; index < count; index++)
            {
                Console.WriteLine("  " + definitionForIndex(index).Title);
            }
        }

        public void didReceivePrepareToStartTransfer(TaltalixProgressSetupList transferSetup)
        {
            // Prints the manifest as set up: the total, each transferring item with its count, and
            // how many classes were skipped.
            Console.WriteLine(AppResources.ReceiverScreenProgressTitle + " " + transferSetup.getTotalCount());
            foreach (TaltalixProgressSetupItem item in transferSetup.getDataList())
            {
                Console.WriteLine("  " + item.GetDataName() + " " + item.GetDataCount());
            }
            Console.WriteLine(AppResources.ReceiverLightClassesScreenHeaderUnsupported + " " + transferSetup.getSkippedDataList().Length);
        }

        public void didReceiveTransferManifestSent()
        {
            Console.WriteLine(AppResources.SenderScreenProgressTitle);
            contactManager.StartTransfer();
        }

        public void didReceiveTransferComplete()
        {
            Console.WriteLine(AppResources.ThankYouScreenTitle);
            ExitOnNextLine();
        }

        public void didReceiveShowScreen(int screenId)
        {
            Console.WriteLine("ShowScreen " + screenId);
        }

        public void didReceiveCancelTransfer()
        {
            Console.WriteLine(AppResources.TransferInterruptedDialogTitle);
            ExitOnNextLine();
        }

        public void dataCountReadUpdate(int count, int classType, string label)
        {
            Console.WriteLine(AppResources.Reading + " " + label + " " + count);
        }

        public void dataCountReadComplete(int count, int classType, string label)
        {
            Console.WriteLine(label + " " + count);
        }

        public void dataCountUpdated(int count, int classType)
        {
            // One callback for both roles; sending chooses whether the line says sent or received.
            Console.WriteLine((sending ? AppResources.SenderScreenProgressSent : AppResources.ReceiverScreenProgressReceived) + " " + count);
        }

        public void dataTransferComplete(int count, int classType, string label)
        {
            // Tells the peer the transfer is complete before waiting for Enter here.
            client.SendTransferComplete();
            Console.WriteLine(AppResources.ThankYouScreenTitle);
            ExitOnNextLine();
        }

        public void dataManagerWasCancelled(TaltalixDataManager manager)
        {
            Console.WriteLine(AppResources.TransferInterruptedDialogTitle);
            ExitOnNextLine();
        }
    }
}
