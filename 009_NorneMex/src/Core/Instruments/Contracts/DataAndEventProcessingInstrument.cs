using NorneMex.Core.Instruments.Accessories;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// A data processing instrument that also takes the event bundles an explorer reads from a
    /// file, through its trigger in port.
    /// </summary>
    public abstract class DataAndEventProcessingInstrument : DataProcessingInstrument
    {
        public void OnEvtExplorerEventDataFromFile(EventBundlesFromFileEventArgs args)
        {
            HandleExplorerEventDataFromFile(args);
        }

        protected abstract void HandleExplorerEventDataFromFile(EventBundlesFromFileEventArgs args);
    }
}
