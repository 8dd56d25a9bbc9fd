/*
 * Delegate type for insert events that carry their data in InsertEventArgs.
 */
namespace Seagull.Forms.Controls
{
    public delegate void InsertEventHandler(object sender, InsertEventArgs e);
}
