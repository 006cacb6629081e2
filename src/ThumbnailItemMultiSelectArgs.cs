/*
 * Carries a start and end index for multi-selection, both plain settable fields with no range or
 * ordering check, so start may exceed end.
 */
using System.Windows.Forms;

namespace WeldaVia
{
    public class ThumbnailItemMultiSelectArgs
    {
        int startIndex;
        int endIndex;

        public ThumbnailItemMultiSelectArgs( int startIndex, int endIndex )
        {
            this.startIndex = startIndex;
            this.endIndex = endIndex;
        }

        public int StartIndex
        {
            get { return startIndex; }
            set { startIndex = value; }
        }

        public int EndIndex
        {
            get { return endIndex; }
            set { endIndex = value; }
        }

    };
}
