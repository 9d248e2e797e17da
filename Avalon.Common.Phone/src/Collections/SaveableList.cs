/*
 * A List<T> whose Save stores nothing itself; it raises Saved for subscribers, and does nothing
 * when no handler is attached.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Avalon.Common.Collections
{
    public class SaveableList<T> : List<T>
    {
        public event EventHandler Saved;

        public virtual void Save()
        {
            if (Saved != null)
            {
                Saved(this, new EventArgs());
            }
        }
    }
}
