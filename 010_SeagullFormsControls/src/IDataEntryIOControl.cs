/*
 * Contract for controls that can be connected and then disconnected again.
 */
namespace Seagull.Forms.Controls
{
    public interface IDataEntryIOControl
    {
        void Connect();
        void Disconnect();
    }
}
