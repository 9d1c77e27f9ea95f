/*
 * Provides one shared, lazily created database helper for the ordering code. Its connection string
 * comes from the public _ConnectionString field, and RestaurantServiceBL.SaveOrder raises its
 * handler field to pass orders on.
 */
using InvPlusDBProvider;

using InventoryPlusPlugIn;
using System;

namespace RestaurantOrdering
{
    public class DBHelper : DBHelperInvPlus
    {

        public EventHandler<PluginEventArgs> EstimationTrigerParentMethodhandler;
        public string _ConnectionString;
        #region Instance      
        private DBHelper() { }
        /// <summary>
        /// Returns the field as is, so it stays null until the host assigns _ConnectionString.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
        }

        static DBHelper instance;
        public static DBHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DBHelper();
                }
                return instance;
            }
        }
        #endregion


    }
}
