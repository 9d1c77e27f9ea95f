/*
 * A WPF page for the kitchen that shows either cards of tables holding orders or a grid of ordered
 * items, reloads the visible one every minute and sends status changes for items. On load it
 * creates the view model, builds the status choices and caches products, categories and locations
 * from RestaurantServiceBL. LoadAllOrderedReceipes then uses those caches to add table names to
 * table rows and names, aliases, photos and categories to item rows. Which grid is visible decides
 * what a load fetches, so every branch that switches grids sets visibility before reloading.
 * Status updates go back through UpdateStatus, either for every visible row at once or for one
 * edited row.
 */
using System;
using System.Windows.Controls;
using Business.Data;
using System.Windows;
using Common.Utilities;
using System.Collections.Generic;
using System.Linq;
using RestaurantOrdering;
using RestaurantOrderingService.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using System.Windows.Threading;

namespace RestaurantOrderingService.View
{
    /// <summary>
    /// Interaction logic for KitchenDashboard.xaml
    /// </summary>
    public partial class KitchenDashboard : Page
    {
        /// <summary>
        /// The numeric values become each status choice's Id and Code, so In_Progress gives Id 1
        /// and Code "1". Display names come from the localized descriptions.
        /// </summary>
        public enum OrderStatus
        {
            [LocalizedDescription("Wo_InProgress", typeof(LocalResources.TitleResources))]
            In_Progress = 1,

            [LocalizedDescription("Wo_Ready", typeof(LocalResources.TitleResources))]
            Prepared = 2,

            [LocalizedDescription("Wo_Served", typeof(LocalResources.TitleResources))]
            Served = 3
        }
       

        private List<ChoiceList> _Status;
        /// <summary>
        /// Drives the reload every minute. It is stopped and started around manual reloads, which
        /// restarts its countdown, and it stops when the page unloads.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        public KitchenDashboard()
        {
            InitializeComponent();
            this.Loaded += KitchenDashboard_Loaded;
            // Leaving the page stops the refresh; loading it again starts it.
            this.Unloaded += (sender, e) => timer.Stop();
        }


        /// <summary>
        /// Valid only after Loaded has set DataContext. Before that the cast yields null, and every
        /// member access through Vm would throw.
        /// </summary>
        public KitchenDashboardVM Vm => (KitchenDashboardVM)DataContext;

        private void KitchenDashboard_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model must exist before LoadStatus and the lookups, because they all write
            // through Vm.
            DataContext = new KitchenDashboardVM();
            LoadStatus();
            Vm.objProducts = RestaurantServiceBL.Instance.GetAllItems();
            Vm.objCategory = RestaurantServiceBL.Instance.GetAllCategory();
            Vm.objLocations = RestaurantServiceBL.Instance.GetAllLocations();
            LoadAllOrderedReceipes();
            // Interval and handler are set before Start so the first tick arrives a minute after
            // the initial load. The handler is taken off first, so a page loaded again still
            // reloads once a tick.
            timer.Interval = TimeSpan.FromSeconds(60);
            timer.Tick -= timer_Tick;
            timer.Tick += timer_Tick;
            timer.Start();
        }

        public List<ChoiceList> Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
            }
        }

        /// <summary>
        /// Turns every OrderStatus value into a choice with a localized display name, then puts an
        /// empty entry first.
        /// </summary>
        private void LoadStatus()
        {
            List<ChoiceList> statuses = (from OrderStatus status in Enum.GetValues(typeof(OrderStatus))
                                         select new ChoiceList() { Id = (Int32)status, Code = ((Int32)status).ToString(), DisplayName = status.GetDescription() }).ToList();
            // The blank entry lets the status box show no status. Choosing it makes ApplyStatus
            // send an empty code.
            statuses.Insert(0, new ChoiceList() { Code = "", DisplayName = "" });
            Vm.KitchenProcessing = statuses;
        }

        void timer_Tick(object sender, EventArgs e)
        {
            LoadAllOrderedReceipes();
        }

        /// <summary>
        /// Dispatches on the clicked button's Tag text, testing each branch separately. A Tag that
        /// matches no case does nothing, and a null Tag throws.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button.Tag.ToString() == "tables")
            {
                pnlStatus.Visibility = Visibility.Hidden;
                timer.Stop();
                // Visibility is switched before the reload because LoadAllOrderedReceipes picks
                // what to fetch by whether grdTables is visible.
                grdTables.Visibility = Visibility.Visible;
                grdProducts.Visibility = Visibility.Hidden;
                LoadAllOrderedReceipes();
                timer.Start();
            }
            if (button.Tag.ToString() == "receipes")
            {
                pnlStatus.Visibility = Visibility.Visible;
                timer.Stop();

                grdTables.Visibility = Visibility.Hidden;
                grdProducts.Visibility = Visibility.Visible;
                LoadAllOrderedReceipes();
                timer.Start();
            }
            if (button.Tag.ToString() == "refresh")
            {
                pnlStatus.Visibility = Visibility.Hidden;
                RefreshClicked();
            }

            if (button.Tag.ToString() == "selectTableMore")
            {
                TableMoreSelected();
            }

            if (button.Tag.ToString() == "applyStatus")
            {
                ApplyStatus();
            }

            if (button.Tag.ToString() == "cardView")
            {
                applyCardView();
            }

            if (button.Tag.ToString() == "tableView")
            {
                applyTableView();
            }
 
        }

        private void applyCardView()
        {
            grdProducts.View = ProductView;
        }


        /// <summary>
        /// A new grid layout is built on every switch, and cell edits are wired straight to the
        /// service.
        /// </summary>
        private void applyTableView()
        {
            // TableView, the field, is the tables grid's card view; this is the grid layout type.
            var tableLayout = new DevExpress.Xpf.Grid.TableView() { ShowGroupPanel = false };
            tableLayout.CellValueChanged += ProductView_CellValueChanged;
            grdProducts.View = tableLayout;
        }

        private void ApplyStatus()
        {
            // Answering No sends nothing. Every other answer goes on.
            if (MessageBox.Show(LocalResources.MessageResources.Do_you_want_to_Update, LocalResources.MessageResources.Message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            string statusCode = "";
            // With nothing chosen, the code stays empty, the same as choosing the blank entry.
            if (cmbStatus.EditValue!=null)
            {
                statusCode =cmbStatus.EditValue.ToString();
            }
            List<ListOfAllOrderedProducts> selectedProducts = new List<ListOfAllOrderedProducts>();
            // Only rows the grid shows count, so the current filter decides the scope. With the
            // filter "loc_Id=5" and three visible rows, all three get the chosen code, such as "2"
            // for Prepared. The code is written onto the bound row objects before they are sent.
            for (int index = 0; index < grdProducts.VisibleRowCount; index++)
            {
                ListOfAllOrderedProducts product = grdProducts.GetRow(grdProducts.GetRowHandleByVisibleIndex(index)) as ListOfAllOrderedProducts;
                product.splFld2 = statusCode;
                selectedProducts.Add(product);
            }
            // Nothing is sent when no rows are visible.
            if (selectedProducts!=null && selectedProducts.Count > 0)
            {
                RestaurantServiceBL.Instance.UpdateStatus(selectedProducts);
            }
        }

        private void RefreshClicked()
        {
            pnlStatus.Visibility = Visibility.Hidden;
            timer.Stop();
            // Clearing the filter undoes the per-table filter set by TableMoreSelected, so every
            // ordered item shows again.
            grdProducts.FilterString = "";
            LoadAllOrderedReceipes();
            timer.Start();
        }

        private void TableMoreSelected()
        {
            // Acts only when a table card is selected. The timer keeps running, because it was not
            // stopped on this path.
            Tables objItem = grdTables.SelectedItem as Tables;
            if (objItem!=null)
            {
                // Uses the grid's filter syntax. A table with loc_Id 12 gives "loc_Id=12", showing
                // only that table's items.
                grdProducts.FilterString = "loc_Id=" + objItem.loc_Id.ToString();
                // The grids are switched before loading, so the load fetches items instead of
                // tables.
                grdTables.Visibility = Visibility.Hidden;
                grdProducts.Visibility = Visibility.Visible;
                LoadAllOrderedReceipes();
                pnlStatus.Visibility = Visibility.Visible;
            }
        }

        private void LoadAllOrderedReceipes()
        {
            if (grdTables.Visibility==Visibility.Visible)
            {
                var ordersTables = RestaurantServiceBL.Instance.GetAllOrderedTables();
                if (ordersTables != null)
                {
                    ordersTables.ForEach(s =>
                    {
                        // Looks the name up in the cached locations. An unknown loc_Id gives an
                        // empty name.
                        s.TableName = Vm.objLocations.Where(sl => sl.loc_Id == s.loc_Id).Select(sl => sl.TableName).DefaultIfEmpty("").FirstOrDefault();
                        // The cards show the booking time as text.
                        s.BookedTime = s.BookedDateTime?.ToShortTimeString();
                    });
                }
                // Assigned even when the result is null, which empties the cards.
                grdTables.ItemsSource = ordersTables;
            }
            else
            {
                // An empty condition is passed so the call covers all bills.
                string condition = "";
                // Replacing the whole list raises a change notification, so the bound item grid
                // redraws.
                Vm.BookedOrdersDetails = RestaurantServiceBL.Instance.GetAllOrderedItems(condition);
                if (Vm.BookedOrdersDetails != null)
                {

                    foreach (var itm in Vm.BookedOrdersDetails)
                    {
                        // A linear search in the cached products for each row. A row with no
                        // matching product keeps whatever the service returned for these fields.
                        var product = Vm.objProducts.Where(s => s.Id == itm.Item_Id).FirstOrDefault();
                        if (product != null)
                        {
                            itm.itemName = product.name;
                            // Falls back to the product name when the alias is blank or
                            // whitespace, so AliasName is set whenever a product matches.
                            if (!string.IsNullOrWhiteSpace(product.alias))
                                itm.AliasName = product.alias;
                            else
                                itm.AliasName = product.name;

                            itm.photo = product.photo;
                            itm.category_Id = product.category_Id;

                        }
                    }
                }
            }
            // Shows the local time of this load, whether it came from a button or the timer.
            lblLastRefreshTime.Text = LocalResources.LabelResources.Refreshed_On + " " + DateTime.Now.ToShortTimeString();  // updated on label
        }

        /// <summary>
        /// Sends the edited row at once, with no confirmation, carrying whatever values it now
        /// holds.
        /// </summary>
        private void ProductView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            ListOfAllOrderedProducts product = e.Row as ListOfAllOrderedProducts;
            RestaurantServiceBL.Instance.UpdateStatus(new List<ListOfAllOrderedProducts>() { product });
        }
    }
}
