using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using IDBProvider;
using Business.Data;
using Common.Utilities;
using Business.Data.Common;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {       
        public List<Items_StockReports> getStockValueByItem(Items selectedItem, DateTime fromDate, DateTime toDate, string options = "")
        {
            if (options.ToUpper() == "ALL")
            {
                options = "";
            }
            var sales = new List<Sales_Ledger>();

            var itemStockRpt = new List<Items_StockReports>();
            var sqlCmd = new StringBuilder();
            string SQL_Stock_Value = SQL_Stock_by_QTY_Amount;
            if (fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0)
            {

                sqlCmd.AppendLine(string.Format(SQL_Stock_Value, selectedItem.Id, fromDate.ConvertToDbStringDateOnly(), toDate.ConvertToDbStringDateOnly(), "CB", options));
            }
            else
            {
                sqlCmd.AppendLine(string.Format("select * from (" + SQL_Stock_Value + ") as subq", selectedItem.Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(), fromDate.AddDays(-1).ConvertToDbStringDateOnly(), "OB", options));
                sqlCmd.AppendLine(" union all ");
                sqlCmd.AppendLine(string.Format("select * from (" + SQL_Stock_Value + ") as subq", selectedItem.Id, fromDate.ConvertToDbStringDateOnly(), toDate.ConvertToDbStringDateOnly(), "CB", options));

            }
            _logger.Trace(string.Format(sqlCmd.ToString()));
            
            var lstStockValueDB = DbInstnace.DbConnection.Query<dynamic>(sqlCmd.ToString()).Select(s => new Items_StockReports
            { qty = Convert.ToDecimal(s.qty), qty_free = Convert.ToDecimal(s.qty_free), lc = Convert.ToDecimal(s.lc), mrp = Convert.ToDecimal(s.mrp), rate = Convert.ToDecimal(s.rate), selling_rate = Convert.ToDecimal(s.rate),
                total = s.total == null ? null : Convert.ToDecimal(s.total), uom = s.uom, Unique_Batch_ID = s.Unique_Batch_ID, bill_no = s.bill_no,
                bill_dt = s.bill_dt == null ? null : Convert.ToDateTime(s.bill_dt), description = s.description, batch_no = s.batch_no, batch_dt = s.batch_dt == null ? null : Convert.ToDateTime(s.batch_dt), expire_dt = s.expire_dt == null ? null : Convert.ToDateTime(s.expire_dt), type = s.type, Transaction_Type = s.TransactionType
            }).ToList();
            lstStockValueDB.Where(s => s.uom == 0).ForEachParallel(s => s.uom = selectedItem.unit);
            if (selectedItem.stock_type != 2)
            {
                lstStockValueDB.ForEachParallel(s => s.Unique_Batch_ID = "");
            }
            var UomColl = lstStockValueDB.Select(s => s.uom).GroupBy(s => s).Select(s => s.First()).ToList();
            if (UomColl.Count == 0)
                UomColl.Insert(0, selectedItem.unit);
            foreach (var itmUom in UomColl)
            {
                var Uniq_Batch_IDs = lstStockValueDB.Where(s => s.uom == itmUom).Select(s => s.Unique_Batch_ID).Distinct();
                List<Items_StockReports> lstItemSaleView = new List<Items_StockReports>();
                var ItemStockRpt = new Items_StockReports();
                ItemStockRpt.Id = selectedItem.Id;
                ItemStockRpt.fromDate = fromDate;
                ItemStockRpt.toDate = toDate;
                ItemStockRpt.Item = selectedItem.name + " " + selectedItem.packing;
                ItemStockRpt.Group = selectedItem.gpname;
                ItemStockRpt.uom = itmUom;
                ItemStockRpt.Uom_Symbol = GlobalProperty.Instance.UnitType.Where(s => s.Id == ItemStockRpt.uom).Select(s => s.symbol).DefaultIfEmpty("").First();
                ItemStockRpt.ItemInfo = selectedItem;
                ItemStockRpt.qty_OB = Convert.ToDecimal(0.00);
                ItemStockRpt.amount_OB = Convert.ToDecimal(0.00);
                ItemStockRpt.qty_CB = Convert.ToDecimal(0.00);
                ItemStockRpt.amount_CB = Convert.ToDecimal(0.00);
                ItemStockRpt.Net_qty_CB = Convert.ToDecimal(0.00);

                foreach (string Unique_Batch_ID in Uniq_Batch_IDs)
                {
                    ItemStockRpt.Unique_Batch_ID = Unique_Batch_ID;
                    ItemStockRpt.bill_no = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.bill_no).DefaultIfEmpty("").FirstOrDefault();
                    ItemStockRpt.bill_dt = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.bill_dt).DefaultIfEmpty().FirstOrDefault();
                    ItemStockRpt.description = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.description).DefaultIfEmpty("").FirstOrDefault();
                    ItemStockRpt.lc = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.lc).DefaultIfEmpty(selectedItem.lc ?? 0).FirstOrDefault();
                    ItemStockRpt.mrp = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.mrp).DefaultIfEmpty(selectedItem.mrp ?? 0).FirstOrDefault();
                    ItemStockRpt.rate = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.rate).DefaultIfEmpty(selectedItem.selling_rate ?? 0).FirstOrDefault();
                    ItemStockRpt.batch_no = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID).Select(s => s.batch_no).DefaultIfEmpty("").FirstOrDefault();
                    ItemStockRpt.batch_dt = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID).Select(s => s.batch_dt).DefaultIfEmpty().FirstOrDefault();
                    ItemStockRpt.expire_dt = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID).Select(s => s.expire_dt).DefaultIfEmpty().FirstOrDefault();
                    ItemStockRpt.selling_rate = ItemStockRpt.rate;
                    if (fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0)
                    {
                        ItemStockRpt.qty_OB = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                        if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                            ItemStockRpt.qty_OB_free = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                    }
                    else
                    {
                        ItemStockRpt.qty_OB = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) +
                                              lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) -
                                              lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) -
                                              lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) +
                                              lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) -
                                              lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) +
                                              lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                        if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                        {
                            ItemStockRpt.qty_OB_free = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) +
                                                  lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) -
                                                  lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) -
                                                  lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) +
                                                  lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) -
                                                  lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) +
                                                  lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                        }

                    }

                    ItemStockRpt.qty_In = lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    ItemStockRpt.qty_Out = lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    ItemStockRpt.qty_Purchase = lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    ItemStockRpt.qty_PurchaseReturn = lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    ItemStockRpt.qty_Sales = lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    ItemStockRpt.qty_SalesReturn = lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);

                    ItemStockRpt.qty_CB = ItemStockRpt.qty_OB + ItemStockRpt.qty_Purchase - ItemStockRpt.qty_PurchaseReturn -
                                          ItemStockRpt.qty_Sales + ItemStockRpt.qty_SalesReturn + ItemStockRpt.qty_In - ItemStockRpt.qty_Out;
                    ItemStockRpt.Net_qty_CB = ItemStockRpt.qty_CB;
                    if (selectedItem.stock_type == 3)
                    {
                        ItemStockRpt.qty_OB = 0;
                        ItemStockRpt.Net_qty_CB = 0;
                    }
                    #region Stock_With_Free_Qty
                    if (selectedItem.stock_type != 3)
                    {
                        if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                        {
                            ItemStockRpt.qty_In_free = lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            ItemStockRpt.qty_Out_free = lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            ItemStockRpt.qty_Purchase_free = lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            ItemStockRpt.qty_PurchaseReturn_free = lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            ItemStockRpt.qty_Sales_free = lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            ItemStockRpt.qty_SalesReturn_free = lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);

                            ItemStockRpt.qty_CB_free = (ItemStockRpt.qty_OB_free + ItemStockRpt.qty_Purchase_free - ItemStockRpt.qty_PurchaseReturn_free -
                                          ItemStockRpt.qty_Sales_free + ItemStockRpt.qty_In_free - ItemStockRpt.qty_Out_free + ItemStockRpt.qty_SalesReturn_free);
                            ItemStockRpt.Net_qty_CB = ItemStockRpt.qty_CB + ItemStockRpt.qty_CB_free;
                        }
                    }
                    else
                    {
                        ItemStockRpt.qty_CB = 0;
                        ItemStockRpt.Net_qty_CB = 0;
                    }
                    #endregion
                    ItemStockRpt.amount_OB = Convert.ToDecimal(0.00);
                    ItemStockRpt.amount_Purchase = lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    ItemStockRpt.amount_PurchaseReturn = lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    ItemStockRpt.amount_Sales = lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    ItemStockRpt.amount_SalesReturn = lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);

                    ItemStockRpt.amount_In = lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    ItemStockRpt.amount_Out = lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);

                    if (selectedItem.stock_type != 2)
                    {
                        ItemStockRpt.selling_rate = selectedItem.selling_rate;
                        ItemStockRpt.lc = selectedItem.lc ?? 0;
                    }
                    if (selectedItem.stock_type == 2)
                    {
                        if (itmUom == selectedItem.unit)
                        {
                            ItemStockRpt.amount_OB = (ItemStockRpt.qty_OB + (ItemStockRpt.qty_OB_free ?? 0)) * (ItemStockRpt.lc ?? 0);
                            ItemStockRpt.amount_CB = (ItemStockRpt.Net_qty_CB ?? 0) * (ItemStockRpt.lc ?? 0);
                        }
                        else
                        {
                            ItemStockRpt.selling_rate = GlobalUtil.Instance.getItemUOMSellingRate(selectedItem, ItemStockRpt.uom);
                            ItemStockRpt.amount_OB = (ItemStockRpt.qty_OB + (ItemStockRpt.qty_OB_free ?? 0)) * (ItemStockRpt.lc ?? 0);
                            ItemStockRpt.amount_CB = ItemStockRpt.Net_qty_CB * (ItemStockRpt.lc ?? 0);
                        }

                    }
                    if (selectedItem.stock_type == 1)
                    {
                        string fifo = GlobalProperty.Instance.SystemParameter.Where(s => s.SystemParameterID == (int)SystemParameters.StockValuationType).Select(s => s.Value).DefaultIfEmpty("1").First();

                        ItemStockRpt.amount_OB = GetStockValueForNonBatch(Convert.ToInt32(fifo), selectedItem, lstStockValueDB, itmUom, (ItemStockRpt.qty_OB ?? 0) + (ItemStockRpt.qty_OB_free ?? 0), "OB", fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0);
                        ItemStockRpt.amount_CB = GetStockValueForNonBatch(Convert.ToInt32(fifo), selectedItem, lstStockValueDB, itmUom, ItemStockRpt.Net_qty_CB ?? 0, "CB",  fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0);
                        if (Convert.ToInt32(fifo) == 1 || Convert.ToInt32(fifo) == 2 || Convert.ToInt32(fifo) == 3)
                        {
                            if((ItemStockRpt.Net_qty_CB ?? 0) > 0)
                                ItemStockRpt.lc = Math.Round((ItemStockRpt.amount_CB ?? 0) / (ItemStockRpt.Net_qty_CB ?? 0), GlobalProperty.Instance.CompanySettings.Currency_No_Of_DecimalPlace);

                        }

                    }
                    if ((ItemStockRpt.amount_OB ?? 0) < 0)
                        ItemStockRpt.amount_OB = 0;
                    if ((ItemStockRpt.Net_qty_CB ?? 0) < 0)
                        ItemStockRpt.Net_qty_CB = 0;
                    if ((ItemStockRpt.amount_CB ?? 0) < 0)
                        ItemStockRpt.amount_CB = 0;
                    if (selectedItem.stock_type == 2)
                    {
                        lstItemSaleView.Add(Common.Utilities.Extensions.DeepClone<Items_StockReports>(ItemStockRpt));
                    }
                }
                if (selectedItem.stock_type == 2)
                {
                    ItemStockRpt.qty_OB = lstItemSaleView.Sum(s => s.qty_OB ?? 0);
                    ItemStockRpt.qty_Purchase = lstItemSaleView.Sum(s => s.qty_Purchase ?? 0);
                    ItemStockRpt.qty_PurchaseReturn = lstItemSaleView.Sum(s => s.qty_PurchaseReturn ?? 0);
                    ItemStockRpt.qty_Sales = lstItemSaleView.Sum(s => s.qty_Sales ?? 0);
                    ItemStockRpt.qty_SalesReturn = lstItemSaleView.Sum(s => s.qty_SalesReturn ?? 0);
                    ItemStockRpt.qty_In = lstItemSaleView.Sum(s => s.qty_In ?? 0);
                    ItemStockRpt.qty_Out = lstItemSaleView.Sum(s => s.qty_Out ?? 0);
                    ItemStockRpt.qty_OB_free = lstItemSaleView.Sum(s => s.qty_OB_free ?? 0);
                    ItemStockRpt.qty_Purchase_free = lstItemSaleView.Sum(s => s.qty_Purchase_free ?? 0);
                    ItemStockRpt.qty_PurchaseReturn_free = lstItemSaleView.Sum(s => s.qty_PurchaseReturn_free ?? 0);
                    ItemStockRpt.qty_Sales_free = lstItemSaleView.Sum(s => s.qty_Sales_free ?? 0);
                    ItemStockRpt.qty_SalesReturn_free = lstItemSaleView.Sum(s => s.qty_SalesReturn_free ?? 0);
                    ItemStockRpt.qty_In_free = lstItemSaleView.Sum(s => s.qty_In_free ?? 0);
                    ItemStockRpt.qty_Out_free = lstItemSaleView.Sum(s => s.qty_Out_free ?? 0);
                    ItemStockRpt.qty_CB = lstItemSaleView.Sum(s => s.qty_CB ?? 0);
                    ItemStockRpt.qty_CB_free = lstItemSaleView.Sum(s => s.qty_CB_free ?? 0);
                    ItemStockRpt.Net_qty_CB = lstItemSaleView.Sum(s => s.Net_qty_CB ?? 0);
                    ItemStockRpt.amount_OB = lstItemSaleView.Sum(s => s.amount_OB ?? 0);
                    ItemStockRpt.amount_Purchase = lstItemSaleView.Sum(s => s.amount_Purchase ?? 0);
                    ItemStockRpt.amount_PurchaseReturn = lstItemSaleView.Sum(s => s.amount_PurchaseReturn ?? 0);
                    ItemStockRpt.amount_Sales = lstItemSaleView.Sum(s => s.amount_Sales ?? 0);
                    ItemStockRpt.amount_SalesReturn = lstItemSaleView.Sum(s => s.amount_SalesReturn ?? 0);
                    ItemStockRpt.amount_In = lstItemSaleView.Sum(s => s.amount_In ?? 0);
                    ItemStockRpt.amount_Out = lstItemSaleView.Sum(s => s.amount_Out ?? 0);
                    ItemStockRpt.amount_CB = lstItemSaleView.Sum(s => s.amount_CB ?? 0);
                    ItemStockRpt.BatchWiseStock = new List<Items_StockReports>();
                    ItemStockRpt.BatchWiseStock.AddRange(lstItemSaleView);
                }
                itemStockRpt.Add(ItemStockRpt);
            }
            sqlCmd = null;
            lstStockValueDB = null;
            return itemStockRpt;
        }
    }
}
