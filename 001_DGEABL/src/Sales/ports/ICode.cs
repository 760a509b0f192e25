/*
 * Declares the identifying and descriptive text properties shared by codes.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface ICode
    {
        string Code { get; }

        string Name { get; }
        string Description { get; }
        string Remarks { get; }
    }
}
