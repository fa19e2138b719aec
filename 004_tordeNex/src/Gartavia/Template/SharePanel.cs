using System.Windows.Forms;

namespace Gartavia.Template
{
    /// <summary>
    /// A panel that a host window shows under its titles and asks before it closes.
    /// </summary>
    public class SharePanel : UserControl
    {
        /// <summary>
        /// True when the panel may close.
        /// </summary>
        public virtual bool CloseBox()
        {
            return true;
        }

        public virtual string Tittle
        {
            get { return Text; }
        }

        public virtual string ShortTittle
        {
            get { return Text; }
        }
    }
}
