/*
 * Contract for a set of Error entries: check state and counts, index entries, log new ones, and
 * acknowledge, clear or reset them.
 */
namespace HMI.Errors
{
    public interface IErrorChannel
    {
        bool IsInError();
        Error LastError();

        int TotalErrorCount { get; }
        int ActiveErrorCount { get; }
        Error this[int i] { get; }

        void Clear(string clearMessage = null);
        void Reset();
        void AcknowledgeAll();
        void LogError(int errorCode, int severity = 0, string context = null);
    }
}
