/*
 * Outcome values of a transfer scan: a result code, a go-back value and next-step text.
 */
namespace WSObjects
{
    public class TOScanResults
    {
        public WSTypes.Int_ex Results;
        public WSTypes.Int_ex GoBack;
        public WSTypes.String_ex DoNext;
    }
}
