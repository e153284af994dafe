// Stand-in for the missing product library Prirenor.WarmUp.Status: the states of a warm-up loader's steps.
namespace Prirenor.WarmUp.Status
{
    public enum LoaderStatus
    {
        Ready,
        Working,
        Done,
        Failed
    }
}
