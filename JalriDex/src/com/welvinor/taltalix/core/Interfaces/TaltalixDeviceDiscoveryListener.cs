using com.welvinor.taltalix.core.Objects;

namespace com.welvinor.taltalix.core.Interfaces
{
    /// <summary>
    /// Values passed as changeType to deviceDiscoveryUpdate.
    /// </summary>
    public enum EDeviceDiscoveryDeviceType
    {
        eDeviceDiscoveryChangeTypeUnknown,
        eDeviceDiscoveryChangeTypeAdvertisedAdded,
        eDeviceDiscoveryChangeTypeUpdate,
        eDeviceDiscoveryChangeTypeGroupLeft,
    };

    /// <summary>
    /// Told of each nearby device found or heard again, and of a connection that is lost (with no device).
    /// </summary>
    public interface TaltalixDeviceDiscoveryListener
    {
        void deviceDiscoveryUpdate(TaltalixPeerDevice device, EDeviceDiscoveryDeviceType changeType);
    }
}
