/*
 * Declares a handler contract for streams derived from InfoStreamBase, covering opening,
 * processing items and closing.
 */
using Branelor.DataStream;

namespace TorvaDex.BranelorRawData
{
    public interface IBranelorStreamHandler<T> where T : InfoStreamBase
    {
        void ProcessItems();
        void OpenStream();
        void CloseStream();
    }
}
