// Stand-in for Syncfusion's SfListView and DataSource (paid, not served here), written for Launchpad GALVADOR:
// headless, only the members the app uses plus TapItem/SwipeItem for the host and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.DataSource
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class DataSource
    {
        internal IEnumerable Source { get; set; }
        public Func<object, bool> Filter { get; set; }
        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();

        // The items shown: Source filtered and sorted.
        public IList<object> DisplayItems
        {
            get
            {
                var items = (Source ?? new object[0]).Cast<object>().Where(o => Filter == null || Filter(o)).OrderBy(o => 0);
                foreach (SortDescriptor d in SortDescriptors)
                {
                    Func<object, object> key = o => o?.GetType().GetProperty(d.PropertyName)?.GetValue(o);
                    items = d.Direction == ListSortDirection.Ascending ? items.ThenBy(key) : items.ThenByDescending(key);
                }
                return items.ToList();
            }
        }

        /// <summary>
        /// Empty here because DisplayItems applies Filter again on every read; Syncfusion's
        /// DataSource refilters its view only when this is called.
        /// </summary>
        public void RefreshFilter()
        {
        }
    }
}

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single
    }

    public enum TouchGesture
    {
        Tap
    }

    public class ListViewItemEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }
        public object ItemData { get; set; }
        public double SwipeOffset { get; set; }
    }

    public class ItemTappedEventArgs : ListViewItemEventArgs { }
    public class ItemDoubleTappedEventArgs : ListViewItemEventArgs { }
    public class SwipeStartedEventArgs : ListViewItemEventArgs { }
    public class SwipingEventArgs : ListViewItemEventArgs { }
    public class SwipeEndedEventArgs : ListViewItemEventArgs { }
    public class ResetSwipeEventArgs : ListViewItemEventArgs { }

    public class SfListView : View
    {
        IEnumerable itemsSource;
        readonly Dictionary<object, View> itemViews = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
        View swipeView;
        ListViewItemEventArgs swiped;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                DataSource.Source = value;
                itemViews.Clear();
                OnPropertyChanged();
            }
        }

        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate LeftSwipeTemplate { get; set; }
        public object SelectedItem { get; set; }
        public double ItemSize { get; set; }
        public double ItemSpacing { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public TouchGesture SelectionGesture { get; set; }
        public bool AllowSwiping { get; set; }
        public double SwipeOffset { get; set; }
        public double SwipeThreshold { get; set; }
        public bool IsStickyHeader { get; set; }
        public Thickness Padding { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipingEventArgs> Swiping;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;
        public event EventHandler<ResetSwipeEventArgs> SwipeReset;

        // One view per displayed item, made from ItemTemplate with the item as BindingContext, then the open swipe view.
        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                var views = new List<Element>();
                foreach (object item in DataSource.DisplayItems)
                {
                    if (!itemViews.TryGetValue(item, out View view) && ItemTemplate != null)
                    {
                        view = itemViews[item] = Make(ItemTemplate, item);
                    }
                    if (view != null)
                    {
                        views.Add(view);
                    }
                }
                if (swipeView != null)
                {
                    views.Add(swipeView);
                }
                return views;
            }
        }

        View Make(DataTemplate template, object item)
        {
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            view.Parent = this;
            return view;
        }

        public void RefreshView()
        {
            itemViews.Clear();
        }

        public void ResetSwipe(bool animate = true)
        {
            if (swiped != null)
            {
                var args = new ResetSwipeEventArgs { ItemIndex = swiped.ItemIndex, ItemData = swiped.ItemData };
                swipeView = null;
                swiped = null;
                SwipeReset?.Invoke(this, args);
            }
        }

        // Host and tests: a finger tapping displayed item N.
        public void TapItem(int index)
        {
            object item = DataSource.DisplayItems[index];
            // SelectedItem is set even when SelectionMode is None; Syncfusion's SfListView selects
            // nothing in that mode.
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemIndex = index, ItemData = item });
        }

        // Host and tests: a finger swiping displayed item N by offset; opens the LeftSwipeTemplate's view for it.
        public void SwipeItem(int index, double offset)
        {
            ResetSwipe();
            object item = DataSource.DisplayItems[index];
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs { ItemIndex = index, ItemData = item });
            Swiping?.Invoke(this, new SwipingEventArgs { ItemIndex = index, ItemData = item, SwipeOffset = offset });
            swiped = new ListViewItemEventArgs { ItemIndex = index, ItemData = item, SwipeOffset = offset };
            swipeView = LeftSwipeTemplate != null ? Make(LeftSwipeTemplate, item) : null;
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemIndex = index, ItemData = item, SwipeOffset = offset });
        }
    }
}
