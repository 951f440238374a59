// Stand-in for the SegmentedControl.FormsPlugin package (not served here): a segmented switch that keeps and reports its chosen segment.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    public class SegmentedControlOption
    {
        public string Text { get; set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(int newValue) { NewValue = newValue; }
        public int NewValue { get; }
    }

    public class SegmentedControl : View
    {
        private int selectedSegment;

        public IList<SegmentedControlOption> Children { get; set; } = new List<SegmentedControlOption>();
        public Color TintColor { get; set; } = Color.Default;
        public Color SelectedTextColor { get; set; } = Color.Default;
        public Color DisabledColor { get; set; } = Color.Default;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        // Choosing a segment (as a tap would) raises ValueChanged with its index.
        public int SelectedSegment
        {
            get => selectedSegment;
            set
            {
                if (value == selectedSegment)
                    return;
                selectedSegment = value;
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(value));
            }
        }
    }
}
