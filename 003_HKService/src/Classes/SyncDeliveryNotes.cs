/*
 * Turns delivery notes fetched from HK into local supplier orders through PCKassaAPI and reports
 * each processed note to HK as done. A note is saved only when every article number resolves to a
 * local item. It then becomes one SupplierOrder with one row per article and is marked at HK with
 * MarkDeliveryOk. The static savedNotMarked set remembers notes whose order was saved but not yet
 * marked. This lets a later Sync, even on a new instance, retry only the marking instead of saving
 * the order again.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Models;
using BRILEVIO.Models.Delivery;
using PCKassaAPI;
using RestSharp;

#endregion

namespace HKService.Classes
{
    public class SyncDeliveryNotes
    {
        private readonly PCKassaAPI.PCKassaAPI api;
        private readonly Store store;
        private ErrorLogger el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        private RestClient restClient;
        /// <summary>
        /// Static, so it is shared by every instance in the process. An id is added after its order
        /// is saved and removed only when MarkDeliveryOk gets a 200.
        /// </summary>
        private static readonly HashSet<int> savedNotMarked = new HashSet<int>();

        public SyncDeliveryNotes(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            this.store = store;
            _cs = settings;
            _ss = ss;
            _login = login;
            
            restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, this.store.Id);
            api = new PCKassaAPI.PCKassaAPI(settings.PcKassaDir, DbConnectionType.Local);
            
            el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PCKassaHKService\\SyncDeliveryNotesClass.txt", restClient, store.Id, _ss.LicenseKey);
        }

        public void Sync()
        {
            // Null when no client was created or the fetch did not return 200; in that case Sync
            // does nothing.
            var deliveryNotes = GetDeliverynotes();

            if (deliveryNotes != null)
            {
                foreach (var deliverynote in deliveryNotes)
                {
                    try
                    {
                        if (deliverynote != null)
                        {
                            // The order for this note was already saved, so only the marking is
                            // retried.
                            if (savedNotMarked.Contains(deliverynote.Id))
                            {
                                MarkDeliveryOk(deliverynote.Id);
                                continue;
                            }
                            //Check if item exists
                            var allExist = false;
                            // allExist stays false for a note with no articles, so such a note
                            // goes to the error branch. existingItem ends as the last article's
                            // item, and its Supplier is used for the whole order.
                            Item existingItem = null;
                            foreach (var a in deliverynote.Articles)
                            {
                                // Stops at the first article number not found locally.
                                existingItem = api.GetItemByItemNumber(a.ArticleNumber);
                                if (existingItem == null)
                                {
                                    allExist = false;
                                    break;
                                }

                                allExist = true;
                            }
                            // The order's Note holds the delivery number, and its date is local
                            // time, not UTC.
                            if (allExist)
                            {
                                //Create new supplier order
                                var suplierOrder = new SupplierOrder
                                {
                                    IsPayed = false,
                                    Note = deliverynote.DeliveryNumber,
                                    Orderdate = DateTime.Now,
                                    SupplierOrderRows = GetSupplierOrderRows(deliverynote.Articles)
                                };


                                //Save the order
                                api.SaveSupplierOrder(suplierOrder, existingItem.Supplier);
                                if (_cs.DetailedLoggingEnabled)
                                {
                                    el.LogInfo("Suplierorder saved", _cs.DetailedLoggingEnabled);
                                }
                                // Added before marking, so if MarkDeliveryOk throws or gets a
                                // status other than 200, the next Sync only retries the mark.
                                savedNotMarked.Add(deliverynote.Id);
                                MarkDeliveryOk(deliverynote.Id);
                            }
                            else
                            {
                                // Logged under LoggingEnabled, not the detailed flag.
                                el.LogError("Supplier order not saved. All items do not exists.", _cs.LoggingEnabled);
                            }
                        }
                        else
                        {
                            el.LogError("Deliverynote is null.", _cs.LoggingEnabled);
                        }
                    }
                    catch (Exception ex)
                    {
                        el.LogError(ex, "SaveSupplierOrder", _cs.LoggingEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up each article's item again and overwrites its description, buy price, sell price
        /// and barcode with the delivery values before attaching it to a row. A missing
        /// ResellerPrice becomes 0, and Discount is stored as the string "0".
        /// </summary>
        private List<SupplierOrderRow> GetSupplierOrderRows(List<Article> articles)
        {
            var supplierOrderRowsList = new List<SupplierOrderRow>();
            foreach (var article in articles)
            {
                var item = api.GetItemByItemNumber(article.ArticleNumber);

                //Get the correct item
                item.Description = article.Description;
                item.BuyPrice = article.ResellerPrice ?? 0;
                item.SellPrice = article.CustomerPrice;
                item.Barcode = article.EanCode;

                var supplierOrderRow = new SupplierOrderRow();
                supplierOrderRow.AddedDateAndTime = DateTime.Now;
                supplierOrderRow.Discount = "0";
                supplierOrderRow.IsComment = false;
                supplierOrderRow.Quantity = article.Quantity;
                supplierOrderRow.Item = item;
                supplierOrderRow.SupplierOrderRowsUnique = GetUniqueRows(article.UniqueInfos);
                supplierOrderRowsList.Add(supplierOrderRow);
            }
            return supplierOrderRowsList;
        }

        private List<SupplierOrderRowUnique> GetUniqueRows(IEnumerable<BRILEVIO.Models.Delivery.UniqueInfo> uniqueInfos)
        {
            // Strips any run of single and double quotes from both ends of every field; for
            // example, '"Blue"' becomes Blue.
            return uniqueInfos.Select(x => new SupplierOrderRowUnique
            {
                Color = x.Color.Trim('\'','"'),
                FrameNumber = x.FrameNumber.Trim('\'', '"'),
                InsuranceNumber = x.InsuranceNumber.Trim('\'', '"'),
                KeyNumber = x.KeyNumber.Trim('\'', '"'),
                KeyTag = x.KeyTag.Trim('\'', '"'),
                Make = x.Make.Trim('\'', '"'),
                Model = x.Model.Trim('\'', '"'),
                Type = x.Type.Trim('\'', '"')
            }).ToList();
        }

        /// <summary>
        /// Returns null when no client could be created or the status is not 200. A 200 returns
        /// Data as it is.
        /// </summary>
        private IEnumerable<DeliveryNote> GetDeliverynotes()
        {
            if (_cs.DetailedLoggingEnabled)
            {
                el.LogInfo("Fetching deliverynotes", _cs.DetailedLoggingEnabled);
            }

            var client = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, store.Id);
            if (client == null)
                return null;
            var request = new RestRequest
                {
                    Method = Method.GET,
                    Resource = string.Format("/Delivery/?storeid={0}", store.Id),
                    RequestFormat = DataFormat.Json,
                };
            var response = client.Execute<List<DeliveryNote>>(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                if (_cs.DetailedLoggingEnabled)
                {
                    el.LogInfo("Deliverynotes Found", _cs.DetailedLoggingEnabled);
                }
                return response.Data;
            }
            if (_cs.DetailedLoggingEnabled)
            {
                el.LogInfo("No deliverynotes found", _cs.DetailedLoggingEnabled);
            }
            return null;
        }

        /// <summary>
        /// Sends a GET with the delivery id. Only a 200 removes the id from savedNotMarked; any
        /// other status is ignored, and the id is retried on the next Sync.
        /// </summary>
        private void MarkDeliveryOk(int deliveryId)
        {
            
            var client = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, store.Id);
            var request = new RestRequest
                {
                    Method = Method.GET,
                    Resource = string.Format("/Delivery/MarkDeliveryOk/?deliveryId={0}", deliveryId),
                    RequestFormat = DataFormat.Json,
                };
            var response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                savedNotMarked.Remove(deliveryId);
                if (_cs.DetailedLoggingEnabled)
                {
                    el.LogInfo("Deliverynote " + deliveryId + "marked as fetched", _cs.DetailedLoggingEnabled);
                }
            }
        }
    }
}
