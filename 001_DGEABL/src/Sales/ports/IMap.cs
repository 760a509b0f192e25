/*
 * Declares a conversion from one input value to an output value.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface IMap<in TIn, out TOut>
    {
        TOut Map(TIn input);
    }
}
