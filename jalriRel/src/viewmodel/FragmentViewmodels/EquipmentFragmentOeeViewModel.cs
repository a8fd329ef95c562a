/*
 * Holds only a fixed, untranslated title for the Oee view and loads no data.
 */
using System.Runtime.CompilerServices;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class EquipmentFragmentOeeViewModel
    {
        public string TitleString => "Oee";

        public EquipmentFragmentOeeViewModel()
        {
        }
    }
}
