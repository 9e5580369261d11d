/*
 * Reference holder for the floating location icon: its text label, the dock for a spawned icon and
 * the per-type icon prefabs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Ixmezo
{
    public class ResourceLocationInfoLayout : MonoBehaviour
    {
        public TMP_Text _text;
        public Transform _resourceIconDock;
        public List<ResourceIconModelLayout> _resourceIconPrefabs;
    }
}
