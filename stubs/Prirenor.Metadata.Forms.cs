// Stand-in for the missing product library Prirenor.Metadata.Forms: the forms metadata manager, which
// reads the forms (Prirenor.Metadata.Process.AdHoc.Form) kept in the in-memory metadata repository
// (Stubs.MetadataStore) by id or by the task/process they belong to.
namespace Prirenor.Metadata.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata.Process.AdHoc;

    public partial interface IFormsMetadataManager
    {
        /// <summary>The forms whose parent (task or process) is parentId; loadCode names the load profile.</summary>
        List<Form> GetByParentId(Guid parentId, string loadCode);

        /// <summary>A form by id (default when there is none); loadCode names the load profile.</summary>
        T GetForm<T>(Guid id, string loadCode);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class FormsMetadataManager : IFormsMetadataManager
    {
        public List<Form> GetByParentId(Guid parentId, string loadCode)
        {
            return Stubs.MetadataStore.Children<Form>(parentId);
        }

        public T GetForm<T>(Guid id, string loadCode)
        {
            return Stubs.MetadataStore.Get<T>(id);
        }
    }
}

namespace Prirenor.Metadata.Forms
{
    /// <summary>Forms facade.</summary>
    public partial interface IFormFacade
    {
    }

    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public partial class FormFacade : IFormFacade
    {
    }
}

namespace Prirenor.Metadata.Forms
{
    /// <summary>Which template of an entity a data request renders (the columns it shows).</summary>
    public enum TemplateType
    {
        Execution = 0,
        Base = 1,
        Buildin = 2
    }
}
