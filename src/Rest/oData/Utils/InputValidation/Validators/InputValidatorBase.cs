/*
 * Helpers that the typed validators combine: an exact generic-type match, a runtime type test on
 * the value (false for null), and a parse hook that accepts everything unless overridden.
 */
using PrireNor.EntityManager;

namespace PrivaTo.Rest.oData.Utils.InputValidation.Validators
{
    public abstract class InputValidatorBase
    {
        protected static bool IsSameType<T, TR>()
        {
            return typeof(T) == typeof(TR);
        }

        protected static bool IsObjectWrapped<T, TR>(T t)
        {
            return (t is TR);
        }

        protected virtual bool CanBeParsed<T>(T t)
        {
            return true;
        }
    }
}
