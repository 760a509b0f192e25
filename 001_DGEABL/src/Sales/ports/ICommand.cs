/*
 * Declares a single-action command that takes an input and returns nothing.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface ICommand<in Tin>
    {
        void Execute(Tin t);
    }
}
