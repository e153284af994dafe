// Stand-in for the missing product library Prirenor.Catalog: the types of the objects of the metadata
// catalog (the objType / objTypeName of the BABIZAGICATALOG table).
namespace Prirenor.Catalog
{
    public enum Objects
    {
        none = 0,
        Entity = 1,
        Attribute = 2,
        workflow = 3,
        Process = 4,
        Task = 5,
        Form = 6,
        Rule = 7,
        Interface = 8,
        InterfaceEnvironment = 9,
        Provider = 10,
        Job = 11,
        Theme = 12,
        CollectorThresholds = 13,
        Search = 14,
        MySearch = 15,
        Shortcut = 16,
        ProcessShortcut = 17,
        CollectionEntity = 18,
        VirtualCollection = 19,
        N_Nvirtual = 20,
        N_Nvirtualmr = 21,
        RPA = 22
    }
}
