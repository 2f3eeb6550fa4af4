/*
 * Code-behind for a data-grid editor of ItemBase rows. FromIni or FromList wraps a List<ItemBase>
 * in a ListCollectionView, which may be grouped by GroupName and SubGroup1 and is filtered by
 * NameFilter against SearchText. The selection helpers treat a single selected cell in the first
 * column as the selected row, and every row lookup goes back to the view's source list. ToIni and
 * ToList read the rows back, either written into an IniFile through each item's SaveToIni or as
 * cloned items. Edit events from the row templates are forwarded to the single DataValuesChanged
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Utils.Controls
{
    /// <summary>
    /// Interaction logic for PropertyGrid.xaml
    /// </summary>
    public partial class PropertyGrid : UserControl
    {
        // xaml requires a parameterless constructor
        public PropertyGrid()
        {
            // T.Enabled is global, so it is switched to this control's Localize value only while
            // the XAML loads, then restored so other code sees its earlier setting.
            bool localize = Utils.Localization.T.Enabled;
            Utils.Localization.T.Enabled = Localize;
            InitializeComponent();
            Utils.Localization.T.Enabled = localize;
        }

        /// <summary>
        /// Kept as a dependency property so it can be bound; it is updated only by
        /// DataGrid_SelectedCellsChanged, and only while EnableSelection is on.
        /// </summary>
        public static readonly DependencyProperty HasSelectedRowProperty = DependencyProperty.Register(
            "HasSelectedRow", typeof(bool), typeof(PropertyGrid), new UIPropertyMetadata(false));

        public bool ShowSearchPanel
        {
            get
            {
                return SearchPanel_row.Height.Value > 0;
            }
            set
            {
                // search panel
                if(value)
                {
                    // With the panel shown the grid loses its top border (1,0,1,1); with it hidden
                    // the grid has a full 1-unit border.
                    SearchPanel_row.Height = new GridLength(44);
                    DataGrid.BorderThickness = new Thickness(1, 0, 1, 1);
                }
                else
                {
                    SearchPanel_row.Height = new GridLength(0);
                    DataGrid.BorderThickness = new Thickness(1, 1, 1, 1);
                }
            }
        }

        public bool Localize { get; set; } = true;

        public bool EnableGroups { get; set; } = true;

        public bool EnableSelection
        {
            get;
            set;
        }

        public bool HasSelectedRow
        {
            get { return (bool)GetValue(HasSelectedRowProperty); }
            set { SetValue(HasSelectedRowProperty, value); }
        }

        /// <summary>
        /// Uses the same single-cell, first-column test as TryGetSelectedRow, plus EnableSelection;
        /// every other case, including no selection, gives a transparent brush.
        /// </summary>
        public SolidColorBrush SelectedBrush
        {
            get
            {
                if(EnableSelection &&
                   DataGrid.SelectedCells.Count==1 &&
                   DataGrid.SelectedCells[0].Column.DisplayIndex == 0)
                {
                    return Utils.Func.ToSolidColorBrush(4283470079);
                }
                return Brushes.Transparent;
            }
        }

        private void DataGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            if (EnableSelection)
            {
                ItemBase selectedItem;
                List<ItemBase> list;
                // Both out values are discarded; only whether the lookup succeeded is stored.
                HasSelectedRow = TryGetSelectedRow(out selectedItem, out list);
            }
        }


        /// <summary>
        /// True only while no items source is set; a refused FromList leaves the previous source,
        /// so once filled the grid does not report empty again.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return DataGrid.ItemsSource == null;
            }
        }

        /// <summary>
        /// Removes the selected row through the view, which also removes it from the source list,
        /// then selects the row that moved into its place.
        /// </summary>
        public bool TryDeleteSelectedRow(out ItemBase removedItem)
        {
            removedItem = null;
            ItemBase selectedItem;
            List<ItemBase> list;

            if (TryGetSelectedRow(out selectedItem, out list))
            {
                ListCollectionView view = DataGrid.ItemsSource as ListCollectionView;
                if (view != null)
                {
                    removedItem = selectedItem;
                    // The index is taken before removal, because afterwards the item is no longer
                    // in the list.
                    int index = list.IndexOf(selectedItem);
                    view.Remove(selectedItem);
                    // Example: with rows A, B, C and C deleted from index 2, the list holds 2
                    // rows, so index 2 is past the end and B is selected; deleting A instead
                    // selects B, now at index 0. When the list becomes empty nothing is selected.
                    if (index != -1 && !list.IsEmpty())
                    {
                        SelectRow(index >= list.Count ? list[list.Count - 1] : list[index]);
                    }
                }
            }

            return removedItem != null;
        }

        /// <summary>
        /// Succeeds only when exactly one cell is selected, it sits in display column 0, its row is
        /// an ItemBase, and the items source is a ListCollectionView over a List&lt;ItemBase&gt;;
        /// otherwise both out values stay null and false is returned.
        /// </summary>
        public bool TryGetSelectedRow(out ItemBase selectedItem, out List<ItemBase> list)
        {
            selectedItem = null;
            list = null;
            if (DataGrid.SelectedCells.Count == 1)
            {
                if (DataGrid.SelectedCells[0].Column.DisplayIndex == 0)
                {
                    ItemBase item = DataGrid.SelectedCells[0].Item as ItemBase;
                    if (item != null)
                    {
                        ListCollectionView view = DataGrid.ItemsSource as ListCollectionView;
                        if (view != null)
                        {
                            List<ItemBase> lst = view.SourceCollection as List<ItemBase>;
                            if (lst != null)
                            {
                                selectedItem = item;
                                list = lst;
                            }
                        }
                    }
                }
            }
            return selectedItem != null && list != null;
        }

        /// <summary>
        /// Clears any other selection and selects the item's cell in the first column, the shape
        /// TryGetSelectedRow accepts.
        /// </summary>
        public void SelectRow(ItemBase selectedItem)
        {
            DataGrid.UnselectAll();
            DataGrid.CurrentCell = new DataGridCellInfo(selectedItem, DataGrid.Columns[0]);
            DataGrid.SelectedCells.Add(DataGrid.CurrentCell);
        }

        /// <summary>
        /// Does nothing when there is no list-backed view or the list is empty.
        /// </summary>
        public void SelectLastRow()
        {
            ListCollectionView view = DataGrid.ItemsSource as ListCollectionView;
            if (view != null)
            {
                List<ItemBase> list = view.SourceCollection as List<ItemBase>;
                if (list != null && !list.IsEmpty())
                {
                    SelectRow(list[list.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Each row writes its own value in list order. Rows hidden by the search filter are
        /// written as well, because the source list is read rather than the view. Returns null when
        /// the items source is not a view over a List&lt;ItemBase&gt;.
        /// </summary>
        public IniFile ToIni()
        {
            ListCollectionView view = DataGrid.ItemsSource as ListCollectionView;
            if (view != null)
            {
                List<ItemBase> list = view.SourceCollection as List<ItemBase>;
                if (list != null)
                {
                    IniFile ini = new IniFile();
                    list.ForEach(i => i.SaveToIni(ini));
                    return ini;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as ToIni() but writes into the caller's IniFile, which is left untouched when there
        /// is no list-backed view.
        /// </summary>
        public void ToIni(IniFile ini)
        {
            ListCollectionView view = DataGrid.ItemsSource as ListCollectionView;
            if (view != null)
            {
                List<ItemBase> list = view.SourceCollection as List<ItemBase>;
                if (list != null)
                {
                    list.ForEach(i => i.SaveToIni(ini));
                }
            }
        }

        /// <summary>
        /// Returns the rows cloned through each item's Clone, as a List&lt;ItemBase&gt; typed as
        /// object that FromListObj can load back; null when there is no list-backed view.
        /// </summary>
        public object ToList()
        {
            ListCollectionView view = DataGrid.ItemsSource as ListCollectionView;
            if (view != null)
            {
                List<ItemBase> list = view.SourceCollection as List<ItemBase>;
                if (list != null)
                {
                    List<ItemBase> copy = new List<ItemBase>();
                    list.ForEach(x => copy.Add(x.Clone()));
                    return copy;
                }
            }
            return null;
        }

        /// <summary>
        /// Works only on the given list and does not touch the grid; gives null for a null or empty
        /// list.
        /// </summary>
        public IniFile ToIni(List<ItemBase> lst)
        {
            if (lst.IsNullOrEmpty())
            {
                return null;
            }
            IniFile ini = new IniFile();
            lst.ForEach(i => i.SaveToIni(ini));
            return ini;
        }

        /// <summary>
        /// PropertyItemList.FromIniFile turns the file into rows, and a null result leaves the grid
        /// unchanged and returns false. Grouping by GroupName is added only when the file has more
        /// than one section, and the filter is attached after the view becomes the items source.
        /// </summary>
        public bool FromIni(IniFile rhs)
        {
            List<ItemBase> list = PropertyItemList.FromIniFile(rhs);
            if(list == null)
            {
                return false;
            }
            DataGrid.ItemsSource = null;
            ListCollectionView view = new ListCollectionView(list);
            if (rhs.GetSectionCount() > 1)
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            }
            DataGrid.ItemsSource = view;
            view.Filter = NameFilter;
            return true;
        }

        public bool FromListObj(object obj)
        {
            List<ItemBase> list = obj as List<ItemBase>;
            if(list != null)
            {
                return FromList(list);
            }
            return false;
        }


        /// <summary>
        /// Unlike FromIni, a null or empty list is refused and the current rows stay. Grouping
        /// depends on EnableGroups and on the rows themselves rather than on a section count.
        /// </summary>
        public bool FromList(List<ItemBase> lst)
        {
            if (lst.IsNullOrEmpty())
            {
                return false;
            }
            DataGrid.ItemsSource = null;
            ListCollectionView view = new ListCollectionView(lst);
            if (EnableGroups)
            {
                // Grouping is turned on only if some row differs from the first in Section or
                // GroupName. For example, rows all in section "General" with no group name stay
                // ungrouped even if some have SubGroup1 set. The loop stops early once both a
                // differing row and a SubGroup1 value have been seen.
                string section = lst[0].Section;
                string groupName = lst[0].GroupName;
                bool foundGroup = false;
                bool foundSubGroup = false;

                foreach (ItemBase item in lst)
                {
                    if(item.Section != section || item.GroupName != groupName)
                    {
                        foundGroup = true;
                    }
                    if(item.SubGroup1 != null)
                    {
                        foundSubGroup = true;
                    }
                    if(foundGroup && foundSubGroup)
                    {
                        break;
                    }
                }
                if (foundGroup)
                {
                    // When grouped, rows are grouped first by GroupName and then, within each
                    // group, by SubGroup1.
                    view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
                    view.GroupDescriptions.Add(new PropertyGroupDescription("SubGroup1"));
                }
            }

            DataGrid.ItemsSource = view;
            view.Filter = NameFilter;
            return true;
        }

        /// <summary>
        /// Starts empty, so NameFilter shows every row that has a GroupName or a DisplayName.
        /// </summary>
        private string _searchText = "";

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Only a real change re-filters; clearing the filter and assigning NameFilter
                // again makes the view run it over all rows with the new text.
                if (_searchText != value)
                {
                    _searchText = value;
                    ListCollectionView view = DataGrid.ItemsSource as ListCollectionView;
                    if(view != null)
                    {
                        view.Filter = null;
                        view.Filter = NameFilter;
                    }
                }
            }
        }


        /// <summary>
        /// Case-insensitive, invariant-culture substring match on GroupName or DisplayName, where a
        /// null property counts as no match. Example: searching "port" shows a row named "Serial
        /// Port" and every row of a group named "Ports".
        /// </summary>
        public bool NameFilter(object o)
        {
            ItemBase item = o as ItemBase;
            return item != null &&
                   (item.GroupName?.Contains(_searchText, StringComparison.InvariantCultureIgnoreCase) == true ||
                   item.DisplayName?.Contains(_searchText, StringComparison.InvariantCultureIgnoreCase) == true);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(DataValuesChanged != null)
            {
                DataValuesChanged(sender, e);
            }
        }

        /// <summary>
        /// Asks the row's item whether the chosen entry's Tag is acceptable. On refusal the
        /// previously selected entry, if there was one, is selected again; DataValuesChanged is not
        /// raised here.
        /// </summary>
        private void SelfModifyingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                SelfModifyingListTextItem item = comboBox.DataContext as SelfModifyingListTextItem;
                if (item != null)
                {
                    System.Windows.Controls.ComboBoxItem selectedComboItem = comboBox.SelectedItem as System.Windows.Controls.ComboBoxItem;

                    if ( selectedComboItem != null &&
                        item.OnItemSelected(selectedComboItem.Tag, item) == false)
                    {
                        if (e.RemovedItems.Count > 0)
                        {
                            comboBox.SelectedItem = e.RemovedItems[0];
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pre-selects every key of ListSelectedText so the list box shows the item's stored
        /// choices.
        /// </summary>
        private void MultiSelect_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ListBox lb && lb.DataContext is ListTextMultiSelectItem item && item.ListSelectedText != null)
                foreach (var text in item.ListSelectedText.Keys)
                    lb.SelectedItems.Add(text);
        }

        /// <summary>
        /// Copies each added and removed entry into the item as selected or not selected before
        /// notifying DataValuesChanged.
        /// </summary>
        private void MultiSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox)?.DataContext is ListTextMultiSelectItem item)
            {
                foreach (string text in e.AddedItems)
                    item.Select(text, true);
                foreach (string text in e.RemovedItems)
                    item.Select(text, false);
                DataValuesChanged?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Passes null event data, so DataValuesChanged handlers cannot rely on the argument.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if(DataValuesChanged != null)
            {
                DataValuesChanged(sender, null);
            }
        }

        private void Data_Changed(object sender, RoutedEventArgs e)
        {
            if(DataValuesChanged != null)
            {
                DataValuesChanged(sender, e);
            }
        }

        /// <summary>
        /// A text/choice row holds a pair that cannot change, so an edit, taken when the row loses
        /// the focus or its choice is made, puts a new pair in its place in the item's list.
        /// </summary>
        private void MixedRow_Changed(object sender, EventArgs e)
        {
            // The handler is reached either from the row's DockPanel or from a control inside it,
            // so sender itself or its parent must be the DockPanel. The row's Tag carries the item
            // and its DataContext the current pair.
            if ((sender as DockPanel ?? (sender as FrameworkElement)?.Parent) is DockPanel row && row.Tag is StringListMixedWithComboBoxItem item && row.DataContext is Tuple<string, string> old)
            {
                // Found by reference, not by value, so two rows with equal text and choice still
                // map to their own entries.
                int i = item.Values.FindIndex(x => ReferenceEquals(x, old));
                var pair = Tuple.Create(row.Children.OfType<TextBox>().First().Text, row.Children.OfType<ComboBox>().First().SelectedItem as string);
                // Nothing happens when the pair is no longer in the list or when the text and
                // choice are unchanged.
                if (i < 0 || pair.Equals(old))
                    return;
                // Storing the new pair as DataContext too keeps the next reference lookup working
                // for this row.
                row.DataContext = item.Values[i] = pair;
                // e as RoutedEventArgs is null when the event came with plain EventArgs.
                DataValuesChanged?.Invoke(sender, e as RoutedEventArgs);
            }
        }

        private void MixedRow_Add(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is StringListMixedWithComboBoxItem item)
            {
                // Appends a pair with empty text and the first choice, or a null choice when
                // Choices is null or empty; Values is replaced by a new list rather than added to.
                item.Values = item.Values.Concat(new[] { Tuple.Create("", item.Choices?.FirstOrDefault()) }).ToList();
                DataValuesChanged?.Invoke(sender, e);
            }
        }

        private void MixedRow_Remove(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.Parent is DockPanel row && row.Tag is StringListMixedWithComboBoxItem item)
            {
                // Drops only the entry that is the same object as the row's pair, so equal-valued
                // pairs of other rows stay in place.
                item.Values = item.Values.Where(x => !ReferenceEquals(x, row.DataContext)).ToList();
                DataValuesChanged?.Invoke(sender, e);
            }
        }

        private void TimeSpanPickerChanged(object sender, TimeSelectedChangedRoutedEventArgs e)
        {
            if (DataValuesChanged != null)
            {
                DataValuesChanged(sender, e);
            }
        }


        /// <summary>
        /// Each assignment adds the new handler to those already stored instead of replacing them,
        /// so every set from XAML or code adds a subscriber. Assigning null leaves the stored
        /// handlers as they are.
        /// </summary>
        public RoutedEventHandler DataValuesChanged
        {
            get { return (RoutedEventHandler)GetValue(DataValuesChangedProperty); }
            set
            {
                if (DataValuesChanged == null)
                {
                    SetValue(DataValuesChangedProperty, value);
                }
                else
                {
                    RoutedEventHandler combined = DataValuesChanged + value;
                    SetValue(DataValuesChangedProperty, combined);
                }
            }
        }

        public static readonly DependencyProperty DataValuesChangedProperty =
DependencyProperty.Register("DataValuesChanged", typeof(RoutedEventHandler), typeof(PropertyGrid), new PropertyMetadata());

    }
}
