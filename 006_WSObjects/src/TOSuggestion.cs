/*
 * A transfer-order suggestion: its text, an all-in-one-bin flag, and the warehouse, bin and item.
 */
namespace WSObjects
{
    public class TOSuggestion
    {
        public WSTypes.String_ex Suggestion;
        public WSTypes.Bool_ex AllInOneBin;
        public WSTypes.eaCodeType Warehouse;
        public WSTypes.eaCodeType Bin;
        public WSTypes.eaCodeType Item;
    }
}
