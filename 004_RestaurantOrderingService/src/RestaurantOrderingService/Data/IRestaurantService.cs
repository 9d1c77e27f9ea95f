/*
 * Declares the WCF operations the restaurant client calls to read lookup lists, read and save
 * orders and check a login. It also defines three plain data classes that some of those operations
 * return. The kitchen dashboard fills some of their fields itself after a call returns.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Business.Data;

namespace RestaurantOrderingService.Data
{
    [ServiceContract]
    public interface IRestaurantService
    {
        #region Items

        [OperationContract]
        List<Item_Category> GetAllCategory();

        [OperationContract]
        List<Products> GetAllProducts();

        [OperationContract]
        List<Brokerage> GetAllBrokers();

        [OperationContract]
        List<Users> GetAllUsers();

        [OperationContract]
        List<Tables> GetAllLocations();

        [OperationContract]
        List<Customers> GetAllCustomers();

        [OperationContract]
        List<Tables> GetAllOrderedTables();

        [OperationContract]
        Estimation_header GetOrderById(long orderId);

        /// <summary>
        /// The boolean is the call's result, and the out parameter returns an id alongside it.
        /// </summary>
        [OperationContract]
        bool ValidateLogin(string userName, string password, out Int64 id);

        [OperationContract]
        bool SaveOrder(Estimation_header orderDetails);

        #endregion
    }




    public class Customers
    {
        public long Id { get; set; }

        public string name { get; set; }
    }

    public class Products
    {
        public long Id { get; set; }

        public string name { get; set; }

        public string alias { get; set; }


        public string code { get; set; }

        public string group_name { get; set; }

        public long category_Id { get; set; }
        public string category_name { get; set; }

        public long? unit { get; set; }

        public decimal? rate { get; set; }

    }

    /// <summary>
    /// Used both for location lists from GetAllLocations and for tables holding orders from
    /// GetAllOrderedTables. The dashboard copies TableName from the first list onto rows of the
    /// second by matching loc_Id.
    /// </summary>
    public class Tables
    {

        public Int64 loc_Id { get; set; }


        public string TableName { get; set; }


        public DateTime? BookedDateTime { get; set; }


        public Int64 Bill_no { get; set; }


        /// <summary>
        /// Filled on the client by the kitchen dashboard as the short time text of BookedDateTime,
        /// and null when that is null.
        /// </summary>
        public string BookedTime { get; set; }


        public string Brokerage { get; set; }


        public bool ShowToAll { get; set; }

    }
}
