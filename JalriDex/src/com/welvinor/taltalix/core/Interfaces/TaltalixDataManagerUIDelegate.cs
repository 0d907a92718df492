/*
 * Callbacks through which a data manager reports counts read, transfer progress, completion and
 * cancellation to its UI; Program prints them and finishes the run.
 */
using com.welvinor.taltalix.managers;

namespace com.welvinor.taltalix.core.Interfaces
{
    public interface TaltalixDataManagerUIDelegate
    {
        void dataCountReadUpdate(int count, int classType, string label);
        void dataCountReadComplete(int count, int classType, string label);
        void dataCountUpdated(int count, int classType);
        void dataTransferComplete(int count, int classType, string label);
        void dataManagerWasCancelled(TaltalixDataManager manager);
    }
}
