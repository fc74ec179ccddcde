// Stand-in for the outside in-place-edit list view control "ListViewEx", which no registry serves.
// A click (or a double click with DoubleClickActivation) on a cell raises SubItemClicked; the
// handler calls StartEditing, which lays the editor control over the cell and focuses it. Enter or
// the editor losing focus ends the edit, Escape cancels it, and either raises SubItemEndEditing
// with the editor's text. The handler owns the cell text afterwards.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ListViewEx
{
    public class SubItemEventArgs : EventArgs
    {
        public SubItemEventArgs(ListViewItem item, int subItem, bool doubleClick)
        {
            Item = item;
            SubItem = subItem;
        }

        public ListViewItem Item { get; }
        public int SubItem { get; }
    }

    public class SubItemEndEditingEventArgs : SubItemEventArgs
    {
        public SubItemEndEditingEventArgs(ListViewItem item, int subItem, object value, bool cancel, bool accepted, Control c)
            : base(item, subItem, false)
        {
            this.value = value;
            DisplayText = value?.ToString();
            Cancel = cancel;
            C = c;
        }

        public object value { get; }
        public string DisplayText { get; set; }
        public bool Cancel { get; set; }
        public Control C { get; }
    }

    public class ListViewEx : ListView
    {
        private Control editor;
        private ListViewItem editItem;
        private int editSubItem;

        public event EventHandler<SubItemEventArgs> SubItemClicked;
        public event EventHandler<SubItemEndEditingEventArgs> SubItemEndEditing;

        public bool DoubleClickActivation { get; set; }
        public bool IsEditing { get; set; }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!DoubleClickActivation && e.Button == MouseButtons.Left) RaiseSubItemClicked(e.Location, false);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (DoubleClickActivation && e.Button == MouseButtons.Left) RaiseSubItemClicked(e.Location, true);
        }

        private void RaiseSubItemClicked(Point p, bool doubleClick)
        {
            ListViewItem item = GetItemAt(p.X, p.Y);
            if (item == null) return;
            int column = -1;
            for (int i = 0; i < Columns.Count; i++)
            {
                if (SubItemBounds(item, i).Contains(p.X, item.Bounds.Y)) column = i;
            }
            SubItemClicked?.Invoke(this, new SubItemEventArgs(item, column, doubleClick));
        }

        /// <summary>
        /// A cell's bounds in list coordinates: the widths of the columns shown before it, in
        /// display order, from the row's left edge.
        /// </summary>
        private Rectangle SubItemBounds(ListViewItem item, int column)
        {
            int x = item.Bounds.Left + Columns.Cast<ColumnHeader>().Where(c => c.DisplayIndex < Columns[column].DisplayIndex).Sum(c => c.Width);
            return new Rectangle(x, item.Bounds.Top, Columns[column].Width, item.Bounds.Height);
        }

        public void StartEditing(Control c, ListViewItem item, int subItem)
        {
            if (IsEditing) EndEditing(true);
            if (item == null || subItem < 0 || subItem >= Columns.Count) return;

            EnsureVisible(item.Index);
            Rectangle bounds = SubItemBounds(item, subItem);
            c.Parent = c.Parent ?? this;
            c.Bounds = c.Parent == this ? bounds : c.Parent.RectangleToClient(RectangleToScreen(bounds));
            c.Text = item.SubItems.Count > subItem ? item.SubItems[subItem].Text : "";
            c.Visible = true;
            c.BringToFront();
            c.Focus();

            editor = c;
            editItem = item;
            editSubItem = subItem;
            IsEditing = true;
            c.Leave += Editor_Leave;
            c.KeyDown += Editor_KeyDown;
        }

        private void Editor_Leave(object sender, EventArgs e)
        {
            EndEditing(true);
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape)
            {
                e.Handled = e.SuppressKeyPress = true;
                EndEditing(e.KeyCode == Keys.Return);
            }
        }

        /// <summary>
        /// Hides the editor and raises SubItemEndEditing with its text; not accepting raises it
        /// cancelled.
        /// </summary>
        public void EndEditing(bool acceptChanges)
        {
            if (editor == null) return;
            Control c = editor;
            editor = null;
            IsEditing = false;
            c.Leave -= Editor_Leave;
            c.KeyDown -= Editor_KeyDown;

            var args = new SubItemEndEditingEventArgs(editItem, editSubItem, c.Text, !acceptChanges, acceptChanges, c);
            c.Visible = false;
            SubItemEndEditing?.Invoke(this, args);
            Focus();
        }
    }
}
