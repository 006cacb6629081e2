/*
 * Carries one thumbnail-item event. The constructor fixes the operation kind, the item's index and
 * the control that raised it. The affected IThumbnailItem is attached afterwards through Item.
 */
using System;

namespace CustomControl
{
    public class ThumbnailItemUpdateArgs
    {
        /// <summary>
        /// 操作の種類を表す列挙型です。
        /// </summary>
        public enum UpdateType : int
        {
            /// <summary>
            /// Select is pinned to 0, so the rest take 1 through 9 in declaration order, ending
            /// with Focus at 9. Inserting a member renumbers those after it.
            /// </summary>
            Select = 0,
            NonSelect,
            SelectClear,
            EnterKey,
            SpaceKey,
            DeleteKey,
            SelectAll,
            RightButtonClick,
            DoubleClick,
            Focus
        }

        int index;
        UpdateType type;
        /// <summary>
        /// The constructor does not set this, so it stays null until Item is assigned.
        /// </summary>
        IThumbnailItem item;
        Object control;

        /// <summary>
        /// ThumbnailItemUpdateArgsのコンストラクタです。
        /// </summary>
        /// <param name="idx">IThumbnailItemオブジェクトのIndex</param>
        /// <param name="tp">操作の種類</param>
        /// <param name="ctrl">イベントを通知したコントロールのオブジェクト</param>
        public ThumbnailItemUpdateArgs(int idx, UpdateType tp, object ctrl)
        {
            index = idx;
            type = tp;
            control = ctrl;
        }

        /// <summary>
        /// IThumbnailItemオブジェクトのIndexです。
        /// </summary>
        public int Index
        {
            // Index stays writable after construction, unlike Type and Control.
            set { index = value; }
            get { return index; }
        }

        /// <summary>
        /// 操作の種類を取得します。
        /// </summary>
        public UpdateType Type
        {
            get { return type; }
        }

        /// <summary>
        /// イベントを通知したコントロールのオブジェクトを取得します。
        /// </summary>
        public Object Control
        {
            get { return control; }
        }

        /// <summary>
        /// 操作が行われたIThumbnailItemオブジェクトを取得または設定します。
        /// </summary>
        public IThumbnailItem Item
        {
            set { item = value; }
            get { return item; }
        }
    }
}
