/*
 * Key generations; LMBase.GetLMVersion reports vNONE unless a subclass overrides it.
 */
namespace DG.LM
{
    internal enum LMVersion { vNONE, v550, v604, v810, v850 };
}
