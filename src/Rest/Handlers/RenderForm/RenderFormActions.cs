/*
 * Names of the two offline form actions the render form handler knows.
 */
namespace PrivaTo.Rest.Handlers.RenderForm
{
    internal enum RenderFormActions
    {
        OfflineForms,
        FormsOffline
    }
}
