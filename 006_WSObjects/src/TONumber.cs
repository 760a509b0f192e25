/*
 * Pairs a transfer order's numeric ID with its number text.
 */
namespace WSObjects
{
    public class TONumber
    {
        public int TOID;
        public string TONum;

        public TONumber()
        {

        }
    }
}
