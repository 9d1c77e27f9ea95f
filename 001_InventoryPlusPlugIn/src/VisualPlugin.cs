using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace InventoryPlusPlugIn
{
    /// <summary>
    /// Carries the plugin's event payload to the host; pluginType says which extension point raised
    /// it and param holds data whose type depends on that point.
    /// </summary>
    public class PluginEventArgs : EventArgs
    {
        public PluginType pluginType { get; set; }
        public object param { get; set; }
    }
    /// <summary>
    /// Hosts must subscribe to RaisePluginEvent to receive events from the plugin, and must call
    /// Dispose when done because the interface extends IDisposable.
    /// </summary>
    public interface IVisualPlugin : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// ชื่อ Plugin
        /// </summary>
        string Name { get; }
        /// <summary>
        /// รายละเอียดของตัว String ตัว StrConnection ให้ใส่ "ConnectionStringName" -> "data"
        /// </summary>
        string Connection { get; set; }
        /// <summary>
        /// รูป Plugin
        /// </summary>
        byte[] image { get; }
        /// <summary>
        /// จุดที่ Plugin ทำงาน
        /// </summary>
        List<PluginType> Extention { get; }
        /// <summary>
        /// Procedure 
        /// </summary>
        void Proc();
        /// <summary>
        /// Function
        /// </summary>
        /// <param name="paramIn">Param</param>
        void Func(object paramIn);
        /// <summary>
        /// Return Observable object to view
        /// </summary>
        /// <returns></returns>
        object GetView();

        /// <summary>
        /// Return Observable object to view
        /// </summary>
        /// <param name="paramIn">Param</param>
        /// <returns></returns>
        object GetView(object paramIn);
        /// <summary>
        /// Parameter
        /// </summary>
        object param { get; set; }
        /// <summary>
        /// เวลาตรวจเช็คสิทธิ์จากสิทธิ์ของ Plugin รบกวนให้ Add เช็คว่ามี Permission นี้เป็น true
        /// </summary>
        int Permission { get; }
        /// <summary>
        /// Event ส่งไป/ส่งมา ให้ Host App 
        /// </summary>
        event EventHandler<PluginEventArgs> RaisePluginEvent;
    }

    /// <summary>
    /// A plugin lists every point it works at in Extention, so one plugin may appear at several
    /// points. Each PluginType value is set explicitly, so the numbers stay fixed if members are
    /// reordered or added; changing a value changes what any stored or exchanged number refers
    /// to.
    /// </summary>
    public enum PluginType
    {
        ReportPluginDropDown = 0,
        InventoryReportBig = 1,
        InventoryReportSmall = 2,
        AccountingReportBig = 3,
        AccountingReportSmall = 4,
        SMSPlugin = 5,
        PoleDisplayPlugin = 6,
        Retailer = 7,
        SalesExportForPurchaseImport = 8,
        SalesExport = 9, //แปลงรายการ SALES  เป็น Comma Delimiter
        MainOthers = 10,
        RestaurantBooking = 11,

        AmazonSMS = 12,
        WeighingScale = 13,
        DeleteBill = 14,


    }


}
