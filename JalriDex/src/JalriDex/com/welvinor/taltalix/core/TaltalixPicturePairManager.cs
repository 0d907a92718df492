/*
 * Keeps shared picture-pairing state: the actual and expected picture indexes, the peer's
 * advertised name, the target device id and the target peer. It also maps an index to one of three
 * picture paths. The replication engine reads actualPictureIndex from Instance when completing
 * pairing and sends that index to the connected device.
 */
using com.welvinor.taltalix.core.Objects;

namespace JalriDex.com.welvinor.taltalix.core
{
    public class TaltalixPicturePairManager
    {
        /// <summary>
        /// Created when the type is initialised; Instance always returns this one object.
        /// </summary>
        private static readonly TaltalixPicturePairManager instance =
            new TaltalixPicturePairManager();
        /// <summary>
        /// Read by the engine's CompletePicturePairing and sent as the chosen picture index.
        /// </summary>
        public int actualPictureIndex { get; set; }
        public int expectedPictureIndex { get; set; }
        public string peerAdvertisedName { get; set; }
        public string targetDeviceID { get; set; }

        public TaltalixPeerDevice targetPeerDevice { get; set; }

        public static TaltalixPicturePairManager Instance
        {
            get
            {
                return instance;
            }
        } // end Instance

        public TaltalixPicturePairManager()
        {
        }
        /// <summary>
        /// Turn a zero based index into the path of its pairing picture.
        /// </summary>
        public string getPicturePathForIndex(int selectedIndex)
        {
            string picturePath = "";
            // Index 0 gives the green picture, 1 the white and 2 the yellow. Any other value,
            // including a negative one, matches no case and returns the empty string.
            switch (selectedIndex)
            {
                case (0):
                    picturePath = "/Assets/images/picpair_green_big.png";
                    break;
                case (1):
                    picturePath = "/Assets/images/picpair_white_big.png";
                    break;
                case (2):
                    picturePath = "/Assets/images/picpair_yellow_big.png";
                    break;
            }
            return picturePath;
        }

    } // end TaltalixPicturePairManager
} // end namespace
