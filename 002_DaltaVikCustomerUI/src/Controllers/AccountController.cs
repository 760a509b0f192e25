	/*
	 * Serves the customer account pages: invoice search and lists, account history and aging,
	 * monthly purchase and payment lists, and scheduling, editing and cancelling payments. It also
	 * manages saved payment methods, adds cards through a vault redirect, and emails invoices.
	 * Each action calls InitLegacyEInfoState before its work and ClearLegacyEInfoState in a
	 * finally block, so the state is cleared on early returns and exceptions too. Session entries
	 * carry data between requests: "invRequest" holds the chosen invoices from
	 * InvoicePaymentRequest until PaymentSchedule removes it, and "CCInfo" and "UrlReferrer" carry
	 * card details and the return path from MethodCCAdd through the vault to MethodCCAddComplete.
	 * Most page actions then call AdjustCurrency and copy the session's currency symbol and minor
	 * units into ViewBag.
	 */
	using System; 
	using System.Collections.Generic; 
	using System.Linq; 
	using System.Web; 
	using System.Web.Mvc; 
	using DaltaVik.CustomerUI.Models; 
	using DG.DB; 
	using DG.CCP; 
	using Globals; 
	using static Globals.Configuration; 
	using Environment = Globals.Environment; 
	using DaltaVik.CustomerUI.Resources; 
	using DaltaVik.CustomerUI.Domain; 

	namespace DaltaVik.CustomerUI.Controllers
	{ 
		/// <summary>
		/// Page actions turn an ApplicationException into a redirect to Gateway Index. Actions
		/// called from scripts return false, "False" or 0 instead, and the two partial actions
		/// rethrow it. Any other exception type propagates from every action.
		/// </summary>
		public class AccountController : DGBaseController
		{ 
			//
			// GET: /Account/InvoiceSearch/
			public ActionResult InvoiceSearch(string Text) 
			{ 
				// No PageInfo values are set here, unlike the list actions, so every match goes
				// into one unpaged list.
				InvoiceItemList model = new InvoiceItemList(); 
				model.SearchText = Text; 
				model.ListTitle = ResStrings.INVOICES; 
				try 
				{ 
					// Must run before the access check and the database calls below; the finally
					// block always undoes it, including when the access check returns early.
					this.InitLegacyEInfoState(); 
					int iCustomerID = 0; 
					int iMasterCustomerID = 0; 
					int iFeatures = 0; 
					// On a failed check the action returns null, which MVC sends as an empty
					// response. The customer ID used in the query comes from this check's out
					// parameter, not from the request.
					if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ACCOUNTS, out iCustomerID, out iMasterCustomerID, out iFeatures)) 
						return null; 
					SQLString sqlString = new SQLString(); 
					// Wraps the text in % wildcards, so "123" becomes "%123%". A null Text becomes
					// "%%" because string.Format renders a null argument as empty.
					Text = string.Format("%{0}%", Text); 
					sqlString.Append("EXEC einfo_Account_GetInvoiceList_Find [@CustomerID], [@SearchText]"); 
					sqlString.addInt("@CustomerID", iCustomerID); 
					sqlString.addString("@SearchText", Environment.TrimStringToLength(Text, 255)); 
					Results myResults; 
					// If the call returns false, the loop is skipped and an empty list is rendered
					// with no error shown.
					if (Connection.ExecuteSQLStringWithRs(sqlString, out myResults)) 
					{ 
						// The reader advances only through MoveNext at the end of the loop body;
						// if that call is dropped, the loop never leaves the first row.
						while (myResults.HasMoreRecords()) 
						{ 
							InvoiceItem itm = new InvoiceItem(); 
							itm.InvoiceID = myResults.NZFieldValueID("InvoiceID"); 
							itm.InvoiceNumber = myResults.NZFieldValueString("InvoiceNumber"); 
							itm.InvoiceType = myResults.NZFieldValueString("TransactionType"); 
							itm.DocQInvoiceType = myResults.NZFieldValueInt("DocQInvoiceType"); 
							itm.PONumber = myResults.NZFieldValueString("PONumber"); 
							itm.InvoiceDate = myResults.NZFieldValueDateTime("InvoiceDate"); 
							itm.InvoiceDueDate = myResults.NZFieldValueDateTime("DueDate"); 
							itm.InvoiceTotal = myResults.NZFieldValueDouble("InvoiceTotal"); 
							itm.InvoiceDue = myResults.NZFieldValueDouble("Due"); 
							// Scheduled is read as an integer, and only a value of exactly 1
							// counts as true.
							itm.Scheduled = myResults.NZFieldValueInt("Scheduled") == 1; 
							itm.PaymentDate = myResults.NZFieldValueDateTime("PaymentDate"); 
							itm.PaymentID = myResults.NZFieldValueID("PaymentID"); 
							// Status is picked in order. No payment and a nonzero balance gives
							// Unpaid. A scheduled payment with a nonzero balance gives "Scheduled
							// - date" and marks the row editable. A zero balance gives Paid. Any
							// other row with a payment gives "Scheduled - date" but is not
							// editable. For example, PaymentID 0 with Due 0 skips the first branch
							// and ends as Paid. A negative balance counts as nonzero.
							if ((itm.PaymentID <= 0) && (itm.InvoiceDue != 0)) 
							{ 
								itm.InvoiceStatus = ResStrings.UNPAID; 
							} 
							else if ((itm.Scheduled) && (itm.InvoiceDue != 0)) 
							{ 
								// Editable is set only in this branch, so only scheduled payments
								// that still have money due can be edited.
								itm.Editable = true; 
								itm.InvoiceStatus = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(itm.PaymentDate, false); 
							} 
							else if (itm.InvoiceDue == 0) 
							{ 
								itm.InvoiceStatus = ResStrings.PAID; 
							} 
							else 
							{ 
								itm.InvoiceStatus = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(itm.PaymentDate, false); 
							} 
							model.Invoices.Add(itm); 
							myResults.MoveNext(); 
						} 
					} 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					// The finally block still runs after this redirect, so the legacy state is
					// cleared on the error path as well.
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				// Read after the AdjustCurrency call in the try block, so the view starts from
				// whatever that call left in the session.
				ViewBag.InitialSymbol = HttpContext.Session["CurrentCurrencySymbol"]; 
				ViewBag.InitialMinorUnits = HttpContext.Session["CurrentCurrencyMinorUnits"]; 
				// Search results render in the same "Invoices" view as the normal lists.
				return View("Invoices", model); 
			} 
			// 
			// GET: /Account/Invoices/ 
			public ActionResult Invoices(int Mode) 
			{ 
				// The full page always starts on page 1 with 10 rows. Later pages come from
				// InvoicesPartial.
				InvoiceItemList model = new InvoiceItemList(); 
				model.PageInfo.ItemsPerPage = 10; 
				model.PageInfo.CurrentPage = 1; 
				model.PageInfo.Mode = Mode; 
				// Unknown modes fall back to All. Only the local Mode is reset, so PageInfo.Mode
				// keeps the original value: Mode 5 leaves PageInfo.Mode at 5 while Load gets
				// InvoiceListMode.All.
				switch (Mode) 
				{ 
					case InvoiceListMode.All: 
						model.ListTitle = ResStrings.ALL_INVOICES; 
						break; 
					case InvoiceListMode.Last30Days: 
						model.ListTitle = ResStrings.WITHIN_LAST_30_DAYS; 
						break; 
					default: 
						model.ListTitle = ResStrings.ALL_INVOICES; 
						Mode = InvoiceListMode.All; 
						break; 
				} 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					// Load reads the invoices with the PageInfo set above, so it must be called
					// after the paging fields are assigned.
					model.Load(Mode); 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				ViewBag.InitialSymbol = HttpContext.Session["CurrentCurrencySymbol"]; 
				ViewBag.InitialMinorUnits = HttpContext.Session["CurrentCurrencyMinorUnits"]; 
				return View(model); 
			} 
			// 
			// GET: /Account/InvoicesPartial/ 
			public ActionResult InvoicesPartial(int Mode, int CurPage = 1, int PageSize = 10) 
			{ 
				// Page number and size come from the client. Mode is not normalised here, so it
				// reaches Load unchanged.
				InvoiceItemList model = new InvoiceItemList(); 
				model.PageInfo.ItemsPerPage = PageSize; 
				model.PageInfo.CurrentPage = CurPage; 
				model.PageInfo.Mode = Mode; 
				try 
				{ 
					this.InitLegacyEInfoState();
					model.Load(Mode); 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					// Rethrown rather than redirected, so the caller's request fails instead of
					// receiving a Gateway page as partial HTML.
					throw; 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				}
				ViewBag.InitialSymbol = HttpContext.Session["CurrentCurrencySymbol"]; 
				ViewBag.InitialMinorUnits = HttpContext.Session["CurrentCurrencyMinorUnits"]; 
				return PartialView("InvoicesPartial", model); 
			} 
			// 
			// GET: /Account/PaymentEdit/ 
			public ActionResult PaymentEditRecentInvoices(int id) 
			{ 
				// The three edit entry points differ only in BackURL, so the edit page's back link
				// returns to the list that opened it.
				ViewBag.BackURL = Url.Action("Invoices", "Account", new { Mode = InvoiceListMode.Last30Days }); 
				return this.PaymentEdit(id); 
			} 
			// 
			// GET: /Account/PaymentEdit/ 
			public ActionResult PaymentEditAllInvoices(int id) 
			{ 
				ViewBag.BackURL = Url.Action("Invoices", "Account", new { Mode = InvoiceListMode.All }); 
				return this.PaymentEdit(id); 
			} 
			// 
			// GET: /Account/PaymentEdit/ 
			public ActionResult PaymentEditAging(int id) 
			{ 
				ViewBag.BackURL = Url.Action("AccountAging", "Account"); 
				return this.PaymentEdit(id); 
			} 
			// 
			// GET: /Account/PaymentEdit/ 
			private ActionResult PaymentEdit(int id) 
			{ 
				// Loads a scheduled payment and shows it in the PaymentAdd view for editing.
				Payment model = new Payment(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					// LoadScheduled has to run before the ownership check because it fills
					// model.CustomerID. A payment belonging to another customer redirects to
					// Gateway before anything else is prepared.
					model.LoadScheduled(id); 
					if (Environment.Session.CustomerID != model.CustomerID) 
						return RedirectToAction("Index", "Gateway"); 
					// Finds the limit for the payment date. It starts at DateTime.MaxValue as a
					// short date string, and each invoice due earlier replaces it, clamped to
					// today. If today is the 10th and the invoices fall due on the 20th and the
					// 15th, minDate ends as the 15th. Round-tripping through short date strings
					// drops the time of day.
					string minDate = System.DateTime.MaxValue.ToShortDateString(); 
					foreach (var invoice in model.Invoices) 
					{ 
						if (invoice.DueDate < System.DateTime.Parse(minDate)) 
						{ 
							if (invoice.DueDate > DateTime.Today) 
								minDate = invoice.DueDate.ToShortDateString(); 
							else 
								minDate = DateTime.Today.ToShortDateString(); 
						} 
					} 
					// In the example above MaxDaysForPayment is 5. If any invoice is due today or
					// earlier, minDate is today and the value is 0. With no invoices minDate stays
					// at MaxValue, so the value is the number of days from today to it.
					if (System.DateTime.Parse(minDate) > DateTime.Today) 
						ViewBag.MaxDaysForPayment = (System.DateTime.Parse(minDate) - DateTime.Today).Days; 
					else 
						ViewBag.MaxDaysForPayment = 0; 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				// Renders the same view as a new payment, filled with the loaded scheduled
				// payment.
				return View("PaymentAdd", model); 
			} 
			// 
			// GET: /Account/PaymentAddSuccess/ 
			public ActionResult PaymentAddSucess(int id) 
			{ 
				// Target of the one-time card payment in MethodCCAddComplete. It only sets the
				// success flag and the Gateway back link, then goes through PaymentEdit, so the
				// ownership check applies here too.
				ViewBag.BackURL = Url.Action("Index", "Gateway"); 
				ViewBag.AddSuccess = true; 
				return this.PaymentEdit(id); 
			} 
			// 
			// POST: /Account/PaymentCancel/ 
			public bool PaymentCancel(int id) 
			{ 
				// Returns true when CancelScheduled completes. It returns false only when an
				// ApplicationException is thrown, and other exceptions propagate.
				Payment model = new Payment(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					model.CancelScheduled(id); 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					return false; 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return true; 
			} 
			// 
			// POST: /Account/Payment/ 
			public int PaymentSchedule(Payment payment) 
			{ 
				// Returns the new payment ID, or 0 when the access check fails or an
				// ApplicationException is thrown.
				int PaymentID = 0; 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					int iCustomerID = 0; 
					int iMasterCustomerID = 0; 
					int iFeatures = 0; 
					if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ACCOUNTS, out iCustomerID, out iMasterCustomerID, out iFeatures)) 
						return 0; 
					// Cancels the payment named by payment.PaymentID before scheduling the new
					// one, so saving an edit replaces the old schedule instead of adding a second
					// one.
					payment.CancelScheduled(payment.PaymentID); 
					PaymentID = einfo.Customer.SchedulePayment(payment.PaymentMethodID, payment.InvoiceIDs, payment.PaymentDate); 
					// The invoice selection is removed only after SchedulePayment returns. On an
					// exception it stays in the session, and the payment pages can rebuild from
					// it.
					Session.Remove("invRequest"); 
				} 
				catch (ApplicationException) 
				{ 
					return 0; 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return PaymentID; 
			} 
			// 
			// GET: /Account/Invoices/Pay 
			private ActionResult Payment(string ids, int accID = 0, int curPage = 1, int pageSize = 10) 
			{ 
				// Builds the PaymentAdd model for a comma-separated list of invoice IDs. Every
				// payment entry point ends here.
				Payment model = new Payment(); 
				model.PageInfo.CurrentPage = curPage; 
				model.PageInfo.ItemsPerPage = pageSize; 
				int totalCount = 0; 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					int iCustomerID = 0; 
					int iMasterCustomerID = 0; 
					int iFeatures = 0; 
					if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ACCOUNTS, out iCustomerID, out iMasterCustomerID, out iFeatures)) 
						return View("PaymentAdd", model); 
					List<einfo.Customer.CustomerInvoiceData> list; 
					// A curPage of 0 asks InvoiceDetails for every invoice with 0, 0. The three
					// selection entry points pass 0, so all chosen invoices are listed. Only
					// PaymentAll passes a real page.
					if(curPage != 0)
						list = einfo.Customer.InvoiceDetails(ids, out totalCount, model.PageInfo.CurrentPage, model.PageInfo.ItemsPerPage); 
					else
						list = einfo.Customer.InvoiceDetails(ids, out totalCount, 0, 0); 
					model.PageInfo.TotalItems = totalCount; 
					// PaymentTotal is the sum of DueAmount over the invoices returned, which is a
					// single page when paging is used.
					model.PaymentTotal = 0; 
					foreach (var invoice in list) 
					{ 
						PaymentInvoice m = new PaymentInvoice(); 
						m.DueDate = invoice.DueDate; 
						m.DueAmount = invoice.DueAmount; 
						m.InvoiceID = invoice.InvoiceID; 
						m.InvoiceNumber = invoice.InvoiceNumber; 
						model.PaymentTotal += invoice.DueAmount; 
						model.Invoices.Add(m); 
					} 
					// Same limit calculation as in PaymentEdit: the earliest due date not before
					// today.
					string minDate = System.DateTime.MaxValue.ToShortDateString(); 
					foreach (var invoice in model.Invoices) 
					{ 
						if (invoice.DueDate < System.DateTime.Parse(minDate)) 
						{ 
							if (invoice.DueDate > DateTime.Today) 
								minDate = invoice.DueDate.ToShortDateString(); 
							else 
								minDate = DateTime.Today.ToShortDateString(); 
						} 
					} 
					// When the limit is in the future, the default payment date is tomorrow. If
					// the earliest invoice is due in 5 days, the page opens on tomorrow with
					// MaxDaysForPayment 5. Otherwise it opens on today with 0.
					if (System.DateTime.Parse(minDate) > DateTime.Today) 
					{ 
						model.PaymentDate = DateTime.Today.AddDays(1); 
						ViewBag.MaxDaysForPayment = (System.DateTime.Parse(minDate) - DateTime.Today).Days; 
					} 
					else 
					{ 
						model.PaymentDate = DateTime.Today; 
						ViewBag.MaxDaysForPayment = 0; 
					} 
					// Preselects the payment method used last.
					model.PaymentMethodID = einfo.Customer.GetLastPaymentMethodUsed(); 
					// The IDs travel with the model so the posted form can give them back to
					// PaymentSchedule as InvoiceIDs.
					model.InvoiceIDs = ids; 
					// accID is set by MethodCCAddComplete after a new card is saved, and it is 0
					// otherwise.
					ViewBag.AccountID = accID; 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return View("PaymentAdd", model); 
			} 
			// 
			// POST: /Account/Invoices/Pay 
			public ActionResult InvoicePaymentRequest(InvoiceRequest invoiceRequest) 
			{ 
				// Stores the selection only when it has at least one ID, and returns true in every
				// case. The page then loads one of the *Payment GET actions, which read
				// "invRequest".
				ViewBag.BackURL = Url.Action("AccountAging", "Account"); 
				if (invoiceRequest != null && invoiceRequest.InvoiceIds != null && invoiceRequest.InvoiceIds.Length > 0) 
					Session.Add("invRequest", invoiceRequest); 
				return Json(true); 
			} 
			// 
			// GET: /Account/Payment 
			public ActionResult AgingPayment() 
			{ 
				// With no usable selection in the session, ids stays empty and Payment is called
				// with "". The entry is not removed here, so reloading the page shows the same
				// invoices until PaymentSchedule clears it.
				string ids = ""; 
				int accID = 0; 
				ViewBag.BackURL = Url.Action("AccountAging", "Account"); 
				if (Session["invRequest"] != null) 
				{ 
					InvoiceRequest request = (InvoiceRequest)Session["invRequest"]; 
					if (request != null && request.InvoiceIds != null && request.InvoiceIds.Length > 0) 
					{ 
						// The IDs are joined with commas, so [12, 15] becomes "12,15", the format
						// InvoiceDetails receives.
						ids = String.Join(",", request.InvoiceIds); 
						accID = request.AccID; 
					} 
				} 
				// Page 0 and size 0 list every selected invoice on one page.
				return Payment(ids, accID, 0, 0); 
			} 
			// 
			// GET: /Account/Payment 
			public ActionResult AllInvoicesPayment() 
			{ 
				string ids = ""; 
				int accID = 0; 
				// Same as AgingPayment. Only the back link differs, pointing to the All invoices
				// list.
				ViewBag.BackURL = Url.Action("Invoices", "Account", new { Mode = InvoiceListMode.All }); 
				if (Session["invRequest"] != null) 
				{ 
					InvoiceRequest request = (InvoiceRequest)Session["invRequest"]; 
					if (request != null && request.InvoiceIds != null && request.InvoiceIds.Length > 0) 
					{ 
						ids = String.Join(",", request.InvoiceIds); 
						accID = request.AccID; 
					} 
				} 
				return Payment(ids, accID, 0, 0); 
			} 
			// 
			// GET: /Account/Payment 
			public ActionResult RecentInvoicesPayment() 
			{ 
				string ids = ""; 
				int accID = 0; 
				// Same again, with the back link pointing to the last 30 days list.
				ViewBag.BackURL = Url.Action("Invoices", "Account", new { Mode = InvoiceListMode.Last30Days }); 
				if (Session["invRequest"] != null) 
				{ 
					InvoiceRequest request = (InvoiceRequest)Session["invRequest"]; 
					if (request != null && request.InvoiceIds != null && request.InvoiceIds.Length > 0) 
					{ 
						ids = String.Join(",", request.InvoiceIds); 
						accID = request.AccID; 
					} 
				} 
				return Payment(ids, accID, 0, 0); 
			} 
			// 
			// GET: /Account/Payment 
			public ActionResult PaymentAll(int accID = 0, int CurPage = 1, int PageSize = 10) 
			{ 
				// Pays every invoice that has no scheduled payment. The list is built as a
				// comma-separated string and not from a session selection.
				string ids = ""; 
				ViewBag.BackURL = Url.Action("Index", "Gateway"); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					// The scheduled IDs are removed from the full ID list below.
					List<int> list = einfo.Customer.ScheduledInvoiceIDs(); 
					foreach (int id in einfo.Customer.InvoiceIDs()) 
						ids += id.ToString() + ","; 
					// Drops the trailing comma, then wraps the string in commas so each ID sits
					// between two commas: 3, 5, 7 gives ",3,5,7,".
					if (ids.Length > 0) 
						ids = ids.Substring(0, ids.Length - 1); 
					ids = "," + ids + ","; 
					// Matching ",id," blanks only whole IDs, so removing 5 does not touch 15. With
					// 5 scheduled, ",3,5,7," becomes ",3,,7,".
					for (int count = 0; count < list.Count; count++) 
						ids = ids.Replace("," + list[count].ToString() + ",", ",,"); 
					// Repeats because a single Replace pass on ",,," leaves ",,". For example
					// ",,,7," becomes ",,7," and then ",7,".
					while (ids.IndexOf(",,") != -1) 
						ids = ids.Replace(",,", ","); 
					// A lone comma means nothing is left: no invoices gives ",," which collapses
					// to ",". Otherwise the outer commas are stripped, so ",3,7," gives "3,7".
					if (ids == ",") 
						ids = ""; 
					else if (ids.Length > 0) 
						ids = ids.Substring(1, ids.Length - 2); 
					// ViewBag lives for this request, so the value is still there for the view
					// rendered by Payment below.
					ViewBag.AccountID = accID; 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				// Called after the finally block has cleared the legacy state, because Payment
				// runs its own init and clear pair. Paging is passed through here, unlike the
				// selection entry points.
				return Payment(ids, accID, CurPage, PageSize); 
			} 
			// 
			// GET: /Account/AccountHistory/ 
			public ActionResult AccountHistory() 
			{ 
				// Shows the account's totals of payments and purchases by month.
				AccountHistoryList model = new AccountHistoryList(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					int iCustomerID = 0; 
					int iMasterCustomerID = 0; 
					int iFeatures = 0; 
					if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ACCOUNTS, out iCustomerID, out iMasterCustomerID, out iFeatures)) 
						return null; 
					einfo.Utils util = new einfo.Utils(); 
					Command cmd = new Command(); 
					// Web_AccountHistory is filtered by the customer ID from the access check.
					// Each row gives a month number, a year and the two totals.
					cmd.SetProcedure("Web_AccountHistory"); 
					cmd.AddInt("@CustomerID", iCustomerID); 
					Results myResults; 
					Connection.ExecuteCommandWithRs(cmd, out myResults); 
					while (myResults.HasMoreRecords()) 
					{ 
						AccountHistoryItem itm = new AccountHistoryItem(); 
						itm.Month = myResults.NZFieldValueInt("Month"); 
						itm.Year = myResults.NZFieldValueInt("Year"); 
						itm.Payments = myResults.NZFieldValueDouble("Payments"); 
						itm.Purchases = myResults.NZFieldValueDouble("Purchases"); 
						// The month name is taken from the month number in the row.
						itm.MonthName = DGUtils.GetMonthString(itm.Month); 
						model.AccountHistoryRow.Add(itm); 
						myResults.MoveNext(); 
					} 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return View(model); 
			} 
			// 
			// GET: /Account/AccountAging/ 
			public ActionResult AccountAging() 
			{ 
				// The full page always starts on page 1 with 10 rows. AccountAgingPartial serves
				// the other pages.
				AccountAgingList model = new AccountAgingList(); 
				model.PageInfo.ItemsPerPage = 10; 
				model.PageInfo.CurrentPage = 1; 
				try
				{ 
					this.InitLegacyEInfoState();
					// Load uses the PageInfo set above, so it must be called after the paging
					// fields are assigned.
					model.Load(); 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0);
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				}
				ViewBag.InitialSymbol = HttpContext.Session["CurrentCurrencySymbol"];
				ViewBag.InitialMinorUnits = HttpContext.Session["CurrentCurrencyMinorUnits"]; 
				return View(model); 
			} 
			// 
			// GET: /Account/AccountAgingPartial/ 
			public ActionResult AccountAgingPartial(int CurPage = 1, int PageSize = 10) 
			{ 
				// Page number and size come from the client and go straight into PageInfo before
				// Load.
				AccountAgingList model = new AccountAgingList(); 
				model.PageInfo.ItemsPerPage = PageSize; 
				model.PageInfo.CurrentPage = CurPage; 
				try
				{ 
					this.InitLegacyEInfoState();
					model.Load(); 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					// Rethrown for the same reason as in InvoicesPartial.
					throw; 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				ViewBag.InitialSymbol = HttpContext.Session["CurrentCurrencySymbol"]; 
				ViewBag.InitialMinorUnits = HttpContext.Session["CurrentCurrencyMinorUnits"]; 
				return PartialView("AccountAgingPartial", model); 
			} 
			// 
			// GET: /Account/Purchases/ 
			public ActionResult Purchases(int month, int year, int curPage = 1, int pageSize = 10) 
			{ 
				// Lists one month's purchases one page at a time, with the same status rules as
				// InvoiceSearch.
				InvoiceItemList model = new InvoiceItemList(); 
				model.PageInfo.ItemsPerPage = pageSize; 
				model.PageInfo.CurrentPage = curPage; 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					int iCustomerID = 0; 
					int iMasterCustomerID = 0; 
					int iFeatures = 0; 
					// The end of the month range wraps into the next year. Month 5 gives 6 in the
					// same year, and month 12 gives 1 with the year plus one.
					int nextMonth = month % 12 + 1; 
					int nextYear = year; 
					if (month == 12) 
						nextYear = year + 1; 
					einfo.Utils util = new einfo.Utils(); 
					Command cmd = new Command(); 
					// The access check runs after the command object is created but before any
					// parameter is added. On failure the action returns null.
					if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ACCOUNTS, out iCustomerID, out iMasterCustomerID, out iFeatures)) 
						return null; 
					cmd.SetProcedure("einfo_Account_GetAccountHistoryListPurchase_Paging", 8); 
					cmd.AddInt("@CustomerID", iCustomerID); 
					cmd.AddInt("@Year", year); 
					cmd.AddInt("@Month", month); 
					cmd.AddInt("@NextYear", nextYear); 
					cmd.AddInt("@NextMonth", nextMonth); 
					cmd.AddInt("@CurPage", model.PageInfo.CurrentPage); 
					cmd.AddInt("@PageSize", model.PageInfo.ItemsPerPage); 
					// TotalCount is an output parameter. It is read back after execution into
					// TotalItems, which drives the pager.
					cmd.AddInt("@TotalCount", model.PageInfo.TotalItems, Command.ParameterDirection.OUT); 
					Results myResults; 
					Connection.ExecuteCommandWithRs(cmd, out myResults); 
					model.PageInfo.TotalItems = cmd.NZParameterInt("@TotalCount"); 
					while (myResults.HasMoreRecords()) 
					{ 
						InvoiceItem itm = new InvoiceItem(); 
						itm.InvoiceID = myResults.NZFieldValueID("InvoiceID"); 
						itm.InvoiceNumber = myResults.NZFieldValueString("InvoiceNumber"); 
						itm.InvoiceType = myResults.NZFieldValueString("TransactionType"); 
						itm.InvoiceDate = myResults.NZFieldValueDateTime("InvoiceDate"); 
						itm.InvoiceDueDate = myResults.NZFieldValueDateTime("DueDate"); 
						itm.DocQInvoiceType = myResults.NZFieldValueInt("DocQInvoiceType"); 
						itm.PONumber = myResults.NZFieldValueString("PONumber"); 
						itm.InvoiceTotal = myResults.NZFieldValueDouble("InvoiceTotal"); 
						itm.InvoiceDue = myResults.NZFieldValueDouble("Due"); 
						itm.PaymentID = myResults.NZFieldValueID("PaymentID"); 
						// Same status rules as in InvoiceSearch: Unpaid, editable Scheduled, Paid,
						// or non-editable Scheduled.
						itm.Scheduled = myResults.NZFieldValueInt("Scheduled") == 1 ? true : false; 
						itm.PaymentDate = myResults.NZFieldValueDateTime("PaymentDate"); 
						if ((itm.PaymentID <= 0) && (itm.InvoiceDue != 0)) 
						{ 
							itm.InvoiceStatus = ResStrings.UNPAID; 
						} 
						else if ((itm.Scheduled) && (itm.InvoiceDue != 0)) 
						{ 
							itm.Editable = true; 
							itm.InvoiceStatus = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(itm.PaymentDate, false); 
						} 
						else if (itm.InvoiceDue == 0) 
						{ 
							itm.InvoiceStatus = ResStrings.PAID; 
						} 
						else 
						{ 
							itm.InvoiceStatus = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(itm.PaymentDate, false); 
						} 
						model.Invoices.Add(itm); 
						myResults.MoveNext(); 
					} 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
					// The list heading is the month name followed by the year, and the raw numbers
					// are kept for links to other pages.
					ViewBag.PurchaseListMonth = DGUtils.GetMonthString(month) + " " + year.ToString();
					ViewBag.PurchaseMonth = month;
					ViewBag.PurchaseYear = year;
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return View(model); 
			} 
			// 
			// GET: AccountController/Payments 
			public ActionResult Payments(int month, int year, int curPage = 1, int pageSize = 10) 
			{ 
				// Payments.Load reads the month's payments one page at a time. The month and year
				// also feed the page heading.
				Payments model = new Payments(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					model.Load(month, year, curPage, pageSize); 
					ViewBag.PaymentListMonth = DGUtils.GetMonthString(month) + " " + year.ToString();
					ViewBag.PaymentMonth = month;
					ViewBag.PaymentYear = year;
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return View(model); 
			} 
			// 
			// GET: /Account/PaymentView/ 
			public ActionResult PaymentView(int id) 
			{ 
				// Loads one payment by ID with Payment.Load and renders it in the read-only
				// "Payment" view.
				Payment model = new Payment(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					model.Load(id); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return View("Payment", model); 
			} 
			// 
			// GET: /Account/Invoices/ 
			public ActionResult Invoice(int id = 0) 
			{ 
				// The id defaults to 0 when the route does not supply one.
				Invoice model = new Invoice(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					model.Load(id); 
					// update currency symbols just in case 
					DGUtils.AdjustCurrency(((bool)(HttpContext.Session["MultiCurrencyEnabled"])) ? Connection.GetSingleDBValueNZInt("CurrencyID", "ARCustomers", "CustomerID = " + Environment.Session.CustomerID.ToString()) : 0); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return View(model); 
			} 
			// 
			// GET: /Account/MethodsManage 
			public ActionResult MethodsManage() 
			{ 
				// Lists the saved payment methods and keeps the page's return address available
				// for the add flow.
				PaymentMethods model = new PaymentMethods(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					// TempData keys ignore case, so "fromUrl" and "FromUrl" are the same entry.
					// Reading it marks it for removal, and Keep holds it for the next request,
					// where MethodAdd, MethodCCAdd and MethodCCAddComplete read it.
					if (TempData["fromUrl"] != null) 
					{
						string FromUrl = TempData["fromUrl"].ToString();
						if (FromUrl != null)
						{
							TempData["FromUrl"] = FromUrl;
							TempData.Keep("FromUrl");
						}
					}
					model.Load(); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return View(model); 
			} 
			// 
			// GET: /Account/PaymentMethod 
			public ActionResult PaymentMethod(int id) 
			{ 
				// Returns the method as JSON. AllowGet is needed because MVC rejects JSON results
				// on GET requests without it.
				PaymentMethod model = new PaymentMethod(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					model.Load(id); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("Index", "Gateway"); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return Json(model, JsonRequestBehavior.AllowGet); 
			} 
			// 
			// GET: /Account/MethodDelete/ 
			public bool MethodDelete(int id) 
			{ 
				// Returns true unless Delete throws an ApplicationException.
				PaymentMethod model = new PaymentMethod(); 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					model.Delete(id); 
				} 
				catch (ApplicationException) 
				{ 
					return false; 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return true; 
			} 
			// 
			// GET: /Account/MethodUpdate/ 
			public string MethodUpdate(PaymentMethod method) 
			{ 
				// Returns "True" or "False" as text, from bool.ToString.
				try 
				{ 
					this.InitLegacyEInfoState(); 
					// Moves the expiry to the first of its month. The next line moves it to that
					// month's last day: an expiry of the 15th of March becomes the 1st of March,
					// then the 1st of April, then the 31st of March. February ends on the 28th or
					// 29th as the year requires.
					method.ExpiresOn = DateTime.Parse(method.ExpiresOn.Month.ToString() + "/1/" + method.ExpiresOn.Year.ToString()); 
					method.ExpiresOn = method.ExpiresOn.AddMonths(1).AddDays(-1); 
					method.Save(); 
				} 
				catch (ApplicationException) 
				{ 
					return false.ToString(); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return true.ToString(); 
			} 
			// 
			// GET: /Account/MethodAdd/ 
			public int MethodAdd(PaymentMethod method) 
			{ 
				// Keep carries the return address past this request. The action returns the new
				// AccountID that Create leaves on the method, or 0 on an ApplicationException.
				try 
				{ 
					this.InitLegacyEInfoState(); 
					TempData.Keep("FromUrl"); 
					method.Create(); 
				} 
				catch (ApplicationException) 
				{ 
					return 0; 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return method.AccountID; 
			} 
			// 
			// GET: /Account/MethodCCAdd/ 
			[HttpPost] 
			public string MethodCCAdd(PaymentMethod method) 
			{ 
				// Starts adding a card. It collects the details into a CCObject, stores it in the
				// session and redirects to the card vault. MethodCCAddComplete finishes after the
				// vault returns.
				try 
				{ 
					this.InitLegacyEInfoState(); 
					TempData.Keep("FromUrl"); 
					// SaveMethod defaults to true. If the form sends the field, only "1" keeps the
					// card, and any other value makes this a one-time payment.
					bool SaveMethod = true; 
					if (Request.Form["SaveMethod"] != null) 
						SaveMethod = (Request.Form["SaveMethod"] == "1"); 
					CCObject obj = new CCObject(); 
					obj.Nickname = method.Nickname; 
					obj.CustomerName = einfo.Customer.CustomerName; 
					obj.NameOnAccount = method.NameOnAccount; 
					obj.Address = method.Address; 
					obj.City = method.City; 
					obj.State = method.State; 
					// For fr-CA or en-CA the postal code keeps letters and digits, since those
					// codes mix both. Every other language keeps digits only.
					obj.Zip = Environment.Session.UserLanguage.Equals("fr-CA") || Environment.Session.UserLanguage.Equals("en-CA") ? DGUtils.StripNonAlphaNumeric(method.Zip) : DGUtils.StripNonNumeric(method.Zip);
					obj.Phone = DGUtils.StripNonNumeric(method.Phone); 
					// Account types 6 and 7 are rejected with "False" before anything is stored in
					// the session.
					if (method.AccountTypeID == 6 || method.AccountTypeID == 7) 
						return false.ToString(); 
					// Stored before the redirect because MethodCCAddComplete can only get the card
					// details from the session.
					Session.Add("CCInfo", obj); 
					int VaultProviderID = Settings.CCVaultProviderID; 
					Processor processor = new Processor(obj, (Processor.enmVaultSystems)VaultProviderID, Environment.Company); 
					if (SaveMethod == false) 
					{ 
						// For a one-time payment the amount comes from the form. double.Parse
						// throws FormatException on bad text, which this catch does not handle.
						if (Request.Form["OneTimePaymentAmount"] != null) 
							obj.Amount = double.Parse(Request.Form["OneTimePaymentAmount"]); 
					} 
					// Saves the path and query of the page that posted, or null when the request
					// has no referrer, so completion can send the user back there.
					Session.Add("UrlReferrer", Request.UrlReferrer?.PathAndQuery); 
					string PaymentInvoiceIDs = ""; 
					if (Request.Form["PaymentInvoiceIDs"] != null) 
						PaymentInvoiceIDs = Request.Form["PaymentInvoiceIDs"]; 
					// Without a posted date, PaymentDate stays at DateTime's default value, and
					// that text is what goes into the return URL.
					DateTime PaymentDate = new DateTime(); 
					if ((Request.Form["PaymentDate"] != null) && (Request.Form["PaymentDate"].Length != 0)) 
						PaymentDate = DateTime.Parse(Request.Form["PaymentDate"]); 
					String url = Request.Url.ToString(); 
					// Swaps the last path segment for the completion action:
					// ".../Account/MethodCCAdd" becomes
					// ".../Account/MethodCCAddComplete?inv=12,15&date=...". The save flag is added
					// next.
					url = url.Substring(0, url.LastIndexOf('/') + 1) + "MethodCCAddComplete?inv=" + PaymentInvoiceIDs + "&date=" + PaymentDate.ToString(); 
					if (SaveMethod == true) 
						url = url + "&save=1"; 
					else 
						url = url + "&save=0"; 
					// Hands the return URL and save choice to the vault processor. "True" is
					// returned once this call completes.
					processor.RedirectToVault(url, SaveMethod); 
				} 
				catch (ApplicationException) 
				{ 
					return false.ToString(); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return true.ToString(); 
			} 
			// 
			// GET: /Account/MethodCCAddComplete/ 
			public ActionResult MethodCCAddComplete() 
			{ 
				// AccID stays 0 unless a card is saved. It is passed back to the payment page
				// below.
				int AccID = 0; 
				string FromURL = String.Empty; 
				try 
				{ 
					this.InitLegacyEInfoState(); 
					// FromURL is passed to every MethodsManage redirect in this action.
					if (TempData["FromUrl"] != null) 
						FromURL = TempData["FromUrl"].ToString(); 
					bool Save = false; 
					string InvoiceIDs = ""; 
					int VaultProviderID = Settings.CCVaultProviderID; 
					// If the vault provider is disabled, the response is not processed and the
					// user goes back to the methods page.
					if (!Settings.CCVaultProviderIsEnabled(VaultProviderID)) 
						return RedirectToAction("MethodsManage", "Account", new { fromURL = FromURL }); 
					if (Request.QueryString["save"] != null) 
						Save = (int.Parse(Request.QueryString["save"]) > 0); 
					if (Request.QueryString["inv"] != null) 
						InvoiceIDs = Request.QueryString["inv"]; 
					// Defaults to today only when the query string has no date.
					DateTime PaymentDate = DateTime.Today; 
					if (Request.QueryString["date"] != null) 
						PaymentDate = DateTime.Parse(Request.QueryString["date"]); 
					// The card details are removed from the session as soon as they are read, so a
					// second visit to this URL finds null and goes to the methods page.
					CCObject obj = (CCObject)Session["CCInfo"]; 
					Session.Remove("CCInfo"); 
					if (obj != null) 
					{ 
						Processor processor = new Processor(obj, (Processor.enmVaultSystems)VaultProviderID, Environment.Company); 
						// Gets the inverse of Save, so a one-time payment passes true. A false
						// result sends the user back to the methods page and nothing is recorded.
						if (processor.ProcessVaultResponse(!Save) == false) 
							return RedirectToAction("MethodsManage", "Account", new { fromURL = FromURL }); 
						// Strips dashes and x characters, then adds twelve X's in front:
						// "xxxx-xxxx-xxxx-1234" becomes "1234", then "XXXXXXXXXXXX1234".
						obj.MaskedCardNumber = obj.MaskedCardNumber.Replace("-", "").Replace("x", "").Replace("X", ""); 
						obj.MaskedCardNumber = "XXXXXXXXXXXX" + obj.MaskedCardNumber; 
						if (Save == true) 
						{ 
							// Saves the card, and the returned account ID is later given to the
							// referring payment page.
							AccID = einfo.Customer.AddCreditCard(obj.ChargeAccountTypeID, obj.NameOnAccount, obj.Address, obj.City, obj.State, obj.Zip, obj.Phone, obj.MaskedCardNumber, obj.ExpDate, obj.Nickname, obj.PaymentAccountID, VaultProviderID); 
						} 
						else 
						{ 
							// A one-time payment records the authorised amount against the posted
							// invoices and date, then goes straight to the success page. The
							// referrer handling below is skipped.
							int PaymentID = einfo.Customer.AddAuthorizedPayment(obj.ChargeAccountTypeID, obj.NameOnAccount, obj.Address, obj.City, obj.State, obj.Zip, obj.Phone, obj.MaskedCardNumber, obj.ExpDate, obj.Nickname, obj.PaymentAccountID, obj.TransactionNumber, obj.Amount, InvoiceIDs, PaymentDate); 
							return RedirectToAction("PaymentAddSucess", "Account", new { id = PaymentID }); 
						} 
					} 
					else 
						return RedirectToAction("MethodsManage", "Account", new { fromURL = FromURL }); 
				} 
				catch (ApplicationException) 
				{ 
					return RedirectToAction("MethodsManage", "Account", new { fromURL = FromURL }); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				// After a saved card, the user goes back to the page that started the flow. The
				// stored referrer is removed first, so it is used only once.
				if (Session["UrlReferrer"] != null) 
				{ 
					var urlPayInvoice = (string)Session["UrlReferrer"]; 
					Session.Remove("UrlReferrer"); 
					// With an invoice selection in the session, the new account ID is written into
					// it. The *Payment action that reads "invRequest" then passes it to Payment as
					// accID.
					if (Session["invRequest"] != null && Session["invRequest"] != "") 
					{ 
						InvoiceRequest request = (InvoiceRequest)Session["invRequest"]; 
						request.AccID = AccID; 
					} 
					else if (urlPayInvoice.IndexOf("?") == -1) 
						urlPayInvoice += "?accID=" + AccID.ToString(); 
					else 
						urlPayInvoice += "&accID=" + AccID.ToString(); 
					// Only local URLs are followed. Response.Redirect with true ends the response,
					// and any other URL falls through to the methods page.
					if (Url.IsLocalUrl(urlPayInvoice))
						Response.Redirect(urlPayInvoice, true);
				} 
				// Reached when no referrer was stored or it was not local.
				return RedirectToAction("MethodsManage", "Account", new { fromURL = FromURL }); 
			} 
			// 
			// GET: /Account/SendInvoice/ 
			public string SendInvoice(int invoiceID, string invoiceNumber, int docType, string emailAddress) 
			{ 
				// Asks the database to email one invoice, and returns "True" or "False" as text.
				try 
				{ 
					this.InitLegacyEInfoState(); 
					int iCustomerID = 0; 
					int iMasterCustomerID = 0; 
					int iFeatures = 0; 
					// Both checks must pass. Because || short-circuits, the second check runs only
					// after the first passes and overwrites its out values, so the customer ID
					// used below comes from einfo.Customer's check.
					if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ACCOUNTS, out iCustomerID, out iMasterCustomerID, out iFeatures) || 
					    !einfo.Customer.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ACCOUNTS, out iCustomerID, out iMasterCustomerID, out iFeatures)) 
						return false.ToString(); 
					SQLString sqlString = new SQLString(); 
					// The invoice number and email address are passed through TrimStringToLength
					// with 255 before they are bound. "True" is returned once ExecuteSQLString
					// completes without an ApplicationException.
					sqlString.Append("EXEC einfo_Account_InvoiceSendEmail [@DocQInvoiceTypeID], [@InvoiceID], [@CustomerID], [@InvoiceNumber], [@EmailAddress]"); 
					sqlString.addInt("@DocQInvoiceTypeID", docType); 
					sqlString.addInt("@InvoiceID", invoiceID); 
					sqlString.addInt("@CustomerID", iCustomerID); 
					sqlString.addString("@InvoiceNumber", Environment.TrimStringToLength(invoiceNumber, 255)); 
					sqlString.addString("@EmailAddress", Environment.TrimStringToLength(emailAddress, 255)); 
					Connection.ExecuteSQLString(sqlString); 
				} 
				catch (ApplicationException) 
				{ 
					return false.ToString(); 
				} 
				finally 
				{ 
					this.ClearLegacyEInfoState(); 
				} 
				return true.ToString(); 
			} 
		} 
	}
