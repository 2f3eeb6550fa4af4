/*
 * Cover-page settings for a scriptable reader; the empty constructor leaves both getter-only
 * properties at false and null, and the static constructor runs FillRef.
 */
using System.Drawing.Text;

using Utils;

namespace System.Readers
{
    public class OrderReader : Scriptable
    {
        static OrderReader()
        {
            global::Printer.Messages.BaseMessage.FillRef();
        }

        public override string Name { get; protected set; }

        public OrderReader()
        {
        }

        public bool PrintCoverPage { get; }
        public string CoverPageTemplate { get; }
    }
}
