using Prirenor.Injection.Factories;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic
{
    /// <summary>
    /// Builds the forms-designer action bound to a <see cref="FormsModelerAction"/>.
    /// </summary>
    public interface IFormsModelerActionsFactory : IFactory<FormsModelerAction, IFormsModelerAction>
    {
    }
}
