/*
 * Holds the widgets of one save slot entry: select and delete buttons, name, date and play-time
 * texts, and a localized population count.
 */
namespace Ixmezo.Ui
{
  using TMPro;
  using UnityEngine;
  using UnityEngine.Localization.Components;
  using UnityEngine.UI;

  public class SaveLoadUiElementLayout : MonoBehaviour
  {
    public Button _elementButton;
    public TMP_Text _elementNameText;
    public TMP_Text _elementDateText;
    public TMP_Text _elementTimePlayedText;
    public LocalizeStringEvent _elementPopulationCountText;
    public Button _deleteButton;
  }
}
