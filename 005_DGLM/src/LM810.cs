namespace DG.LM
{
}
