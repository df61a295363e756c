using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace PelneTia.Controls.ControlProperty
{
    /// <summary>
    /// Holds the suppression flag of ObservableCollectionExt. A static field of the generic class
    /// would be a separate field for every T, so the flag written through
    /// ObservableCollectionExt&lt;object&gt; lives here and holds for all of them.
    /// </summary>
    internal static class CollectionChangedSuppression
    {
        private static readonly object sync = new object();
        private static bool suppress;
        private static readonly List<Action> pendingResets = new List<Action>();

        public static bool Suppress
        {
            get { return suppress; }
            set
            {
                List<Action> resets = null;
                lock (sync)
                {
                    suppress = value;
                    if (!suppress && pendingResets.Count > 0)
                    {
                        resets = new List<Action>(pendingResets);
                        pendingResets.Clear();
                    }
                }
                // Every collection changed while suppressed tells its listeners once that its
                // content is new.
                if (resets != null)
                {
                    foreach (Action reset in resets)
                        reset();
                }
            }
        }

        public static void AddPendingReset(Action reset)
        {
            lock (sync)
            {
                if (!pendingResets.Contains(reset))
                    pendingResets.Add(reset);
            }
        }
    }

    /// <summary>
    /// ObservableCollection whose change notifications can be held back for all instances at
    /// once (_SuppressCollectionChanged); a collection changed meanwhile raises one Reset when the
    /// flag is turned off.
    /// </summary>
    public class ObservableCollectionExt<T> : ObservableCollection<T>
    {
        private readonly Action raiseReset;

        public ObservableCollectionExt()
        {
            raiseReset = RaiseReset;
        }

        public ObservableCollectionExt(IEnumerable<T> collection)
            : base(collection)
        {
            raiseReset = RaiseReset;
        }

        public static bool _SuppressCollectionChanged
        {
            get { return CollectionChangedSuppression.Suppress; }
            set { CollectionChangedSuppression.Suppress = value; }
        }

        public void Remove(List<T> items)
        {
            foreach (T item in items)
            {
                base.Remove(item);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_SuppressCollectionChanged)
            {
                CollectionChangedSuppression.AddPendingReset(raiseReset);
                return;
            }
            base.OnCollectionChanged(e);
        }

        private void RaiseReset()
        {
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
