using Prirenor.DA.Defs;

namespace PrivaTo.Rest.oData.Utils.InputValidation
{
    /// <summary>
    /// Gives the validator for an attribute data type (SecurityInputValidatorFactoryImpl).
    /// </summary>
    public interface ISecurityInputValidatorFactory
    {
        ISecurityInputValidator GetInstance(EDataType dataType);
    }
}
