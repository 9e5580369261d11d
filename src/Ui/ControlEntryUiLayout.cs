/*
 * Shows one row of the controls list: a localized label and a button showing the current key. The
 * key overload shows a fixed keyboard key and leaves the button inert; the InputAction overload
 * makes the button start an interactive rebind that is handed to the options screen. Update
 * rewrites the button text every frame, so a finished rebind appears without further calls.
 */
using Ixmezo.Ui.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class ControlEntryUiLayout : MonoBehaviour
    {
        [SerializeField] private LocalizeStringEvent _controlLabel;
        [SerializeField] private Button _keyBindingButton;
        [SerializeField] private TMP_Text _keyBindingButtonText;

        private UnityEngine.InputSystem.Key _key;
        private InputAction _inputAction;
        private OptionsScreenLayout _optionsScreenLayout;

        public void Initialise(string controlTextKeyword, UnityEngine.InputSystem.Key key,
            OptionsScreenLayout optionsScreenLayout)
        {
            _optionsScreenLayout = optionsScreenLayout;
            // A fixed key cannot be rebound, so the button is disabled and its listeners cleared.
            _keyBindingButton.interactable = false;

            _key = key;
            _controlLabel.StringReference.TableEntryReference = controlTextKeyword;
            _keyBindingButtonText.SetText(Keyboard.current[key].displayName);
            _keyBindingButton.onClick.RemoveAllListeners();
        }

        public void Initialise(string controlTextKeyword, InputAction inputAction,
            OptionsScreenLayout optionsScreenLayout)
        {
            _optionsScreenLayout = optionsScreenLayout;
            _keyBindingButton.interactable = true;

            _inputAction = inputAction;
            _controlLabel.StringReference.TableEntryReference = controlTextKeyword;
            _keyBindingButtonText.SetText(_inputAction.GetBindingDisplayString());
            // Clearing before adding keeps a single click handler when the row is initialised
            // again.
            _keyBindingButton.onClick.RemoveAllListeners();
            _keyBindingButton.onClick.AddListener(OnButtonClicked);
        }

        private void OnButtonClicked()
        {
            // The action is disabled before the rebind operation is created, and the operation
            // goes to the options screen's pop-up rather than being run here.
            _inputAction.Disable();
            InputActionRebindingExtensions.RebindingOperation rebindOperation =
                _inputAction.PerformInteractiveRebinding();
            _optionsScreenLayout.ShowKeyRebindingPopUp(rebindOperation);
        }

        public void Update()
        {
            // A set action takes precedence; otherwise the stored key's display name is read from
            // the current keyboard.
            if (_inputAction != null)
            {
                _keyBindingButtonText.SetText(_inputAction.GetBindingDisplayString());
            }
            else
            {
                _keyBindingButtonText.SetText(Keyboard.current[_key].displayName);
            }
        }
    }
}
