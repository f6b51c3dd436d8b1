/*
 * Edits output groups, each shown as an accordion entry; selecting one shows its bands, mode,
 * antenna and output rows in the main grid. Edits go straight into the group objects from
 * GetOutputSettings and into the working list. Save hands that list back as OutputGroups, while
 * Close never assigns it. The accordion's last item is the add-group entry, so new groups are
 * inserted before it, and neither it nor the root is ever treated as a group.
 */
using DevExpress.Xpf.Accordion;
using DevExpress.Xpf.Editors;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Controls;
using ZalveRex.Genius.AG.Utility.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using static ZalveRex.Genius.AG.Utility.Views.SettingsViewModel;

namespace ZalveRex.Genius.AG.Utility
{
    public partial class SettingsOutput : Window
    {
        /// <summary>
        /// Pairs a group mode with its display name for the bound-mode combo box.
        /// </summary>
        public class GroupModeTypeItem
        {
            public GroupModeType Mode { get; set; }

            public string Name { get; set; }
        }

        public List<GroupModeTypeItem> Modes { get; set; }

        SettingsViewModel _settings;

        List<SettingsViewModel.OutputGroup> _groups;
        SettingsViewModel.OutputGroup _currentGroup;

        public SettingsOutput(SettingsViewModel settings)
        {
            _settings = settings;

            _groups = _settings.GetOutputSettings();

            InitializeComponent();

            mainGrid.Visibility = Visibility.Hidden;

            foreach (var group in _groups)
            {
                AddOutputGroup(group);
            }

            Modes = new List<GroupModeTypeItem>();

            Modes.Add(new GroupModeTypeItem() { Mode = GroupModeType.ANT, Name = "Antenna" });
            Modes.Add(new GroupModeTypeItem() { Mode = GroupModeType.BAND, Name = "Bands" });

            boundCombo.Items.AddRange(Modes.ToArray());

            antennaCombo.Items.AddRange(_settings.Antennas.ToArray());
        }

        private object AddOutputGroup(SettingsViewModel.OutputGroup group)
        {
            AccordionItem newItem = new AccordionItem() { Tag = group };
            // The header follows the group's Name through this binding, whose source is the group
            // set as DataContext below.
            newItem.SetBinding(AccordionItem.HeaderProperty, new Binding() { Path = new PropertyPath("Name") });
            newItem.DataContext = newItem.Tag;

            // Inserting at Count - 1 keeps the add-group item last.
            groupRoot.Items.Insert(groupRoot.Items.Count - 1, newItem);

            return newItem;
        }

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void AccordionControl_SelectedItemChanged(object sender, AccordionSelectedItemChangedEventArgs e)
        {
            // Selecting the root or the add-group item leaves the previous group's editor as it is
            // and only hides the delete button.
            if (e.NewItem != null && e.NewItem != addGroup && e.NewItem != groupRoot)
            {
                _currentGroup = (e.NewItem as AccordionItem).Tag as SettingsViewModel.OutputGroup;
                mainGrid.DataContext = _currentGroup;
                
                RefreshBandList();
                RefreshOutputItems();

                mainGrid.Visibility = Visibility.Visible;
                emptyGrid.Visibility = Visibility.Hidden;
            }
            btnDeleteGroup.Visibility = e.NewItem != null && e.NewItem != addGroup && e.NewItem != groupRoot  ? Visibility.Visible : Visibility.Hidden;
        }

        private void RefreshBandList()
        {
            List<string> bandList = new List<string>();

            // Counts the GroupBandType names after the first. Bit i then maps to
            // _settings.Bands[i], which must have at least that many entries.
            int count = Enum.GetNames(typeof(Client.GroupBandType)).Skip(1).Count();

            for (int i = 0; i < count; i++)
            {
                int band = 1 << i;
                // Example: Bands = 5 has bits 0 and 2 set, so the names of bands 0 and 2 are
                // listed, joined by a comma.
                if (((int)_currentGroup.Bands & band) > 0) bandList.Add(_settings.Bands[i].Name);

            }

            bandListText.Text = string.Join(", ", bandList.ToArray());
        }

        private void RefreshOutputItems()
        {
            outputGrid.Children.Clear();

            foreach (var output in _currentGroup.Outputs)
            {
                OutputSettings outputSettings = new OutputSettings(output);
                // Each row sits 30 px below the previous one, using the child count taken before
                // this row is added.
                outputSettings.Margin = new Thickness(0, outputGrid.Children.Count * 30, 0, 0);
                outputGrid.Children.Add(outputSettings);

                outputSettings.OnDelete += (object ss, RoutedEventArgs ee) =>
                {
                    // The sender is removed as the OutputItem, then the rows are rebuilt so the
                    // rest close the gap.
                    _currentGroup.Outputs.Remove(ss as OutputItem);
                    RefreshOutputItems();
                };
            }
        }

        private void addGroup_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void addGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The item count includes the add-group entry, so with two groups the new one is
                // named Group 3. It starts on antenna 1 in antenna mode, with no bands and no
                // outputs.
                SettingsViewModel.OutputGroup group = new SettingsViewModel.OutputGroup()
                {
                    Name = "Group " + groupRoot.Items.Count,
                    Antenna = 1,
                    AllowNone = true,
                    Bands = Client.GroupBandType.BAND_Undefined,
                    Mode = GroupModeType.ANT,
                    Outputs = new List<OutputItem>(),
                };

                object newItem = AddOutputGroup(group);

                _groups.Add(group);

                Dispatcher.Invoke(() =>
                {
                    mainMenu.SelectedItem = newItem;
                });

                // Marks the press handled so it is not routed on to the add-group item after the
                // new group is selected.
                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // More than one item means at least one group exists besides the add-group entry.
            if (groupRoot.Items.Count > 1)
            {
                mainMenu.SelectedItem = groupRoot.Items[0];
            }
        }

        private void BandSelect_Click(object sender, RoutedEventArgs e)
        {
            // The band dialog edits the group in place, so the summary is rebuilt after it closes,
            // whatever its result.
            new SettingsOutputBand(_settings, _currentGroup).ShowDialog();
            RefreshBandList();
        }

        private void OutputAdd_Click(object sender, RoutedEventArgs e)
        {
            // New outputs start with an empty 128-bit mask and state and no hotkey, and are
            // numbered after the current count.
            _currentGroup.Outputs.Add(new OutputItem()
            {
                Name = "Output " + (_currentGroup.Outputs.Count + 1),
                Mask = new BitArray(128),
                State = new BitArray(128),
                Hotkey = 0,
            });
            RefreshBandList();
            RefreshOutputItems();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            _settings.OutputGroups = _groups;

            DialogResult = true;
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            _groups.Remove(_currentGroup);

            foreach (AccordionItem item in groupRoot.Items)
            {
                if (item.Tag == _currentGroup)
                {
                    groupRoot.Items.Remove(item);
                    mainGrid.DataContext = _currentGroup = null;

                    mainGrid.Visibility = Visibility.Hidden;
                    emptyGrid.Visibility = Visibility.Visible;
                    // Returning right after Remove stops enumeration of a collection that was just
                    // changed.
                    return;
                }
            }
        }
    }
}
