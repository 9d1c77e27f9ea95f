/*
 * Holds the kitchen dashboard's cached lookups, status choices and loaded item rows. Each setter
 * raises a change notification so bound controls redraw when the page replaces a list.
 * ListOfAllOrderedProducts is the item row, filled partly by the service and partly by the page
 * from the cached products.
 */
using Business.Data;
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using RestaurantOrdering;
using RestaurantOrderingService.Data;

namespace RestaurantOrderingService.View
{
    public class KitchenDashboardVM : ViewModelBase
    {
        private List<ChoiceList> _KitchenProcessing;
        private List<ListOfAllOrderedProducts> _BookedOrdersDetails;
        /// <summary>
        /// GetProperty and SetProperty from ViewModelBase store the value and raise the change
        /// notification. This needs no backing field.
        /// </summary>
        public List<Items> objProducts
        {
            get { return GetProperty(() => objProducts); }
            set { SetProperty(() => objProducts, value); }
        }
        public List<Item_Category> objCategory
        {
            get { return GetProperty(() => objCategory); }
            set { SetProperty(() => objCategory, value); }
        }
        public List<Tables> objLocations
        {
            get { return GetProperty(() => objLocations); }
            set { SetProperty(() => objLocations, value); }
        }

        /// <summary>
        /// The status choices with a blank first entry, set once per page load.
        /// </summary>
        public List<ChoiceList> KitchenProcessing
        {
            get { return _KitchenProcessing; }
            set
            {
                _KitchenProcessing = value;
                RaisePropertyChanged("KitchenProcessing");
            }
        }

        /// <summary>
        /// Replaced as a whole on every reload, not changed in place.
        /// </summary>
        public List<ListOfAllOrderedProducts> BookedOrdersDetails
        {
            get { return _BookedOrdersDetails; }
            set
            {
                _BookedOrdersDetails = value;
                RaisePropertyChanged("BookedOrdersDetails");
            }
        }
    }

    /// <summary>
    /// itemName, AliasName, photo and category_Id are copied in on the client from the matching
    /// product.
    /// </summary>
    public class ListOfAllOrderedProducts
    {
        public Object Id { get; set; }
        public string itemName { get; set; }

        public string AliasName { get; set; }

        public Int64 Item_Id { get; set; }

        public Int64? category_Id { get; set; }

        public Byte[] photo { get; set; }

        /// <summary>
        /// The field the per-table filter string tests.
        /// </summary>
        public Int64 loc_Id { get; set; }

        public Int64 bill_no { get; set; }

        public DateTime bill_dt { get; set; }

        public decimal qty { get; set; }

        public string splFld1 { get; set; }

        /// <summary>
        /// Carries the status code that ApplyStatus or a grid edit writes before the row goes to
        /// UpdateStatus.
        /// </summary>
        public string splFld2 { get; set; }

    }
}
