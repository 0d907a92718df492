/*
 * Picture-pairing callbacks: show the pictures to choose from, then act on a completed choice.
 */
namespace com.welvinor.taltalix.core.Interfaces
{
    public interface TaltalixPicturePairingListener
    {
        void ShowPicturePairing();
        void ReceivedCompletePicturePairing();
    }
}
