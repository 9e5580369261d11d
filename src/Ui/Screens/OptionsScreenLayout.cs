/*
 * Builds an options screen that loads saved audio, graphics, language and gameplay preferences
 * into its widgets, applies each change at once and saves it through SaveManager, and lists
 * control entries that can start interactive key rebinds. InitialiseDependencies must run first:
 * it stores the managers, fills the widgets from saved values and hides the pause menu. Start then
 * attaches the change listeners and builds the control list. Because listeners are attached only
 * in Start, filling the widgets does not run the apply-and-save handlers. Leaving through Back or
 * Escape saves binding overrides, reopens the pause menu and destroys the screen.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using TMPro;
using Key = UnityEngine.InputSystem.Key;

namespace Ixmezo.Ui.Screens {
    public class OptionsScreenLayout : MonoBehaviour {
        //Languages
        [SerializeField]
        private TMP_Dropdown _languageDropdown;

        // Graphics
        [Header("Graphics")]
        [SerializeField]
        private TMP_Dropdown _resolutionDropdown;
        [SerializeField]
        private TMP_Dropdown _refreshRateDropdown;
        [SerializeField]
        private TMP_Dropdown _qualityDropdown;
        [SerializeField]
        private TMP_Dropdown _windowTypeDropdown;
        [SerializeField]
        private Toggle _showFramerateToggle;
        /// <summary>
        /// Distinct width/height pairs and distinct refresh rates from Screen.resolutions, in
        /// first-seen order. A dropdown index is used directly as an index into these lists, so
        /// each list must stay in step with its dropdown's options.
        /// </summary>
        private readonly List<Tuple<int, int>> _availableResolutions = new List<Tuple<int, int>>();
        private readonly List<int> _availableRefreshRates = new List<int>();

        //Audio
        [Header("Audio")]
        [SerializeField]
        private Slider _masterVolumeSlider;
        [SerializeField]
        private Slider _musicVolumeSlider;
        [SerializeField]
        private Slider _sfxVolumeSlider;

        // Gameplay
        [Header("Gameplay")]
        [SerializeField]
        private Toggle _showCitizenPathToggle;

        //Controls
        [Header("Controls")]
        [SerializeField]
        private ControlEntryUiLayout _controlEntryPrototype;
        [SerializeField]
        private RectTransform _controlEntryPanel;
        [SerializeField]
        private RectTransform _keyRebindingPopUp;
        [SerializeField]
        private Button _resetControlsToDefaultButton;

        // Other
        [SerializeField]
        private Button _backButton;
        private AudioManager _audioManager;
        private EventManager _eventManager;
        private InputManager _inputManager;
        private SaveManager _saveManager;
        /// <summary>
        /// Set only by the rebind cancel callback, so Update swallows the Escape release that
        /// follows the cancelling press.
        /// </summary>
        private bool _ignoreEscapeRelease;

        /// <summary>
        /// The locale subscription made here is removed in OnDestroy. Hiding the pause menu relies
        /// on the pause screen's HidePauseUiGameEvent handler, which deactivates its GameObject;
        /// OnBackButton shows it again.
        /// </summary>
        public void InitialiseDependencies(EventManager eventManager, AudioManager audioManager, SaveManager saveManager,
            InputManager inputManager) {
            _eventManager = eventManager;
            _audioManager = audioManager;
            _saveManager = saveManager;
            _inputManager = inputManager;

            InitialiseAudioSettings();
            InitialiseGraphicSettings();

            InitialiseLanguageDropdown();

            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

            _eventManager.TriggerEvent(new HidePauseUiGameEvent());
        }

        /// <summary>
        /// Reads _inputManager, so InitialiseDependencies must have been called before Unity calls
        /// Start. Listeners are added here, after the saved values were loaded, so loading never
        /// writes those values back or reapplies them.
        /// </summary>
        private void Start() {
            _backButton.onClick.AddListener(OnBackButton);

            _masterVolumeSlider.onValueChanged.AddListener(OnMasterSlider);
            _musicVolumeSlider.onValueChanged.AddListener(OnMusicSlider);
            _sfxVolumeSlider.onValueChanged.AddListener(OnSfxSlider);

            _resolutionDropdown.onValueChanged.AddListener(OnResolutionDropdown);
            _refreshRateDropdown.onValueChanged.AddListener(OnRefreshRateDropdown);
            _qualityDropdown.onValueChanged.AddListener(OnQualityDropdown);
            _windowTypeDropdown.onValueChanged.AddListener(OnWindowTypeDropdown);
            _languageDropdown.onValueChanged.AddListener(OnLanguageDropdown);
            _showFramerateToggle.onValueChanged.AddListener(OnShowFramerateToggle);

            _showCitizenPathToggle.onValueChanged.AddListener(OnShowCitizenPathToggle);

            _resetControlsToDefaultButton.onClick.AddListener(OnResetControlsToDefaultButton);
            
            // The prototype itself becomes the first row, for moving the camera up. The rebinding
            // pop-up starts hidden until ShowKeyRebindingPopUp opens it.
            _controlEntryPrototype.Initialise("CONTROL_CAMERA_UP_KEY_TEXT", _inputManager.GetPlayerActions().MoveCameraForward, this);
            _keyRebindingPopUp.gameObject.SetActive(false);
            
            // Each further row is a clone of the prototype parented to _controlEntryPanel, then
            // initialised again with its own localisation key and either an action from
            // GetPlayerActions or a fixed Key.
            ControlEntryUiLayout newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_CAMERA_DOWN_KEY_TEXT", _inputManager.GetPlayerActions().MoveCameraBackward, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_CAMERA_LEFT_KEY_TEXT", _inputManager.GetPlayerActions().MoveCameraLeft, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_CAMERA_RIGHT_KEY_TEXT", _inputManager.GetPlayerActions().MoveCameraRight, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            // Rows built with a Key value are passed that key rather than an input action.
            newControlEntry.Initialise("CONTROL_PAUSE_BUILDING_KEY_TEXT", Key.I, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_UPGRADE_BUILDING_KEY_TEXT", Key.U, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_DESTROY_BUILDING_KEY_TEXT", Key.Delete, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_BUILD_CITY_CENTER_KEY_TEXT", _inputManager.GetPlayerActions().BuildCityCenter, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_BUILD_SHELTER_KEY_TEXT", _inputManager.GetPlayerActions().BuildShelter, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_BUILD_WAREHOUSE_KEY_TEXT", _inputManager.GetPlayerActions().BuildWarehouse, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_PLACE_MULTIPLE_BUILDING_KEY_TEXT", (Key.LeftShift), this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_ROTATE_BUILDING_COUNTERCLOCKWISE_KEY_TEXT", _inputManager.GetPlayerActions().RotateBuildingCounterClockwise,
                this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_ROTATE_BUILDING_CLOCKWISE_KEY_TEXT", _inputManager.GetPlayerActions().RotateBuildingClockwise, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_HELP_KEY_TEXT", Key.F1, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_MENU_KEY_TEXT", Key.F10, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_PAUSE_KEY_TEXT", _inputManager.GetPlayerActions().PauseSpeed, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_X1_SPEED_KEY_TEXT", Key.Digit1, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_X4_SPEED_KEY_TEXT", Key.Digit2, this);

            newControlEntry = Instantiate(_controlEntryPrototype, _controlEntryPanel);
            newControlEntry.Initialise("CONTROL_X9_SPEED_KEY_TEXT", Key.Digit3, this);
        }

        private void Update() {
            // Escape acts as Back only on release, and the release after a press that cancelled a
            // rebind is skipped, so that press does not also close the screen.
            if (Keyboard.current[Key.Escape].wasReleasedThisFrame) {
                if (_ignoreEscapeRelease) {
                    _ignoreEscapeRelease = false;
                } else {
                    OnBackButton();
                }
            }
        }

        private void OnDestroy() {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        /// <summary>
        /// Quality options are filled first. The resolution and refresh-rate lists come from
        /// Screen.resolutions. The preselected entry is the one matching the saved value, or the
        /// current screen resolution and rate when nothing is saved.
        /// </summary>
        private void InitialiseGraphicSettings() {
            InitialiseQualitySettingDropdown();


            List<string> availableResolutionAsStrings = new List<string>();
            List<string> availableRefreshRatesAsStrings = new List<string>();
            // These stay -1 when no listed entry matches the desired value, and the -1 is then
            // passed on to the dropdowns unchanged.
            int savedBestResolutionIndex = -1;
            int savedBestRefreshRateIndex = -1;

            int desiredWidth = _saveManager.GetIntValue("resolutionWidth", Screen.currentResolution.width);
            int desiredHeight = _saveManager.GetIntValue("resolutionHeight", Screen.currentResolution.height);
            int desiredRefreshRate = _saveManager.GetIntValue("resolutionRefreshRate", Screen.currentResolution.refreshRate);

            // Tuple equality is by value, so a width/height pair reported at several refresh rates
            // is listed once. For example, 1920x1080 at 60 and at 144 gives one resolution entry
            // and two rate entries, 60Hz and 144Hz. Resolutions and rates are deduplicated
            // separately, so the two dropdowns are independent lists.
            foreach (Resolution resolution in Screen.resolutions) {
                Tuple<int, int> resolutionItem = new Tuple<int, int>(resolution.width, resolution.height);
                if (!_availableResolutions.Contains(resolutionItem)) {
                    if (desiredHeight == resolution.height && desiredWidth == resolution.width) {
                        // The count before Add is the index the new entry is about to take.
                        savedBestResolutionIndex = _availableResolutions.Count;
                    }

                    _availableResolutions.Add(resolutionItem);
                    availableResolutionAsStrings.Add(string.Format("{0}x{1}", resolution.width, resolution.height));
                }

                if (!_availableRefreshRates.Contains(resolution.refreshRate)) {
                    if (desiredRefreshRate == resolution.refreshRate) {
                        savedBestRefreshRateIndex = _availableRefreshRates.Count;
                    }

                    _availableRefreshRates.Add(resolution.refreshRate);
                    availableRefreshRatesAsStrings.Add(string.Format("{0}Hz", resolution.refreshRate));
                }
            }

            _refreshRateDropdown.ClearOptions();
            _refreshRateDropdown.AddOptions(availableRefreshRatesAsStrings);
            // SetValueWithoutNotify selects the saved entry without calling OnRefreshRateDropdown,
            // so building the list does not call Screen.SetResolution.
            _refreshRateDropdown.SetValueWithoutNotify(savedBestRefreshRateIndex);

            _resolutionDropdown.ClearOptions();
            _resolutionDropdown.AddOptions(availableResolutionAsStrings);
            _resolutionDropdown.SetValueWithoutNotify(savedBestResolutionIndex);


            InitialiseDisplayModeDropdown();

            // Both toggles are set through isOn before Start adds their listeners, so neither the
            // framerate display nor GameplayOptionsChangedEvent is touched here.
            _showFramerateToggle.isOn = _saveManager.GetBoolValue(SaveManager.SHOW_FRAMERATE_PREFERENCE_ID, false);

            _showCitizenPathToggle.isOn = _saveManager.GetBoolValue(SaveManager.SHOW_CITIZEN_PATH_PREFERENCE_ID, false);
        }

        /// <summary>
        /// Each quality level name is also a key in the UI localisation table. Its position in
        /// QualitySettings.names is its quality level, which is why the saved level serves directly
        /// as the dropdown index. The method runs again on locale change to relabel the options.
        /// </summary>
        private void InitialiseQualitySettingDropdown() {
            List<string> availableQualityAsStrings = new List<string>();
            foreach (string qualityName in QualitySettings.names) {
                availableQualityAsStrings.Add(
                    new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, qualityName).GetLocalizedString());
            }

            int savedQualityLevel = _saveManager.GetIntValue("qualitySettings", QualitySettings.GetQualityLevel());

            _qualityDropdown.ClearOptions();
            _qualityDropdown.AddOptions(availableQualityAsStrings);
            _qualityDropdown.SetValueWithoutNotify(savedQualityLevel);
        }

        /// <summary>
        /// The options follow the FullScreenMode enum order: ExclusiveFullScreen 0,
        /// FullScreenWindow 1, MaximizedWindow 2, Windowed 3. That is what lets the dropdown index
        /// and the enum convert by plain casts here and in OnWindowTypeDropdown. Reordering the
        /// options would break that mapping.
        /// </summary>
        private void InitialiseDisplayModeDropdown() {
            List<string> availableDisplayModeAsStrings = new List<string> {
                new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "SETTING_DISPLAY_MODE_EXCLUSIVE_FULL_SCREEN")
                    .GetLocalizedString(),
                new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "SETTING_DISPLAY_MODE_FULL_SCREEN_WINDOW")
                    .GetLocalizedString(),
                new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "SETTING_DISPLAY_MODE_MAXIMIZED_WINDOW").GetLocalizedString(),
                new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "SETTING_DISPLAY_MODE_WINDOWED").GetLocalizedString()
            };

            _windowTypeDropdown.ClearOptions();
            _windowTypeDropdown.AddOptions(availableDisplayModeAsStrings);
            // SetValueWithoutNotify matters when this runs again after a locale change, so the
            // rebuilt list does not reapply the display mode.
            _windowTypeDropdown.SetValueWithoutNotify((int) (_saveManager.GetEnumValue("fullscreenMode", Screen.fullScreenMode)));
        }

        /// <summary>
        /// Each volume falls back to a SaveManager default when nothing has been saved.
        /// </summary>
        private void InitialiseAudioSettings() {
            float mainVolume = _saveManager.GetFloatValue("mainVolume", SaveManager.DEFAULT_MAIN_VOLUME);
            float musicVolume = _saveManager.GetFloatValue("musicVolume", SaveManager.DEFAULT_MUSIC_VOLUME);
            float sfxVolume = _saveManager.GetFloatValue("sfxVolume", SaveManager.DEFAULT_SFX_VOLUME);
            _masterVolumeSlider.value = mainVolume;
            // The minimum is raised before the value is assigned, so the slider clamps a saved
            // music or SFX volume below 0.01 up to 0.01. The master slider keeps its own minimum.
            _musicVolumeSlider.minValue = 0.01f;
            _musicVolumeSlider.value = musicVolume;
            _sfxVolumeSlider.minValue = 0.01f;
            _sfxVolumeSlider.value = sfxVolume;
        }


        /// <summary>
        /// Locales are listed in AvailableLocales order, so a dropdown index equals the locale
        /// index used by OnLanguageDropdown and stored under selectedLocale. The currently selected
        /// locale is preselected, with index 0 used when it is not in the list.
        /// </summary>
        private void InitialiseLanguageDropdown() {
            List<TMP_Dropdown.OptionData> availableLocales = new List<TMP_Dropdown.OptionData>();
            int defaultLocaleIndex = 0;
            for (int localeIndex = 0; localeIndex < LocalizationSettings.AvailableLocales.Locales.Count; localeIndex++) {
                Locale locale = LocalizationSettings.AvailableLocales.Locales[localeIndex];
                if (LocalizationSettings.SelectedLocale == locale) {
                    defaultLocaleIndex = localeIndex;
                }

                availableLocales.Add(new TMP_Dropdown.OptionData(locale.name));
            }

            _languageDropdown.options = availableLocales;
            // Setting value notifies listeners, but this runs before Start attaches
            // OnLanguageDropdown, so the locale is not changed or saved here.
            _languageDropdown.value = defaultLocaleIndex;
        }

        /// <summary>
        /// Only the quality and display-mode options hold localised text. Resolution and
        /// refresh-rate labels are numeric, so they are left alone.
        /// </summary>
        private void OnLocaleChanged(Locale locale) {
            InitialiseDisplayModeDropdown();
            InitialiseQualitySettingDropdown();
        }

        private void OnShowFramerateToggle(bool isActive) {
            // Passing true also finds an inactive display, which is needed because hiding it
            // deactivates its parent. When no display exists, only the preference is saved.
            FramePerSecondLayout layout = FindObjectOfType<FramePerSecondLayout>(true);
            if (layout != null) {
                layout.transform.parent.gameObject.SetActive(isActive);
            }

            _saveManager.SetBoolValue(SaveManager.SHOW_FRAMERATE_PREFERENCE_ID, isActive);
        }
        
        private void OnShowCitizenPathToggle(bool isActive) {
            // Saving comes before the event, so a handler that reads the preference on that event
            // sees the new value.
            _saveManager.SetBoolValue(SaveManager.SHOW_CITIZEN_PATH_PREFERENCE_ID, isActive);
            _eventManager.TriggerEvent(new GameplayOptionsChangedEvent());
        }

        private void OnLanguageDropdown(int languageIndex) {
            // Assigning SelectedLocale raises SelectedLocaleChanged, which reaches OnLocaleChanged
            // and relabels the localised dropdowns.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[languageIndex];
            _saveManager.SetIntValue("selectedLocale", languageIndex);
        }
        
        private void OnWindowTypeDropdown(int value) {
            // This cast is valid only because the option order matches the FullScreenMode enum.
            FullScreenMode fullScreenMode = (FullScreenMode) value;
            Screen.fullScreenMode = fullScreenMode;
            _saveManager.SetEnumValue("fullscreenMode", fullScreenMode);
        }

        private void OnQualityDropdown(int value) {
            // Passing true applies expensive changes at once instead of deferring them.
            // QualityLevelChangedEvent lets other listeners react after the level is set and
            // saved.
            QualitySettings.SetQualityLevel(value, true);

            _saveManager.SetIntValue("qualitySettings", value);
            _eventManager.TriggerEvent(new QualityLevelChangedEvent());
        }

        /// <summary>
        /// The current full-screen mode is kept, and no refresh rate is passed. Only width and
        /// height are saved, under the keys InitialiseGraphicSettings reads back.
        /// </summary>
        private void OnResolutionDropdown(int value) {
            Tuple<int, int> resolution = _availableResolutions[value];
            Screen.SetResolution(resolution.Item1, resolution.Item2, Screen.fullScreenMode);

            _saveManager.SetIntValue("resolutionWidth", resolution.Item1);
            _saveManager.SetIntValue("resolutionHeight", resolution.Item2);
        }

        /// <summary>
        /// Keeps the current window size and full-screen mode and changes only the refresh rate.
        /// </summary>
        private void OnRefreshRateDropdown(int value) {
            int refreshRate = _availableRefreshRates[value];
            Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreenMode, refreshRate);

            _saveManager.SetIntValue("resolutionRefreshRate", refreshRate);
        }

        /// <summary>
        /// Each slider applies its volume to AudioManager and saves it under the key
        /// InitialiseAudioSettings reads back.
        /// </summary>
        private void OnMasterSlider(float sliderValue) {
            _audioManager.SetMasterVolume(sliderValue);
            _saveManager.SetFloatValue("mainVolume", sliderValue);
        }

        private void OnMusicSlider(float sliderValue) {
            _audioManager.SetMusicVolume(sliderValue);
            _saveManager.SetFloatValue("musicVolume", sliderValue);
        }

        private void OnSfxSlider(float sliderValue) {
            _audioManager.SetSfxVolume(sliderValue);
            _saveManager.SetFloatValue("sfxVolume", sliderValue);
        }

        /// <summary>
        /// The pause menu handles both events: it lowers the UI layer index and reactivates itself.
        /// Binding overrides from rebinds or a reset reach storage only here, as JSON under
        /// rebinds, with an explicit PlayerPrefs.Save. Destroying the object then runs OnDestroy,
        /// which unsubscribes from locale changes.
        /// </summary>
        private void OnBackButton() {
            _eventManager.TriggerEvent(new DecreaseUiLayerIndex());
            _eventManager.TriggerEvent(new ShowPauseUiGameEvent());
            GameInputs currentControlScheme = _inputManager.GetGameInputs();
            string rebinds = currentControlScheme.SaveBindingOverridesAsJson();
            PlayerPrefs.SetString("rebinds", rebinds);
            PlayerPrefs.Save();
            Destroy(gameObject);
        }
        
        private void OnResetControlsToDefaultButton() {
            // This clears every override at once. Like a rebind, the result is persisted only when
            // Back saves the overrides.
            _inputManager.GetGameInputs().RemoveAllBindingOverrides();
        }

        /// <summary>
        /// Configures and starts an interactive rebind in which print screen, the any-key control,
        /// and mouse and pointer controls cannot be bound, and Escape cancels. The pop-up stays
        /// visible until a callback hides it. Both callbacks dispose the operation, hide the pop-up
        /// and enable the action again. The cancel path also sets _ignoreEscapeRelease so the
        /// Escape release that follows does not trigger Back in Update.
        /// </summary>
        public void ShowKeyRebindingPopUp(InputActionRebindingExtensions.RebindingOperation performInteractiveRebinding) {
            performInteractiveRebinding
                .WithControlsExcluding("<Keyboard>/printScreen")
                .WithControlsExcluding("<Keyboard>/anyKey")
                .WithCancelingThrough(Keyboard.current.escapeKey)
                .WithControlsExcluding("<Mouse>")
                .WithControlsExcluding("<Pointer>/position")
                .WithControlsExcluding("<Pointer>/delta")
                .WithControlsExcluding("<Pointer>/{PrimaryAction}")
                .Start();
            _keyRebindingPopUp.gameObject.SetActive(true);
            performInteractiveRebinding.OnCancel(operation => {
                _ignoreEscapeRelease = true;
                performInteractiveRebinding.Dispose();
                _keyRebindingPopUp.gameObject.SetActive(false);
                performInteractiveRebinding.action.Enable();
            });
            performInteractiveRebinding.OnComplete(operation => {
                performInteractiveRebinding.Dispose();
                _keyRebindingPopUp.gameObject.SetActive(false);
                performInteractiveRebinding.action.Enable();
            });
        }
    }
}
