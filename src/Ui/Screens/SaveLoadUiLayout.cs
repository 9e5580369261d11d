/*
 * Drives the save and load screen. Initialise reads the save metadata and sorts it, then fills the
 * scroll list a few rows per frame. It also sets the title and the new-save button for the mode
 * and hides the pause UI. In load mode, clicking a row loads that save after a version check; in
 * save mode it asks before overwriting. The new-save flow opens a name panel and asks for
 * confirmation when the name already exists. Deleting a save re-runs Initialise, which reuses the
 * existing rows, and every exit goes through CloseScreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixmezo.Citizens;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.Structures;
using Ixmezo.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Ixmezo.Ui.Screens
{
    /// <summary>
    /// Screen that lists saves for loading or for saving over, plus a named new-save flow. Lives
    /// until CloseScreen destroys it; Initialise must run before any button is used.
    /// </summary>
    public class SaveLoadUiLayout : MonoBehaviour
    {
        /// <summary>
        /// Chooses what clicking a row does (load, or overwrite) and whether the new-save button
        /// and save title are shown.
        /// </summary>
        public enum Mode
        {
            LOAD,
            SAVE
        }

        [SerializeField] private LocalizeStringEvent _titleText;
        [SerializeField] private Button _newSaveButton;
        [SerializeField] private Button _backButton;

        [SerializeField] private ScrollRect _elementScroll;
        [SerializeField] private SaveLoadUiElementLayout _elementPrototype;
        [SerializeField] private RectTransform _confirmationPanel;

        [Header("Save name panel")]
        [SerializeField] private RectTransform _saveNamePanel;
        [SerializeField] private TMP_InputField _saveNameInputField;
        [SerializeField] private Button _saveNameSaveButton;
        [SerializeField] private Button _saveNameCancelButton;

        /// <summary>
        /// Pool of row objects kept across Initialise calls: row i shows the i-th sorted save, and
        /// rows past the save count are hidden rather than destroyed.
        /// </summary>
        private readonly List<SaveLoadUiElementLayout> _saveLoadUiElementLayouts = new List<SaveLoadUiElementLayout>();
        
        private GameManager _gameManager;
        /// <summary>
        /// Kept so that deleting a save can re-run Initialise in the same mode.
        /// </summary>
        private Mode _currentMode = default;

        private EventManager _eventManager;
        private SaveManager _saveManager;

        public void Initialise(EventManager eventManager, GameManager gameManager, SaveManager saveManager, Mode mode)
        {
            _eventManager = eventManager;
            _gameManager = gameManager;
            _saveManager = saveManager;

            _currentMode = mode;

            List<SaveMetaData> saveMetaDatas = _saveManager.GetSaveMetaDatas();
            saveMetaDatas.Sort(MiscUtilities.CompareSaveData);
            // Rows are filled over several frames by the coroutine, so the list may still be
            // incomplete right after Initialise returns.
            StartCoroutine(DelayedScrollRectInitialisationCoroutine(saveMetaDatas));

            _newSaveButton.gameObject.SetActive(mode == Mode.SAVE);
            if (mode == Mode.SAVE)
            {
                _titleText.StringReference.TableEntryReference = "SAVE_LOAD_MENU_SAVE_GAME_TITLE_TEXT";
            }
            else
            {
                _titleText.StringReference.TableEntryReference = "SAVE_LOAD_MENU_LOAD_GAME_TITLE_TEXT";
            }

            // Pairs with the ShowPauseUiGameEvent sent by CloseScreen; every exit path must
            // go through that method or the pause UI stays hidden.
            _eventManager.TriggerEvent(new HidePauseUiGameEvent());
        }

        /// <summary>
        /// Fills rows in sorted order, yielding once after every tenth row. Example: 25 saves fill
        /// rows 0-9, 10-19 and 20-24 over three frames, and then any pooled rows from index 25 on
        /// are hidden.
        /// </summary>
        private IEnumerator DelayedScrollRectInitialisationCoroutine(List<SaveMetaData> saveMetaDatas)
        {
            int savegameIndex = 0;
            while (savegameIndex < saveMetaDatas.Count)
            {
                SaveLoadUiElementLayout saveLoadUiElementLayout;
                // A new row is created only when the pool is shorter than the list, parented under
                // the scroll content.
                if (savegameIndex >= _saveLoadUiElementLayouts.Count)
                {
                    saveLoadUiElementLayout = Instantiate(_elementPrototype, _elementScroll.content);
                    _saveLoadUiElementLayouts.Add(saveLoadUiElementLayout);
                }

                SaveMetaData savegame = saveMetaDatas[savegameIndex];
                saveLoadUiElementLayout = _saveLoadUiElementLayouts[savegameIndex];
                // Reused rows still carry the listeners of an earlier fill, and without clearing
                // them one click would act on several saves.
                saveLoadUiElementLayout._elementButton.onClick.RemoveAllListeners();
                saveLoadUiElementLayout._deleteButton.onClick.RemoveAllListeners();
                // savegame is a new local on each pass, so each closure keeps its own save.
                saveLoadUiElementLayout._elementButton.onClick.AddListener(() => OnSaveGameButton(savegame));
                saveLoadUiElementLayout._deleteButton.onClick.AddListener(() => OnDeleteSaveGameButton(savegame));
                String savegameName = savegame._saveName;
                // A null, empty or whitespace-only name is shown as "[Autosave]".
                if (String.IsNullOrWhiteSpace(savegameName))
                {
                    savegameName = "[Autosave]";
                }

                saveLoadUiElementLayout._elementNameText.SetText(savegameName);
                saveLoadUiElementLayout._elementDateText.SetText(savegame._saveDateTime.ToString());

                saveLoadUiElementLayout._elementTimePlayedText.SetText(MiscUtilities.GetLocalisedWorldTime(MiscUtilities.GetWorldTime(savegame._gameElapsedTime)).GetLocalizedString());
                // Sets the population smart-string variable on the row's label; the cast expects
                // that entry's variable to be an IntVariable.
                IntVariable populationCountArgument = saveLoadUiElementLayout._elementPopulationCountText.StringReference["_populationCount"] as IntVariable;
                populationCountArgument.Value = savegame._populationCount;

                saveLoadUiElementLayout.gameObject.SetActive(true);

                // Only process 10 elements per frame
                if (savegameIndex % 10 == 9)
                {
                    yield return null;
                }
                savegameIndex++;
            }

            // Hide unused layout elements
            for (int saveLoadUiElementLayoutIndex = savegameIndex; saveLoadUiElementLayoutIndex < _saveLoadUiElementLayouts.Count; saveLoadUiElementLayoutIndex++)
            {
                _saveLoadUiElementLayouts[saveLoadUiElementLayoutIndex].gameObject.SetActive(false);
            }

            yield return null;
        }

        /// <summary>
        /// The prototype is hidden so it never shows as a row of its own, and the fixed buttons are
        /// wired once here.
        /// </summary>
        private void Start()
        {
            _elementPrototype.gameObject.SetActive(false);
            _confirmationPanel.gameObject.SetActive(false);
            _saveNamePanel.gameObject.SetActive(false);

            _newSaveButton.onClick.AddListener(OnNewSaveButton);
            _saveNameSaveButton.onClick.AddListener(OnNameSetSaveButton);
            _saveNameCancelButton.onClick.AddListener(OnCancelSaveButton);
            _backButton.onClick.AddListener(OnBackButton);
        }

        private void Update()
        {
            // Escape behaves exactly like the back button.
            if (Keyboard.current[Key.Escape].wasReleasedThisFrame)
            {
                OnBackButton();
            }
        }

        /// <summary>
        /// Back works in two levels: with the name panel open it closes only the panels, otherwise
        /// it closes the whole screen.
        /// </summary>
        private void OnBackButton()
        {
            _confirmationPanel.gameObject.SetActive(false);
            if (_saveNamePanel.gameObject.activeSelf)
            {
                _saveNamePanel.gameObject.SetActive(false);
            }
            else
            {
                CloseScreen();
            }
        }

        /// <summary>
        /// Lowers the UI layer index and brings the pause UI back before the screen destroys
        /// itself.
        /// </summary>
        private void CloseScreen()
        {
            _eventManager.TriggerEvent(new DecreaseUiLayerIndex());
            _eventManager.TriggerEvent(new ShowPauseUiGameEvent());
            Destroy(gameObject);
        }

        private void OnNewSaveButton()
        {
            _confirmationPanel.gameObject.SetActive(true);
            _saveNamePanel.gameObject.SetActive(true);
        }

        private void OnNameSetSaveButton()
        {
            string saveName = _saveNameInputField.text;

            // The game is saved to data before any name clash is checked. On a clash this data is
            // not written, and a confirmed overwrite saves again.
            SaveData saveData = _gameManager.SaveGame(saveName);

            SaveMetaData overwrittenSave = null;

            List<SaveMetaData> allSaveDatas = _saveManager.GetSaveMetaDatas();
            foreach (SaveMetaData saveMetaData in allSaveDatas)
            {
                // Names are compared exactly, including case, and the assert expects at most one
                // existing save per name.
                if (saveMetaData._saveName == saveName)
                {
                    Assert.IsNull(overwrittenSave);
                    overwrittenSave = saveMetaData;
                }
            }

            if (overwrittenSave != null)
            {
                LocalizedString messageLocalisationKey = new LocalizedString()
                {
                    TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                    TableEntryReference = ("SAVE_LOAD_MENU_OVERWRITE_MESSAGE")
                };
                // On a clash, the name and confirmation panels stay open, and only a confirmed
                // overwrite writes the file and closes the screen.
                _eventManager.TriggerEvent(new DisplayConfirmationMessageScreenEvent(messageLocalisationKey, () => OnOverwriteSaveConfirmed(overwrittenSave)));
            }
            else
            {
                // With a new name, the file is written at once and the screen closes.
                _saveManager.SaveFileContent(saveData, saveName);
                _saveNamePanel.gameObject.SetActive(false);
                _confirmationPanel.gameObject.SetActive(false);
                CloseScreen();
            }
        }

        private void OnCancelSaveButton()
        {
            _saveNamePanel.gameObject.SetActive(false);
            _confirmationPanel.gameObject.SetActive(false);
        }

        private void OnDeleteSaveGameButton(SaveMetaData savegame)
        {
            LocalizedString localisedMessage = new LocalizedString()
            {
                TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                TableEntryReference = ("SAVE_LOAD_MENU_DELETE_SAVE_MESSAGE_TEXT")
            };
            // The save is deleted only after the confirmation screen calls back.
            _eventManager.TriggerEvent(new DisplayConfirmationMessageScreenEvent(localisedMessage, () => OnConfirmSaveDeletionButton(savegame)));
        }

        private void OnConfirmSaveDeletionButton(SaveMetaData savegame)
        {
            _saveManager.DeleteSavegame(savegame);
            // Re-running Initialise reads the list again and refills the pooled rows; it also
            // sends the hide-pause event once more.
            Initialise(_eventManager, _gameManager, _saveManager, _currentMode);
        }

        private void OnSaveGameButton(SaveMetaData savegame)
        {
            switch (_currentMode)
            {
                case Mode.LOAD:
                {
                    // Save versions are compared with "v" plus the application version. Example: a
                    // save marked "v0.7.1" sorts below "v0.7.2" and only gets an incompatibility
                    // message. A save marked "v0.7.5" from another build asks for confirmation
                    // before loading. A save from the same version loads at once.
                    if (savegame._gameVersion != "v" + Application.version)
                    {
                        if (MiscUtilities.CompareVersionNumber(savegame._gameVersion, "v0.7.2") < 0)
                        {
                            LocalizedString loadIncompatibleSaveGameMessage = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "INCOMPATIBLE_SAVEGAME_MESSAGE")
                            {
                                { "_savegameVersion", new StringVariable() { Value = savegame._gameVersion } },
                                { "_gameVersion", new StringVariable() { Value = "v" + Application.version } }
                            };
                            // The null action makes this a message with nothing to confirm, so the
                            // save is not loaded.
                            _eventManager.TriggerEvent(new DisplayConfirmationMessageScreenEvent(loadIncompatibleSaveGameMessage, null));
                        }
                        else
                        {
                            LocalizedString confirmLoadingOutdatedSaveMessage = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "CONFIRM_LOADING_OUTDATED_SAVE")
                            {
                                { "_savegameVersion", new StringVariable() { Value = savegame._gameVersion } },
                                { "_gameVersion", new StringVariable() { Value = "v" + Application.version } }
                            };
                            _eventManager.TriggerEvent(new DisplayConfirmationMessageScreenEvent(confirmLoadingOutdatedSaveMessage, () => OnLoadingConfirmed(savegame)));
                        }
                    }
                    else
                    {
                        OnLoadingConfirmed(savegame);
                    }

                    break;
                }
                case Mode.SAVE:
                {
                    LocalizedString messageLocalisationKey = new LocalizedString()
                    {
                        TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                        TableEntryReference = ("SAVE_LOAD_MENU_OVERWRITE_MESSAGE")
                    };
                    // In save mode, a row click offers to write the current game over that save.
                    _eventManager.TriggerEvent(new DisplayConfirmationMessageScreenEvent(messageLocalisationKey, () => OnOverwriteSaveConfirmed(savegame)));
                    break;
                }
            }
        }

        private void OnOverwriteSaveConfirmed(SaveMetaData savegame)
        {
            // The game is saved again under the chosen save's name, and the file is written under
            // the name the new data carries.
            SaveData saveData = _gameManager.SaveGame(savegame._saveName);
            _saveManager.SaveFileContent(saveData, saveData._saveName);
            CloseScreen();
        }

        /// <summary>
        /// Loading only raises LoadGameEvent with the loaded data; this method does not close the
        /// screen.
        /// </summary>
        private void OnLoadingConfirmed(SaveMetaData savegame)
        {
            SaveData saveData = _saveManager.LoadSave(savegame);
            _eventManager.TriggerEvent(new LoadGameEvent(saveData));
        }
    }
}
