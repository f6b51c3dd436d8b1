// Stand-in for the unserved DevExpress WPF accordion: a TreeView whose items are AccordionItems,
// with a settable SelectedItem and a SelectedItemChanged event that can be marked handled.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Accordion
{
    public class AccordionItem : TreeViewItem
    {
        public AccordionItem()
        {
            IsExpanded = true;
        }
    }

    public class AccordionSelectedItemChangedEventArgs : System.EventArgs
    {
        public object OldItem { get; }
        public object NewItem { get; }
        public bool Handled { get; set; }

        public AccordionSelectedItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }
    }

    public delegate void AccordionSelectedItemChangedEventHandler(object sender, AccordionSelectedItemChangedEventArgs e);

    public class AccordionControl : TreeView
    {
        public new event AccordionSelectedItemChangedEventHandler SelectedItemChanged;

        /// <summary>
        /// Setting an item selects it; setting anything else clears the selection.
        /// </summary>
        public new object SelectedItem
        {
            get => base.SelectedItem;
            set
            {
                if (value is TreeViewItem item)
                    item.IsSelected = true;
                else if (base.SelectedItem is TreeViewItem current)
                    current.IsSelected = false;
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            var args = new AccordionSelectedItemChangedEventArgs(e.OldValue, e.NewValue);
            SelectedItemChanged?.Invoke(this, args);
            e.Handled = args.Handled;
            base.OnSelectedItemChanged(e);
        }
    }
}
