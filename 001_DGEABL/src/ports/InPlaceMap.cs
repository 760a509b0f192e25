/*
 * Internal mapping shape like IMap, with its method named InPlaceMap.
 */
namespace DG.EA.BL.ports
{
	internal interface InPlaceMap<in TIn, out TOut>
	{
		TOut InPlaceMap(TIn input);
	}
}
