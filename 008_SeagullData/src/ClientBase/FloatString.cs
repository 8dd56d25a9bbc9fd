namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// The data type a file based provider gives a column of text values that hold decimal numbers (read as Single).
    /// </summary>
    public sealed class FloatString
    {
        private readonly string _text;

        public FloatString(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
