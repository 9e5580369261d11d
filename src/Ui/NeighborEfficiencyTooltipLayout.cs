/*
 * Feeds an area efficiency value into a localised tooltip text. Awake caches the "_areaEfficiency"
 * FloatVariable from the text's string reference, and SetEfficiencyValue writes to it, which
 * updates the displayed text.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Ixmezo.Ui
{
    public class NeighborEfficiencyTooltipLayout : MonoBehaviour
    {
        [SerializeField]
        private LocalizeStringEvent _woodcutterEfficiencyText;

        private FloatVariable _areaEfficiencyLocalisationVariable;

        private void Awake()
        {
            _areaEfficiencyLocalisationVariable = _woodcutterEfficiencyText.StringReference["_areaEfficiency"] as FloatVariable;
        }

        public void SetEfficiencyValue(float areaEfficiency)
        {
            _areaEfficiencyLocalisationVariable.Value = areaEfficiency;
        }
    }
}
