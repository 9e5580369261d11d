/*
 * Holds a button, its icon and a resource type excluded from serialization.
 */
using UnityEngine.UI;

namespace Ixmezo.Ui
{
  using Ixmezo.Types;
  using UnityEngine;

  public class ResourceButtonLayout : MonoBehaviour
  {
    public Button _button;
    public Image _icon;

    [System.NonSerialized]
    public ResourceType _resourceType;
  }
}
