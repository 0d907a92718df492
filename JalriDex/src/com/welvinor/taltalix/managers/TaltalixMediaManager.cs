/*
 * Empty abstract layer between TaltalixDataManager and media managers such as the audio manager.
 */
namespace com.welvinor.taltalix.managers
{
    public abstract class TaltalixMediaManager : TaltalixDataManager
    {
    }
}
