/*
 * Contract for controls that receive their list entries through SetItems.
 */
using System.Collections.Generic;

namespace Seagull.Forms.Controls
{
    public interface IDataEntryListControl
    {
        void SetItems(IEnumerable<DataEntryListItem> items);
    }
}
