/*
 * Exposes the restaurant operations as a WCF service. Each method builds a fresh
 * RestaurantServiceBL and returns its result unchanged, so all queries, filtering and branch
 * scoping happen there. The service holds no state of its own beyond the static Instance.
 */
using Business.Data;
using RestaurantOrderingService.Data;
using System.Collections.Generic;
using System.ServiceModel;


namespace RestaurantOrdering
{
    /// <summary>
    /// PerSession gives each client session its own service object, and ConcurrencyMode.Multiple
    /// lets calls in one session run at once. IncludeExceptionDetailInFaults sends server exception
    /// details back to the caller in the fault.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple,
       InstanceContextMode = InstanceContextMode.PerSession)]
    class RestaurantService : IRestaurantService
    {
        #region Instance

        /// <summary>
        /// WCF builds its own per-session objects, so this lazily created static instance is
        /// separate from the ones that serve calls.
        /// </summary>
        private static RestaurantService instance = null;
        public static RestaurantService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RestaurantService();
                }
                return instance;
            }
        }
        #endregion
        public List<Products> GetAllProducts()
        {
            return new RestaurantServiceBL().GetAllProducts();
        }

        public List<Brokerage> GetAllBrokers()
        {
            return new RestaurantServiceBL().GetAllBrokers();
        }

        public List<Users> GetAllUsers()
        {
            return new RestaurantServiceBL().GetAllUsers();
        }

        public List<Tables> GetAllLocations()
        {
            return new RestaurantServiceBL().GetAllLocations();
        }

        public List<Customers> GetAllCustomers()
        {
            return new RestaurantServiceBL().GetAllCustomers();
        }

        /// <summary>
        /// On success id is the matching user's Id; with no match the call returns false and id is
        /// -1.
        /// </summary>
        public bool ValidateLogin(string userName, string password,out long id)
        {
            return new RestaurantServiceBL().ValidateLogin(userName, password, out id);
        }

        public List<Tables> GetAllOrderedTables()
        {
            return new RestaurantServiceBL().GetAllOrderedTables();
        }

        public Business.Data.Estimation_header GetOrderById(long orderId)
        {
            return new RestaurantServiceBL().GetOrderById(orderId);
        }

        /// <summary>
        /// The result is the business layer's return value, and that method returns false whether
        /// or not a handler received the order.
        /// </summary>
        public bool SaveOrder(Business.Data.Estimation_header orderDetails)
        {
            return new RestaurantServiceBL().SaveOrder(orderDetails);
        }

        public List<Business.Data.Item_Category> GetAllCategory()
        {
            return new RestaurantServiceBL().GetAllCategory();
        }

    }
}
