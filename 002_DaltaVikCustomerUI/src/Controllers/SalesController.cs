/*
 * Serves the customer-facing sales pages. It shows sales orders, quotes, order and item lists and
 * shipments, and answers the page's JSON calls for equipment, categories, previous orders, price
 * recalculation, bill-to data and contacts. Each action builds a model object and loads it between
 * InitLegacyEInfoState and ClearLegacyEInfoState, with the clear in a finally block so it runs on
 * every exit. An ApplicationException sends the user to the Gateway index. The list actions record
 * in the user's session which list was viewed last, and SalesOrder and SalesQuote read that record
 * to decide where to send a user who may not open the requested order.
 */
using DaltaVik.CustomerUI.Models;
using DaltaVik.CustomerUI.Resources;
using DaltaVik.CustomerUI.Domain;
using static Globals.Environment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DaltaVik.CustomerUI.Controllers
    
{
    /// <summary>
    /// JSON results are built with JsonRequestBehavior.DenyGet, so MVC refuses to return them to a
    /// GET request. The JSON actions must therefore be called with POST.
    /// </summary>
    public class SalesController : DGBaseController
    {
        // The lists' state of the user, kept in the user's session.
        private static int _sessionBillToID { get { return (int)(GetKeyFromSession("SalesBillToID") ?? 0); } set { PutKeyInSession("SalesBillToID", value); } }
        /// <summary>
        /// Set to true by SalesOrders and to false by SalesOrderItems, and read when access is
        /// denied to pick the list to return to. It defaults to false, so a denial before either
        /// list was visited goes to the items list.
        /// </summary>
        private static bool _bIsSalesOrder { get { return (bool)(GetKeyFromSession("SalesIsSalesOrder") ?? false); } set { PutKeyInSession("SalesIsSalesOrder", value); } }
        /// <summary>
        /// Holds the Mode that SalesOrders received, saved before that action corrects unknown
        /// modes to Recent30. SalesOrderItems resets it to All.
        /// </summary>
        private static int _curListMode { get { return (int)(GetKeyFromSession("SalesListMode") ?? 0); } set { PutKeyInSession("SalesListMode", value); } }
        /// <summary>
        /// Holds the Mode that SalesOrderItems received, uncorrected. SalesOrders resets it to New.
        /// </summary>
        private static int _curItemsMode { get { return (int)(GetKeyFromSession("SalesItemsMode") ?? 0); } set { PutKeyInSession("SalesItemsMode", value); } }

        /// <summary>
        /// Exposes the stored bill-to ID, which is 0 when unset. Nothing in this controller reads
        /// or writes it.
        /// </summary>
        public static int SessionBillToID
        {
            get { return _sessionBillToID; }
            set { _sessionBillToID = value; }
        }

        /// <summary>
        /// Shows an existing order when id is positive, otherwise an empty add form. The access
        /// check runs only for positive ids, so id 0 always reaches Load(0, false) and the
        /// SalesOrderAdd view.
        /// </summary>
        public ActionResult SalesOrder(int id = 0)
        {
            SalesOrder sOrder = new SalesOrder();
            try
            {
                InitLegacyEInfoState();
                // A denied order sends the user back to the list recorded in session, with the
                // mode saved there, instead of showing an error.
                if (id > 0 && !sOrder.CanAccessSalesOrder(id))
                {
                    if (_bIsSalesOrder)
                    {
                        return RedirectToAction("SalesOrders", "Sales", new { Mode = _curListMode });
                    }
                    return RedirectToAction("SalesOrderItems", "Sales", new { Mode = _curItemsMode });
                }
                sOrder.Load(id, false);  // existing or new order

            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                // Runs on every exit, including the redirect returns inside try, so the legacy
                // state is cleared before any view is built.
                ClearLegacyEInfoState();
            }

            if (id > 0)
            {
                // This needs MultiCurrencyEnabled to be present in session, since unboxing a null
                // to bool throws.
                ViewBag.DisplayDisclaimer = (bool)GetKeyFromSession("MultiCurrencyEnabled") && sOrder.CurrencyID != 1;
                return View(sOrder);
            }

            // A new order has no currency of its own yet. Its initial currency, symbol and minor
            // units come from the logged-in customer's bill-to currency and are passed to the add
            // form.
            DGCurrencyData currencyData = DGUtils.GetBillToCurrency(Globals.Environment.Session.CustomerID);
            ViewBag.DisplayDisclaimer = (bool)GetKeyFromSession("MultiCurrencyEnabled") && currencyData.CurrencyID != 1;
            ViewBag.InitialCurrencyID = currencyData.CurrencyID;
            ViewBag.InitialSymbol = currencyData.Symbol;
            ViewBag.InitialMinorUnits = currencyData.MinorUnits;
            // The ship-to choice on item selection shows only in master mode and only when the
            // configuration option equals the string "1".
            ViewBag.ShowShipToOnItemSelect = Globals.Environment.Session.IsMasterMode && Globals.Configuration.GetOption("AllowMasterModeSalesOrderCreation") == "1";

            return View("SalesOrderAdd", sOrder);
        }

        /// <summary>
        /// Unlike SalesOrder, the access check always runs, even for id 0, and receives mode. The
        /// quote is loaded with Load's second argument true and rendered with the SalesOrder view.
        /// </summary>
        public ActionResult SalesQuote(int id = 0, int mode = 0)
        {
            SalesOrder sOrder = new SalesOrder();
            try
            {
                InitLegacyEInfoState();
                if (!sOrder.CanAccessQuote(id, mode))
                {
                    if (_bIsSalesOrder)
                    {
                        return RedirectToAction("SalesOrders", "Sales", new { Mode = _curListMode });
                    }
                    return RedirectToAction("SalesOrderItems", "Sales", new { Mode = _curItemsMode });
                }
                sOrder.Load(id, true);
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            ViewBag.DisplayDisclaimer = (bool)GetKeyFromSession("MultiCurrencyEnabled") && sOrder.CurrencyID != 1;
            return View("SalesOrder", sOrder);
        }

        /// <summary>
        /// Saves each posted order in turn and returns one response per order, in the order
        /// received.
        /// </summary>
        public ActionResult SalesOrderSaveMultiple(List<SalesOrder> allOrders)
        {
            List<Domain.DGSalesOrderResponse> Responses = new List<Domain.DGSalesOrderResponse>();
            try
            {
                InitLegacyEInfoState();
                int counter = 0;
                foreach (SalesOrder order in allOrders)
                {
                    Domain.DGSalesOrderResponse response = new Domain.DGSalesOrderResponse();
                    // A failed save leaves this response's IsSuccess not set to true and its
                    // OrderNumber unassigned, and the loop goes on to the next order.
                    try
                    {
                        response.OrderNumber = order.Save();
                        response.IsSuccess = true;
                    }
                    catch (ApplicationException)
                    {
                        // This order is answered as not saved; the others are still saved.
                    }
                    // The index is assigned after the save attempt, so failed orders still take a
                    // position. For example, with three orders where the second fails, the indexes
                    // are 0, 1 and 2, and index 1 is not marked successful.
                    response.Index = counter++;
                    response.ShipToName = order.ShipToName;
                    response.ShipToNumber = order.ShipToCustomerNumber;
                    Responses.Add(response);
                }
            }
            catch (ApplicationException exc)
            {
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // Any responses gathered before an outer failure are still returned.
            return Json(Responses, JsonRequestBehavior.DenyGet);
        }


        public ActionResult Shipment(int id)
        {
            // Non-positive ids redirect before any legacy state is set up or anything is loaded.
            if (id <= 0)
            {
                return RedirectToAction("Index", "Gateway");
            }

            SalesOrderShipment shipments = new SalesOrderShipment();
            try
            {
                InitLegacyEInfoState();
                shipments.Load(id);
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View(shipments);
        }

        /// <summary>
        /// Searches sales orders by text, with Load's second argument false, and renders the
        /// SalesOrders view without a message. Unlike SalesOrders, it leaves the session list state
        /// untouched.
        /// </summary>
        public ActionResult SalesOrderSearch(string Text)
        {
            SalesOrderList allOrders = new SalesOrderList();
            allOrders.SearchText = Text;
            allOrders.ListTitle = ResStrings.SALES_ORDERS;
            ViewBag.IsQuote = false;
            ViewBag.ShowMsg = false;
            ViewBag.Message = string.Empty;
            try
            {
                InitLegacyEInfoState();
                allOrders.Load(Text, false);
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View("SalesOrders", allOrders);
        }

        /// <summary>
        /// Lists sales orders for one mode, one page at a time. It can also show a thank-you
        /// message for orders that were just submitted.
        /// </summary>
        public ActionResult SalesOrders(int Mode, bool ShowMsg = false, string msgs = null, int CurPage = 1, int PageSize = 10)
        {
            SalesOrderList allOrders = new SalesOrderList();
            allOrders.PageInfo.CurrentPage = CurPage;
            allOrders.PageInfo.ItemsPerPage = PageSize;

            if (ShowMsg && msgs != null && msgs.Length > 0)
            {
                ViewBag.ShowMsg = true;
                // msgs holds orders joined by ";;;", each order being three fields joined by
                // "|||". For example, "A|||B|||C;;;D|||E|||F" gives the multiple-orders text
                // followed by "A" in bold over "B (C)", then "D" in bold over "E (F)". Entries
                // with fewer than three fields are skipped, but they still count toward choosing
                // the plural text.
                string[] orderMsgs = msgs.Split(new string[] { ";;;" }, StringSplitOptions.None);
                string fullMsg = orderMsgs.Length > 1 ? ResStrings.THANK_YOU_MULTIPLE_ORDERS_SUBMITTED_AND_WILL_BE_PROCESSED : ResStrings.THANK_YOU_YOUR_ORDER_HAS_BEEN_SUBMITTED_AND_WILL_BE_PROCESSED;
                for (int i = 0; i < orderMsgs.Length; i++)
                {
                    string[] parts = orderMsgs[i].Split(new string[] { "|||" }, StringSplitOptions.None);
                    if (parts.Length < 3)
                    {
                        continue;
                    }
                    // Every field is HTML-encoded because request text is being joined into an
                    // HTML message.
                    fullMsg += "<br /><b>" + HttpUtility.HtmlEncode(parts[0]) + "</b><br />" + HttpUtility.HtmlEncode(parts[1]) + " (" + HttpUtility.HtmlEncode(parts[2]) + ")";
                }
                ViewBag.Message = fullMsg;
            }

            // these 3 things are used to decide what do send back when user click on add new order button
            _bIsSalesOrder = true;
            // The raw Mode is saved before the switch below can change it.
            _curListMode = Mode;
            _curItemsMode = SalesOrderItemListMode.New;

            ViewBag.IsQuote = false;
            switch (Mode)
            {
                case SalesOrderListMode.All:
                    allOrders.ListTitle = ResStrings.ALL_SALES_ORDERS;
                    break;
                case SalesOrderListMode.QuotesNew:
                    allOrders.ListTitle = ResStrings.NEWLY_SUBMITTED;
                    ViewBag.IsQuote = true;
                    break;
                case SalesOrderListMode.Recent30:
                default:
                    allOrders.ListTitle = ResStrings.WITHIN_LAST_30_DAYS;
                    // Unknown modes fall through to Recent30, and Load receives the corrected
                    // value.
                    Mode = SalesOrderListMode.Recent30; // update mode in case it is not valid
                    break;
            }
            try
            {
                InitLegacyEInfoState();
                allOrders.Load(Mode, "");
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View(allOrders);
        }

        public ActionResult SalesOrderItems(int Mode, int CurPage = 1, int PageSize = 10)
        {
            // these 3 things are used to decide what do send back when user click on add new order button
            _bIsSalesOrder = false;
            // Mirrors SalesOrders in the other direction: a later denial returns to this items
            // list in the saved mode.
            _curListMode = SalesOrderListMode.All;
            _curItemsMode = Mode;

            SalesOrderItemList allItems = new SalesOrderItemList();
            allItems.PageInfo.CurrentPage = CurPage;
            allItems.PageInfo.ItemsPerPage = PageSize;
            switch (Mode)
            {
                case SalesOrderItemListMode.Picked:
                    allItems.ListTitle = ResStrings.PICKED_ITEMS;
                    break;
                case SalesOrderItemListMode.Shipped30:
                    allItems.ListTitle = ResStrings.SHIPPED_ITEMS_LAST_30_DAYS;
                    break;
                case SalesOrderItemListMode.BackOrdered:
                    allItems.ListTitle = ResStrings.BACK_ORDERED_ITEMS;
                    break;
                case SalesOrderItemListMode.Canceled:
                    allItems.ListTitle = ResStrings.CANCELED_ITEMS;
                    break;
                // default shares the New branch, so any unknown mode loads new items and Load gets
                // New.
                default:
                case SalesOrderItemListMode.New:
                    allItems.ListTitle = ResStrings.NEW_ITEMS;
                    Mode = SalesOrderItemListMode.New; // correct Mode in case we got an incorrect mode
                    break;
            }
            try
            {
                InitLegacyEInfoState();
                allItems.Load(Mode);
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View(allItems);
        }

        public ActionResult SalesOrderEquipment(string text)
        {
            EquipmentList allEquipments = new EquipmentList();
            try
            {
                InitLegacyEInfoState();
                // Loads all equipment matching text, limited by the EQUIPMENT rights feature, and
                // returns only the Equipments collection as JSON.
                allEquipments.Load(EquipmentListMode.All, text, true, Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            return Json(allEquipments.Equipments, JsonRequestBehavior.DenyGet);
        }

        public ActionResult SalesOrderCategories()
        {
            SalesOrderCategories categories = new SalesOrderCategories();
            try
            {
                InitLegacyEInfoState();
                // Returns the loaded Categories collection as JSON, not the wrapping object.
                categories.Load();
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(categories.Categories, JsonRequestBehavior.DenyGet);
        }

        public ActionResult SalesOrderPreviousOrders(string text)
        {
            SalesOrderList allOrders = new SalesOrderList();
            try
            {
                InitLegacyEInfoState();
                // Empty or null text loads all quotes. Any other text runs a search with Load's
                // second argument true.
                if (string.IsNullOrEmpty(text))
                {
                    allOrders.Load(SalesOrderListMode.QuotesAll, "");
                }
                else
                {
                    allOrders.Load(text, true);
                }
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // Each order gets its currency's symbol and minor units, looked up by CurrencyID, so
            // the caller can format amounts per order. This step runs after the finally block,
            // outside the legacy state.
            for (int i = 0; i < allOrders.SalesOrders.Count; i++)
            {
                DGCurrencyData data = DGUtils.GetCurrencyData(allOrders.SalesOrders[i].CurrencyID);
                allOrders.SalesOrders[i].Symbol = data.Symbol;
                allOrders.SalesOrders[i].MinorUnits = data.MinorUnits;
            }

            return Json(allOrders.SalesOrders, JsonRequestBehavior.DenyGet);
        }

        public ActionResult SalesOrderPreviousOrdersLast30()
        {
            SalesOrderList allOrders = new SalesOrderList();
            try
            {
                InitLegacyEInfoState();
                allOrders.Load(SalesOrderListMode.QuotesLast30Days, ""); // last 30 days with accessable items
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // Applies the same per-order currency lookup as SalesOrderPreviousOrders.
            for (int i = 0; i < allOrders.SalesOrders.Count; i++)
            {
                DGCurrencyData data = DGUtils.GetCurrencyData(allOrders.SalesOrders[i].CurrencyID);
                allOrders.SalesOrders[i].Symbol = data.Symbol;
                allOrders.SalesOrders[i].MinorUnits = data.MinorUnits;
            }
            return Json(allOrders.SalesOrders, JsonRequestBehavior.DenyGet);
        }

        /// <summary>
        /// Prices one item for a quantity and returns the new prices together with Idx, PriceID and
        /// ExtPriceID, which are echoed back unchanged.
        /// </summary>
        public ActionResult RecalcPrice(int ItemID, int Quantity, int Idx, string PriceID, string ExtPriceID)
        {
            SalesOrderItem itemWithNewPrices = new SalesOrderItem();
            try
            {
                InitLegacyEInfoState();
                itemWithNewPrices.RecalcItemPrice(ItemID, Quantity);
                // Quantity is assigned after RecalcItemPrice, so the JSON carries the requested
                // quantity whatever the recalculation set.
                itemWithNewPrices.Quantity = Quantity;
                itemWithNewPrices.Index = Idx;
                itemWithNewPrices.PriceID = PriceID;
                itemWithNewPrices.ExtPriceID = ExtPriceID;
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(itemWithNewPrices, JsonRequestBehavior.DenyGet);
        }

        public ActionResult SalesBillTo(string BillToID)
        {
            SalesOrderBillTo allDealers = new SalesOrderBillTo();
            try
            {
                InitLegacyEInfoState();
                // BillToID arrives as text and is parsed to an int before the bill-to data is
                // loaded.
                allDealers.Load(Int32.Parse(BillToID));
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(allDealers.BillTo, JsonRequestBehavior.DenyGet);
        }

        /// <summary>
        /// Returns contacts for a customer only when the user holds the EQUIPMENT right and the
        /// customer is in the logged-in customer's ship-to pick list.
        /// </summary>
        public ActionResult BuildContactsList(int CustomerID)
        {
            UserList userList = new UserList();
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT))
                {
                    // Without the right, the action returns an empty user list as JSON rather than
                    // an error.
                    return Json(userList, JsonRequestBehavior.DenyGet);
                }

                if (!userList.GetShipToPickList(Globals.Environment.Session.CustomerID).Contains(CustomerID))
                {
                    // A customer outside the pick list gets a redirect to the Gateway error page
                    // with InsufficientRights at Critical severity, not JSON.
                    return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.InsufficientRights, severityCode = SeverityCodes.Critical });
                }
                userList.LoadContactsForCustomer(CustomerID, 0);
            }
            catch (ApplicationException exc)
            {
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(userList, JsonRequestBehavior.DenyGet);
        }
    }
}
#pragma warning restore 1591
