/*
 * Generic internal command that consumes a Tin and returns nothing; it is contravariant in Tin.
 */
namespace DG.EA.BL.ports
{
	internal interface ICommand<in Tin>
	{
		void Execute(Tin t);
	}
}
