/*
 * Declares two private enums nested in the partial converter class: eight numbered export stages
 * and a two-valued export flag.
 */
namespace MaterialConversion
{
    public partial class MaterialConverter
    {
        private enum ExportStep
        {
            Stage0 = 0,
            Stage1 = 1,
            Stage2 = 2,
            Stage3 = 3,
            Stage4 = 4,
            Stage5 = 5,
            Stage6 = 6,
            Stage7 = 7,
        }

        private enum ExportFlag
        {
            Value0 = 0,
            Value1 = 1,
        }
    }

}
