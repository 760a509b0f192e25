/*
 * Two generic query shapes: one with no input, and one taking a params array of selectors.
 */
namespace DG.EA.BL.ports
{
	internal interface IQuery<out Tout>
	{
		Tout Execute();
	}

	internal interface IQuery<in TIn, out TOut>
	{
		TOut Execute(params TIn[]selector);
	}
}
