/*
 * Carries the serial devices added and removed in a port-list change. It also adds a
 * FirstOrDefault to a ListBox's non-generic item collection, which returns the first item matching
 * the predicate, or null when none matches or the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GALLATRO.UserControls
{
    public class PortsChangedEventArgs : EventArgs
    {
        public IEnumerable<COMDevice> Added { get; private set; }
        public IEnumerable<COMDevice> Removed { get; private set; }
        public PortsChangedEventArgs(IEnumerable<COMDevice> Added, IEnumerable<COMDevice> Removed)
        {
            this.Added = Added;
            this.Removed = Removed;
        }
    }
    public static class connectionUserControlExtensions
    {
        public static object FirstOrDefault(this ListBox.ObjectCollection data, Predicate<object> pred)
        {
            foreach (var item in data)
            {
                if (pred(item))
                    return item;
            }
            return null;
        }
    }
}
