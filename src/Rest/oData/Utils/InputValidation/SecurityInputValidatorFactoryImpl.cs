using System.Collections.Generic;
using Prirenor.DA.Defs;
using Prirenor.Injection;
using Prirenor.Injection.Attributes;
using Prirenor.Injection.Factories;
using static Prirenor.Injection.Factories.Bind;
using PrivaTo.Rest.oData.Utils.InputValidation.Validators;

namespace PrivaTo.Rest.oData.Utils.InputValidation
{
    /// <summary>
    /// Creates properly instance of validator, using as index the data type for the attribute
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    public class SecurityInputValidatorFactoryImpl : FactoryBase<EDataType, ISecurityInputValidator>, ISecurityInputValidatorFactory
    {
        public SecurityInputValidatorFactoryImpl(IDependencyInjector injector)
            : base(injector)
        {
        }

        /// <summary>
        /// A new dictionary is built on every read of Types. Real maps to FloatValidator (float),
        /// while Numeric maps to RealValidator (double). Currency and Decimal share
        /// DecimalValidator, and BigInt and BigInteger share BigIntValidator. An EDataType not
        /// listed here has no validator binding.
        /// </summary>
        protected override Dictionary<EDataType, TypeBinding<ISecurityInputValidator>> Types => new Dictionary<EDataType, TypeBinding<ISecurityInputValidator>>
        {
                // all attributes that refers to file -> FileValidator
                { EDataType.Blob, To<FileInputValidator>() },
                { EDataType.Image, To<FileInputValidator>() },
                { EDataType.File, To<FileInputValidator>() },

                // multilingual, shortText, mediumText, text, liteText and alfanumeric -> StringValidator
                { EDataType.Multilingual, To<StringInputValidator>() },
                { EDataType.Text, To<StringInputValidator>() },
                { EDataType.ShortText, To<StringInputValidator>() },
                { EDataType.MediumText, To<StringInputValidator>() },
                { EDataType.Alfanumeric, To<StringInputValidator>() },
                { EDataType.LiteText, To<StringInputValidator>() },

                // boolean -> BooleanValidator
                { EDataType.Boolean, To<BooleanInputValidator>() },

                // int and interger ->IntValidator
                { EDataType.Integer, To<IntValidator>() },
                { EDataType.Int, To<IntValidator>() },

                // bigInt -> BigIntValidator
                { EDataType.BigInt, To<BigIntValidator>() },

                // smallInt and bitInt -> SmallIntValidator
                { EDataType.SmallInt, To<SmallIntValidator>() },
                { EDataType.SmallInteger, To<SmallIntValidator>() },

                // Currency -> DecimalValidator
                { EDataType.Currency, To<DecimalValidator>() },

                // real -> FloatValidator
                { EDataType.Real, To<FloatValidator>() },
                { EDataType.Numeric, To<RealValidator>() },

                // bigInteger --> BigIntValidator
                { EDataType.BigInteger, To<BigIntValidator>() },

                // decimal -> DecimalValidator
                { EDataType.Decimal, To<DecimalValidator>() },

                // date and dateTime and preDateTime -> DateTimeValidator
                { EDataType.Date, To<DateTimeValidator>() },
                { EDataType.DateTime, To<DateTimeValidator>() },

                // guid -> GuidValidator
                { EDataType.Guid, To<GuidValidator>() }
        };
    }
}
