/*
 * Declares a lookup that returns ItemSalesTransactionService.TransactionInfo for the last
 * transaction, given a nullable date.
 */
using System;
using DG.EA.BL.services;

namespace DG.EA.BL.ItemTransactionHistory.Ports
{
    public interface IItemSalesTransactionService 
    {
        ItemSalesTransactionService.TransactionInfo GetLastTransaction(DateTime? transdate);
    }
}
