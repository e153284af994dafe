/*
 * Numbered process kinds; values start at 1, so default(ProcesType), which is 0, matches no
 * member.
 */
namespace PrivaTo.Rest.oData.Utils.Utils
{
    public enum ProcesType
    {
        Process = 1,
        Plan = 2,
        Liveprocess = 3
    }
}
