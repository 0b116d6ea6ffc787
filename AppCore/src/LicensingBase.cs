using System.Text;

namespace AppCore
{
    /// <summary>
    /// Base of the preprocessed licensing template: Execute writes the page into the buffer.
    /// </summary>
    public abstract class LicensingBase
    {
        private readonly StringBuilder _buffer = new StringBuilder();

        public abstract void Execute();

        protected void WriteLiteral(string text)
        {
            _buffer.Append(text);
        }
    }
}
