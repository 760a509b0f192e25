/*
 * Read-only view of a license's company, server identity and version.
 */
namespace DG.LM
{
    public interface ILM
    {
        string Company { get; }
        string ServerIdent { get; }
        string LicenseVersion { get; }
    }
}
