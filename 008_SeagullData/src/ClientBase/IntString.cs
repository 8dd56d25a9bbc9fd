namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// The data type a file based provider gives a column of text values that hold whole numbers (read as Int32).
    /// </summary>
    public sealed class IntString
    {
        private readonly string _text;

        public IntString(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
