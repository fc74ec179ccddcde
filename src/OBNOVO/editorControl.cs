/*
 * Base type for items drawn in the editor, holding a module, a parent link, a position, a size and
 * a selection flag. Subclasses override drawing, hit testing, refresh and mouse handling.
 */
using System;
using System.Drawing;

namespace OBNOVO
{
    public class editorControl
    {
        public Module Module { get; set; }

        public virtual editorControl Parent { get; set; }

        public virtual Point Location { get; set; }

        public virtual Size Size { get; set; }

        public virtual buttonResizer Resizer { get; set; }

        internal bool _IsSelected = false;
        public virtual bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // SelectionChanged is raised only when the value actually changes, so assigning
                // the current value again fires nothing.
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public virtual event EventHandler SelectionChanged;

        public virtual Image Draw()
        {
            return null;
        }

        public virtual void Refresh()
        {
            // Refresh walks up the parent chain until an override, such as the viewer's, does the
            // real repaint. A control with no parent does nothing.
            if(Parent!=null)
                Parent.Refresh();
        }

        public virtual bool IsHit(Point point)
        {
            // Edges count as hits: with Location (10,10) and Size (5,5), every point from 10 to 15
            // on both axes returns true.
            if (point.X < Location.X || point.Y < Location.Y)
                return false;
            if (point.X > Location.X + Size.Width || point.Y > Location.Y + Size.Height)
                return false;
            return true;
        }

        public virtual void MouseMove(Point point)
        {
            
        }

        public virtual void MouseDown(Point point)
        {
            
        }

        public virtual void MouseUp(Point point)
        {
            
        }

    }
}
