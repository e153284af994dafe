// Stand-in for the missing product library Prirenor.Interfaces.Multilanguage.Model: the parameter
// entities whose values can be translated.
namespace Prirenor.Interfaces.Multilanguage.Model
{
    public partial class ParameterEntityLocalization
    {
        public int IdEntity { get; set; }
        public string Name { get; set; }
    }
}
