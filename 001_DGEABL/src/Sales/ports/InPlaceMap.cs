/*
 * Declares a mapping method, InPlaceMap, that turns an input into an output.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface InPlaceMap<in TIn, out TOut>
    {
        TOut InPlaceMap(TIn input);
    }
}
