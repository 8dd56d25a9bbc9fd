namespace Seagull.Drawing.ClipArt.Collections
{
    using System;

    public delegate void OnFinishEventHandler(object sender, OnFinishEventArgs e);

    /// <summary>
    /// A search has ended: the term and the error that ended it, if any.
    /// </summary>
    public class OnFinishEventArgs : EventArgs
    {
        private string _searchTerm;
        private Exception _exception;

        public OnFinishEventArgs(string searchTerm, Exception exception)
        {
            _searchTerm = searchTerm;
            _exception = exception;
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }
    }
}
