/*
 * Splits an invoice total into a schedule of dated instalments and checks a schedule that may have
 * been edited. CreateSchedule rebuilds Payments from a count, a date range and a total. It spaces
 * the dates evenly, floors each share to cents and adds the rounding remainder to the last
 * payment. ValidateSchedule then checks the current list against the same dates and total,
 * collecting error keys instead of throwing. Callers read and change the list through Payments.
 */
using DG.DB;
using DG.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.EA.BL
{
    public class CoARAPSchedulePayment
    {
        /// <summary>
        /// One-based position in the schedule; ValidateSchedule orders payments by this value when
        /// checking that dates run in sequence.
        /// </summary>
        public int NthPayment { get; set; } = 1;

        public DateTime Date { get; set; } = DateTime.MinValue;

        public currency Amount { get; set; } = (currency)0M;

        public bool Edited { get; set; } = false;
    } // class CoARAPSchedulePayment

    public class CoARAPSchedule : ICoCollectable
    {
        private List<CoARAPSchedulePayment> _Payments;
        public List<CoARAPSchedulePayment> Payments
        {
            get { return this._Payments; }
        }

        public int NumberOfPayments
        {
            get
            {
                return this._Payments.Count;
            }
        }

        public CoARAPSchedule()
        {
            this._Payments = new List<CoARAPSchedulePayment>();
        } // CoARAPSchedule()

        /// <summary>
        /// Returns false and leaves Payments unchanged when the count is outside 1 to 60, when the
        /// total is not positive, or when the due date comes before the create date and more than
        /// one payment is asked for. A single payment may fall due before the create date, because
        /// the last payment always takes dueDate. Example: total 100.00, 3 payments, a 30-day
        /// range: jump is 10 days, so the payments fall on days 10 and 20, and the third on
        /// dueDate; each share is floor(3333.33)/100 = 33.33, the sum is 99.99, and the last
        /// payment becomes 33.34.
        /// </summary>
        public bool CreateSchedule(int numberOfPayments, DateTime createDate, DateTime dueDate, currency totalAmount)
        {
            if (numberOfPayments < 1 || numberOfPayments > 60)
            {
                return false;
            }

            if (dueDate < createDate && numberOfPayments != 1)
            {
                return false;
            }

            if ((double)totalAmount <= 0)
            {
                return false;
            }

            double days = (dueDate - createDate).TotalDays;
            double jump = days / numberOfPayments;

            currency amount = (currency)(Math.Floor(((double)totalAmount / numberOfPayments) * 100) / 100);

            _Payments = new List<CoARAPSchedulePayment>();
            for (int i = 0; i < numberOfPayments; i++)
            {
                // The create date is truncated to midnight before the offset is added, and the
                // result is truncated again, so every date except the last has no time part; the
                // last keeps dueDate exactly as given.
                DateTime paymentDate = createDate.Date.AddDays(jump * (i + 1)).Date;
                if (i == numberOfPayments - 1)
                {
                    paymentDate = dueDate;
                }

                Payments.Add(new CoARAPSchedulePayment
                {
                    NthPayment = i + 1,
                    Date = paymentDate,
                    Amount = amount
                });

            }

            // The amounts are summed as double and cast back; any gap from the floored shares goes
            // onto the last payment, so the amounts add up to totalAmount.
            currency sum = (currency)Payments.Sum(x => (double)x.Amount);
            if (sum != totalAmount)
            {
                _Payments.Last().Amount += totalAmount - sum;
            }

            return true;
        } // CreateSchedule()

        /// <summary>
        /// errors is always replaced with a new list. An empty schedule passes. nthpayment is
        /// written only when dates go backwards, and then holds the NthPayment of the first payment
        /// that is out of order. Each check adds at most one key, and true means no key was added.
        /// </summary>
        public bool ValidateSchedule(DateTime createDate, DateTime dueDate, currency totalAmount, ref List<string> errors, ref int nthpayment)
        {
            errors = new List<string>();

            if (_Payments.Count > 0)
            {
                currency sum = (currency)_Payments.Sum(x => (double)x.Amount);

                if (totalAmount != sum)
                {
                    errors.Add("ScheduleAmountsDoNotEqualTotalAmount");
                }

                DateTime lastdate = DateTime.MinValue;
                foreach (CoARAPSchedulePayment payment in _Payments.OrderBy(x => x.NthPayment))
                {
                    
                    // Equal dates pass this check; the duplicate check below catches them.
                    if(lastdate > payment.Date)
                    {
                        errors.Add("DueDateForPaymentNumberXIsNotSequential");
                        nthpayment = payment.NthPayment;
                        break;
                    }

                    lastdate = payment.Date;
                }

                // Groups by the full DateTime, so two payments on the same day with different
                // times are not counted as duplicates.
                if(_Payments.GroupBy(x => x.Date).Where(group => group.Count() > 1).Count() > 0)
                {
                    errors.Add("PaymentDateDuplicatedInSchedule");
                }

                if (_Payments.Min(x => x.Date) < createDate)
                {
                    errors.Add("ScheduledPaymentsCannotBeDuePriorToInvoiceDate");
                }

                if (_Payments.Max(x => x.Date) > dueDate)
                {
                    errors.Add("AllScheduledPaymentsMustBeBeforeDueDate");
                }
            }

            return errors.Count == 0;
        } // ValidateSchedule()

    } // class CoARAPSchedule
} // namespace DG.EA.BL
