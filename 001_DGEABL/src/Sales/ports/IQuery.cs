/*
 * Declares queries that return a result, either without parameters or from selector values.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface IQuery<out Tout>
    {
        Tout Execute();
    }

    internal interface IQuery<in TIn, out TOut>
    {
        TOut Execute(params TIn[] selector);
    }
}
