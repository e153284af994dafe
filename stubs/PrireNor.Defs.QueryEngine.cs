// Stand-in for the missing product library PrireNor.Defs.QueryEngine: the query engine's internal
// parameter names.
namespace PrireNor.Defs.QueryEngine
{
    public enum EQueryEngineInternalParam
    {
        RunStatus,
        ProcessStatus,
        Users,
        Radnumber,
        EntityKey,
        AppId,
        ClassId,
        ProcessId,
        CategoryId,
        UserFullname,
        UserName,
        UserPositionId,
        CreationDate
    }
}
