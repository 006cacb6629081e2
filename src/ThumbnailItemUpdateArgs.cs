/*
 * Event data sent with each IThumbnailItem event: an item index, an UpdateType telling what
 * happened, and the source control as an Object. The constructor never sets Item, so it stays null
 * until assigned.
 */
using System;
using System.Windows.Forms;

namespace WeldaVia
{
    public class ThumbnailItemUpdateArgs
    {
        public enum UpdateType
        {
            Select,
            NonSelect,
            SelectClear,
            EnterKey,
            SpaceKey
        };
        private int index;
        private UpdateType type;
        private IThumbnailItem item;
        private Object control;

        public ThumbnailItemUpdateArgs(int idx, UpdateType tp, Object ctrl)
        {
            index = idx;
            type = tp;
            control = ctrl;
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public UpdateType Type
        {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        /// Control has only a getter, so it is fixed at construction.
        /// </summary>
        public Object Control
        {
            get { return control; }
        }

        public IThumbnailItem Item
        {
            set { item = value; }
            get { return item; }
        }
    }
}
