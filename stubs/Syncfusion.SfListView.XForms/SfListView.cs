// Stand-in for the Syncfusion.Xamarin.SfListView package (not served here): a scrolling list with one templated view per item, item taps and load-more on scroll.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// The library's enums have more members, such as Manual and Auto for LoadMoreOption and None
    /// and Single for SelectionMode; here only these exist.
    /// </summary>
    public enum LoadMoreOption { None, AutoOnScroll }
    public enum AutoFitMode { Height }
    public enum TouchGesture { Tap }
    public enum SelectionMode { Multiple }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class SfListView : ScrollView
    {
        readonly StackLayout items = new StackLayout();
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        int batchDepth;

        public SfListView()
        {
            Content = items;
            Scrolled += OnScrolled;
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= OnCollectionChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newSource) newSource.CollectionChanged += OnCollectionChanged;
                Rebuild();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; Rebuild(); }
        }

        public LoadMoreOption LoadMoreOption { get; set; }
        public ICommand LoadMoreCommand { get; set; }
        public bool IsBusy { get; set; }
        /// <summary>
        /// AutoFitMode and the three selection properties are only stored here: a tap raises
        /// ItemTapped but selects nothing, unlike the library.
        /// </summary>
        public AutoFitMode AutoFitMode { get; set; }
        public Color SelectionBackgroundColor { get; set; }
        public TouchGesture SelectionGesture { get; set; }
        public SelectionMode SelectionMode { get; set; }

        public new void BatchBegin()
        {
            base.BatchBegin();
            batchDepth++;
        }

        public new void BatchCommit()
        {
            base.BatchCommit();
            if (batchDepth > 0) batchDepth--;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { Rebuild(); }

        void Rebuild()
        {
            if (batchDepth > 0) return;
            items.Children.Clear();
            if (itemsSource == null || itemTemplate == null) return;
            foreach (var item in itemsSource)
            {
                if (!(itemTemplate.CreateContent() is View view)) continue;
                view.BindingContext = item;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
                view.GestureRecognizers.Add(tap);
                items.Children.Add(view);
            }
        }

        void OnScrolled(object sender, ScrolledEventArgs e)
        {
            if (e.ScrollY < ContentSize.Height - Height) return;
            var command = LoadMoreCommand;
            if (LoadMoreOption == LoadMoreOption.AutoOnScroll && !IsBusy && command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
