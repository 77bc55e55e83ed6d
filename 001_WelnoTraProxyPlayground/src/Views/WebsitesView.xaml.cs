/*
 * Code-behind for the websites grid. It forwards a double-click to Edit and the current selection
 * to SelectedEntities, and copies a row's hostname on right-click. For several columns it replaces
 * the grid's built-in sorting with custom comparers. The sort handler picks a comparer from the
 * column's SortMemberPath, flips the direction, and clears the arrows on other columns. It then
 * marks the event handled so the DataGrid does not apply its own sort. Columns not listed keep the
 * default sorting.
 */
using WelnoTra.ProxyPlayground.Tools;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;
using WelnoTra.ProxyPlayground.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace WelnoTra.ProxyPlayground.Views
{
    public partial class WebsitesView : UserControl
    {
        public WebsitesViewModel ViewModel
        {
            get => DataContext as WebsitesViewModel;
            set => DataContext = value;
        }

        public WebsitesView()
        {
            InitializeComponent();
        }

        private void ConnectionDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.Edit();
        }

        private void HostnameCellMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The cell's DataContext is the row's view model, and a missing or blank hostname
            // copies nothing and leaves the event unhandled.
            var vm = (sender as FrameworkElement)?.DataContext as WebsiteViewModel;
            var hostname = vm?.Entity.Hostname;
            if (string.IsNullOrWhiteSpace(hostname))
            {
                return;
            }

            try
            {
                // Clipboard access can throw, which is why the call is wrapped.
                System.Windows.Clipboard.SetText(hostname);
                // Marking the event handled stops the right-click from travelling further up.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                App.ShowException("Copy hostname failed", ex);
            }
        }

        private void ConnectionDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The whole current selection is passed as a new list on every change, or null if the
            // sender is not a DataGrid.
            var selectionList = (sender as DataGrid)?.SelectedItems.OfType<WebsiteViewModel>().ToList();
            ViewModel.SelectedEntities = selectionList;
        }

        private void DataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            var dataGrid = sender as DataGrid;

            if (dataGrid == null)
            {
                return;
            }

            // Retrieve the view used to display the data.
            var listViewSource = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);

            if (listViewSource == null)
            {
                return;
            }

            // An unsorted or descending column becomes ascending, and an ascending one becomes
            // descending, so a null direction gives Ascending.
            var listSortDirection = e.Column.SortDirection != ListSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;

            switch (e.Column.SortMemberPath)
            {
                // The labels are constant strings such as "Entity.Servers" and must match the
                // SortMemberPath values set on the columns.
                case nameof(WebsiteViewModel.Entity) + "." + nameof(WebsiteViewModel.Entity.Servers):
                    listViewSource.CustomSort = new WebsiteServersComparer(listSortDirection);
                    break;

                case nameof(WebsiteViewModel.Entity) + "." + nameof(WebsiteViewModel.Entity.Hostname):
                    listViewSource.CustomSort = new WebsiteHostnameComparer(listSortDirection);
                    break;

                case nameof(WebsiteViewModel.CertificateInfo):
                    listViewSource.CustomSort = new WebsiteCertificateExpireDateComparer(listSortDirection);
                    break;

                case nameof(WebsiteViewModel.DnsV4Info):
                    // A row with no DNS result is ranked as NotChecked, so it still sorts.
                    listViewSource.CustomSort = new WebsiteDnsComparer(vm => DnsCheckResult.Rank(vm.DnsV4?.Status ?? DnsCheckStatus.NotChecked), listSortDirection);
                    break;

                case nameof(WebsiteViewModel.DnsV6Info):
                    listViewSource.CustomSort = new WebsiteDnsComparer(vm => DnsCheckResult.Rank(vm.DnsV6?.Status ?? DnsCheckStatus.NotChecked), listSortDirection);
                    break;

                case nameof(WebsiteViewModel.DnssecInfo):
                    listViewSource.CustomSort = new WebsiteDnsComparer(vm => DnssecCheckResult.Rank(vm.Dnssec?.Status ?? DnssecStatus.NotChecked), listSortDirection);
                    break;

                default:
                    // Returning without setting Handled lets the DataGrid apply its own sort for
                    // this column.
                    return;
            }

            // CustomSort replaces any earlier ordering, so only the clicked column keeps a sort
            // arrow.
            foreach (var column in dataGrid.Columns)
            {
                if (column != e.Column)
                {
                    column.SortDirection = null;
                }
            }

            e.Column.SortDirection = listSortDirection;
            e.Handled = true;
        }
    }
}
