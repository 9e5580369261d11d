/*
 * Represents one spaceship as a button: clicking selects it in the game manager, and hovering
 * shows its info through the galaxy layout.
 */
namespace Ixmezo.Ui
{
  using Ixmezo.Managers;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;
  using UnityEngine;

  public class SpaceshipIconLayout : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    [SerializeField] private Button _spaceshipSelectionButton;

    private VehicleComponent _currentSpaceship;

    private GameManager _gameManager;
    private GalaxyUiLayout _galaxyUiLayout;

    public void InitialiseDependencies(
      GameManager gameManager, GalaxyUiLayout galaxyUiLayout)
    {
      _gameManager = gameManager;
      this._galaxyUiLayout = galaxyUiLayout;
      // Each call adds one more listener to the button.
      _spaceshipSelectionButton.onClick.AddListener(OnSpaceshipButton);
    }

    private void OnDisable()
    {
      // Hides the vehicle info whenever the icon is disabled; the null check covers disabling
      // before InitialiseDependencies has run.
      if (_galaxyUiLayout != null)
      {
        _galaxyUiLayout.HideVehicleInfo();
      }
    }

    private void OnSpaceshipButton()
    {
      _gameManager.SetSelectedVehicle(_currentSpaceship);
    }

    public void SetSpaceship(VehicleComponent spaceship)
    {
      _currentSpaceship = spaceship;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      // Without a spaceship set, hovering shows nothing, while exit still hides the info.
      if (_currentSpaceship != null)
      {
        _galaxyUiLayout.ShowVehicleInfo(_currentSpaceship);
      }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      _galaxyUiLayout.HideVehicleInfo();
    }
  }
}
