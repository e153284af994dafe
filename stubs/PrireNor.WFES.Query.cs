// Stand-in for the missing product library PrireNor.WFES.Query: the kinds of query the query engine
// runs (plain entity data, cases, inbox...).
namespace PrireNor.WFES.Query
{
    public enum EQueryClass
    {
        Normal = 0,
        Default = 1,
        Cases = 2,
        Inbox = 3,
        ByActivity = 4,
        ByCase = 5,
        ByTask = 6
    }
}
