/*
 * Fills and shows an info panel for a selected resource location, and hides it for any other
 * selection status. On selection it sets the shared info layout's title to a fixed localized
 * entry. It also points the name text at the resource's localisation key and shows the resource
 * sprite.
 */
namespace Ixmezo.Ui
{
  using Ixmezo.Managers;
  using Ixmezo.Types;
  using UnityEngine;
  using UnityEngine.Localization;
  using UnityEngine.Localization.Components;
  using UnityEngine.UI;

  public class ResourceLocationInfoUiLayout : MonoBehaviour
  {
    [SerializeField] private LocalizeStringEvent _resourceNameText;
    [SerializeField] private Image _resourceIcon;

    private ResourceManager _resourceManager;
    private GameElementInfoUiLayout _gameElementInfoUiLayout;

    public void InitialiseDependencies(
      ResourceManager resourceManager, GameElementInfoUiLayout gameElementInfoUiLayout)
    {
      _resourceManager = resourceManager;
      _gameElementInfoUiLayout = gameElementInfoUiLayout;
    }

    public void SelectResourceLocation(ResourceLocation resourceLocation, SelectionStatusType selectionStatusType)
    {
      if (selectionStatusType == SelectionStatusType.SELECTED)
      {
        _gameElementInfoUiLayout.SetTitle(new LocalizedString
        {
          TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
          TableEntryReference = "RESOURCE_LOCATION_TITLE_BAR_TEXT"
        });
        _resourceNameText.StringReference.TableEntryReference =
          LocalisationManager.GetResourceLocalisationKey(resourceLocation.GetResourceType());

        _resourceIcon.sprite = _resourceManager.GetResourceSprite(resourceLocation.GetResourceType());
      }

      // Other statuses only hide the panel; title, name and icon keep their last values.
      gameObject.SetActive(selectionStatusType == SelectionStatusType.SELECTED);
    }
  }
}
