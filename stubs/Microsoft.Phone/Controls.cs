// Stand-in for the Silverlight and phone controls that the app's views and code use
// (System.Windows.Controls, Microsoft.Phone.Controls, System.Windows.Navigation). Nothing is
// drawn: the phone stand-in prints what they hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Portable.Xaml.Markup;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private static readonly DependencyProperty ContentProperty = new DependencyProperty("Content");

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public DataTemplate ContentTemplate { get; set; }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnValueChanged(dp, oldValue, newValue);
            if (dp != ContentProperty) return;
            RemoveChild(oldValue);
            AddChild(newValue);
            OnContentChanged(oldValue, newValue);
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class TextBlock : FrameworkElement
    {
        private static readonly DependencyProperty TextProperty = new DependencyProperty("Text");

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class CheckBox : ContentControl
    {
        private static readonly DependencyProperty IsCheckedProperty = new DependencyProperty("IsChecked", false);

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    [ContentProperty("Children")]
    public class StackPanel : FrameworkElement
    {
        public StackPanel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; }

        public Orientation Orientation { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Only insertion reaches the owner's AddChild. Removing or replacing an element does not
        /// call RemoveChild in this stub, unlike Silverlight, where removing an element from
        /// Children takes it out of the panel.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _owner.AddChild(item);
        }
    }

    public class ItemsControl : Control
    {
        private static readonly DependencyProperty ItemsSourceProperty = new DependencyProperty("ItemsSource");

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Items here only reflects ItemsSource. When ItemsSource is null or not an IList, each
        /// read gives a new list, so items added to it are lost, unlike Silverlight, whose Items
        /// collection keeps items added to it directly.
        /// </summary>
        public IList Items => ItemsSource as IList ?? ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        public DataTemplate ItemTemplate { get; set; }

        protected virtual void OnItemsChanged()
        {
        }

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnValueChanged(dp, oldValue, newValue);
            if (dp != ItemsSourceProperty) return;
            if (oldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += OnCollectionChanged;
            OnItemsChanged();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => OnItemsChanged();
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }
}

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; }
        public Uri Uri { get; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack => _frame.CanGoBack;

        public Uri CurrentSource => _frame.CurrentSource;

        public bool Navigate(Uri source) => _frame.Navigate(source);

        public void GoBack() => _frame.GoBack();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public ApplicationBar ApplicationBar { get; set; }

        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
    }

    /// <summary>Shows one page at a time; navigating makes the page from its .xaml in the application's assembly.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<Uri> _backStack = new Stack<Uri>();

        public event NavigatedEventHandler Navigated;

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack => _backStack.Count > 0;

        /// <summary>
        /// Navigation finishes before Navigate returns, and Navigate returns true every time. On
        /// the phone, Navigate only starts an asynchronous navigation, and the new page and
        /// Navigated come later. The page being left gets no OnNavigatedFrom here.
        /// </summary>
        public bool Navigate(Uri source)
        {
            if (CurrentSource != null) _backStack.Push(CurrentSource);
            Show(source);
            return true;
        }

        /// <summary>
        /// Going back builds a fresh page from its XAML, unlike the phone, which returns to the
        /// page instance that was left while the app stays in memory.
        /// </summary>
        public void GoBack() => Show(_backStack.Pop());

        private void Show(Uri source)
        {
            var xaml = source.OriginalString.Split('?')[0].TrimStart('/');
            var page = (PhoneApplicationPage)XamlLoader.CreateComponent(Application.Current.GetType().Assembly, xaml);
            page.NavigationService = new NavigationService(this);
            CurrentSource = source;
            Content = page;
            var e = new NavigationEventArgs(page, source);
            Navigated?.Invoke(this, e);
            page.RaiseNavigatedTo(e);
            page.RaiseLoaded();
        }
    }

    /// <summary>
    /// Pages of items. Selects the first item when items arrive and none is selected, keeps
    /// SelectedIndex and SelectedItem in step, selects a neighbour when the selected item goes,
    /// and raises SelectionChanged when the selected item changes, to none when the last one goes.
    /// </summary>
    public class Pivot : ItemsControl
    {
        private static readonly DependencyProperty SelectedIndexProperty = new DependencyProperty("SelectedIndex", -1);
        private static readonly DependencyProperty SelectedItemProperty = new DependencyProperty("SelectedItem");

        public DataTemplate HeaderTemplate { get; set; }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => Select(value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => Select(Items.IndexOf(value));
        }

        public event SelectionChangedEventHandler SelectionChanged;

        private void Select(int index)
        {
            var items = Items;
            if (index < 0 || index >= items.Count) return;
            SetSelection(index, items[index]);
        }

        private void SetSelection(int index, object item)
        {
            var old = SelectedItem;
            SetValue(SelectedIndexProperty, index);
            SetValue(SelectedItemProperty, item);
            if (!Equals(old, item))
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }));
            }
        }

        protected override void OnItemsChanged()
        {
            var items = Items;
            if (items.Count == 0)
            {
                SetSelection(-1, null);
                return;
            }
            var index = SelectedItem == null ? -1 : items.IndexOf(SelectedItem);
            if (index >= 0) SetValue(SelectedIndexProperty, index);
            else Select(Math.Min(Math.Max(SelectedIndex, 0), items.Count - 1));
        }
    }
}
