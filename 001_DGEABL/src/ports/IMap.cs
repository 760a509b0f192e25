/*
 * Generic internal mapping from TIn to TOut, contravariant in its input and covariant in its
 * output.
 */
namespace DG.EA.BL.ports
{
	internal interface IMap<in TIn, out TOut>
	{
		TOut Map(TIn input);
	}
}
