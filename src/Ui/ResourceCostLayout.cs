/*
 * Holds the icon and text widgets of one resource cost entry.
 */
namespace Ixmezo.Ui
{
  using TMPro;
  using UnityEngine;
  using UnityEngine.UI;

  public class ResourceCostLayout : MonoBehaviour
  {
    public Image _icon;
    public TMP_Text _text;
  }
}
