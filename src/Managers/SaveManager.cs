#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

using Ixmezo.Events;

namespace Ixmezo.Managers
{
	/// <summary>
	/// Owns the versioned save folder, the savegame index file and the PlayerPrefs-backed settings;
	/// the index list is kept in memory and rewritten to disk after every change.
	/// </summary>
	public class SaveManager
	{
		private readonly string _dataPath;
		private readonly string _saveDirectoryPath;
		private readonly EventManager _eventManager;

		// The savegame meta data for the current version
		private readonly List<SaveMetaData> _saveMetaDatas = new();

		/// <summary>
		/// The id of the main volume settings key in the persistent data
		/// </summary>
		public const string MASTER_VOLUME_PREFERENCE_ID = "mainVolume";
		public static readonly float DEFAULT_MAIN_VOLUME = 1f;

		/// <summary>
		/// The id of the music volume settings key in the persistent data
		/// </summary>
		public const string MUSIC_VOLUME_PREFERENCE_ID = "musicVolume";
		public static readonly float DEFAULT_MUSIC_VOLUME = 1f;

		/// <summary>
		/// The id of the sfx volume settings key in the persistent data
		/// </summary>
		public const string SFX_VOLUME_PREFERENCE_ID = "sfxVolume";
		public static readonly float DEFAULT_SFX_VOLUME = 1f;

		/// <summary>
		/// The id of the quality settings key in the persistent data
		/// </summary>
		public const string QUALITY_SETTINGS_PREFERENCE_ID = "qualitySettings";

		/// <summary>
		/// The id of the resolution width settings key in the persistent data
		/// </summary>
		public const string RESOLUTION_WIDTH_PREFERENCE_ID = "resolutionWidth";
		
		/// <summary>
		/// The id of the resolution height settings key in the persistent data
		/// </summary>
		public const string RESOLUTION_HEIGHT_PREFERENCE_ID = "resolutionHeight";
		
		/// <summary>
		/// The id of the resolution refresh rate settings key in the persistent data
		/// </summary>
		public const string RESOLUTION_REFRESH_RATE_PREFERENCE_ID = "resolutionRefreshRate";

		/// <summary>
		/// The id of the fullscreen mode key in the persistent data
		/// </summary>
		public const string FULLSCREEN_MODE_PREFERENCE_ID = "fullscreenMode";

		/// <summary>
		/// The id for the selected locale
		/// </summary>
		public const string SELECTED_LOCALE_PREFERENCE_ID = "selectedLocale";

		/// <summary>
		/// The id of the show framerate key in the persistent data
		/// </summary>
		public static string SHOW_FRAMERATE_PREFERENCE_ID = "showFramerate";

		/// <summary>
		/// The id of the show citizen path key in the persistent data
		/// </summary>
		public static string SHOW_CITIZEN_PATH_PREFERENCE_ID = "showCitizenPath";
		
		/// <summary>
		/// The id for the expanded clock setting
		/// </summary>
		public static string EXPAND_CLOCK_PREFERENCE_ID = "expandClock";
		
		public SaveManager(string dataPath, EventManager eventManager)
		{
			_eventManager = eventManager;

			// Each save version gets its own folder, so saves from another version are never
			// listed here.
			_dataPath = $"{dataPath}/v{Config.CURRENT_SAVE_VERSION}/";
			_saveDirectoryPath = _dataPath + "saves/";

			if(!Directory.Exists(_saveDirectoryPath))
			{
				Directory.CreateDirectory(_saveDirectoryPath);
			}

			InitialiseSaveMetaDatas();
		}

		private void InitialiseSaveMetaDatas()
		{
			// Must run only once, on an empty list, or entries would be duplicated.
			Assert.AreEqual(0, _saveMetaDatas.Count);

			JsonSerializerSettings settings = new JsonSerializerSettings();
			// Malformed JSON members are logged and skipped instead of throwing, so a damaged
			// index yields a partial or null list.
			settings.Error = (sender, args) =>
			{
				Debug.LogWarning(args.ErrorContext.Error.Message);
				args.ErrorContext.Handled = true;
			};

			string metaFilePath = $"{_saveDirectoryPath}/{SAVE_META_FILE_NAME}";
			if(File.Exists(metaFilePath))
			{
				var metaDatas = JsonConvert.DeserializeObject<List<SaveMetaData>>(File.ReadAllText(metaFilePath), settings);
				if(metaDatas != null)
				{
					_saveMetaDatas.AddRange(metaDatas);
				}
			}

			string[] allSavegameFiles = Directory.GetFiles(_saveDirectoryPath);
			// If we didn't found any meta file, or any meta data in our savegame folder, or the number of meta data is inconsistent…
			// We have an issue, so it's time to rebuild our meta data file, if save data file exists…
			if(_saveMetaDatas.Count == 0 || _saveMetaDatas.Count != (allSavegameFiles.Length - 1))
			{
				Debug.LogWarning("Inconsistencies detected, Rebuild savegame index…");
				_saveMetaDatas.Clear();
				foreach(var fileName in allSavegameFiles)
				{
					// Directory.GetFiles returns full paths; only the name after the last '/' is
					// stored.
					var fileNameWithoutPath = fileName.Substring(fileName.LastIndexOf('/') + 1);
					if(fileNameWithoutPath == SAVE_META_FILE_NAME) continue;// Do not proceed meta data file

					// Let's read the original file...
					var saveMetaData = new SaveMetaData
					{
						_fileName = fileNameWithoutPath
					};
					// LoadSave may move corrupted or old files away, so those files drop out of
					// the rebuilt index.
					var saveData = LoadSave(saveMetaData);
					if(saveData != null && File.Exists(fileName))
					{// If the file wasn't corrupeted, save it erasing the meta file
						saveData._fileName = saveMetaData._fileName;
						// Re-saving writes a fresh file named from the save date, deletes the old
						// one by name, and appends a new index entry.
						SaveFileContent(saveData, saveData._saveName);
					}
				}
			}
		}

		public float GetFloatValue(string preferenceId, float defaultValue)
		{
			return PlayerPrefs.GetFloat(preferenceId, defaultValue);
		}

		public void SetFloatValue(string preferenceId, float preferenceValue)
		{
			PlayerPrefs.SetFloat(preferenceId, preferenceValue);
			PlayerPrefs.Save();
		}

		public int GetIntValue(string preferenceId, int defaultValue)
		{
			return PlayerPrefs.GetInt(preferenceId, defaultValue);
		}

		public void SetIntValue(string preferenceId, int preferenceValue)
		{
			PlayerPrefs.SetInt(preferenceId, preferenceValue);
			PlayerPrefs.Save();
		}

		public bool GetBoolValue(string preferenceId, bool defaultValue)
		{
			// Booleans are stored as ints: 1 for true, 0 for false; any positive value reads as
			// true.
			return PlayerPrefs.GetInt(preferenceId, (defaultValue)?1:0) > 0;
		}

		public void SetBoolValue(string preferenceId, bool preferenceValue)
		{
			PlayerPrefs.SetInt(preferenceId, (preferenceValue)?1:0);
			PlayerPrefs.Save();
		}


		public TYPE_ENUM GetEnumValue<TYPE_ENUM>(string preferenceId, TYPE_ENUM defaultValue)
				where TYPE_ENUM : struct
		{	
			TYPE_ENUM resultValue = defaultValue;
			// Enums are stored by name; an unparsable stored string falls back to the default.
			string valueToGet = PlayerPrefs.GetString(preferenceId, defaultValue.ToString());
			if(!Enum.TryParse(valueToGet, out resultValue))
			{
				resultValue = defaultValue;
			}
			return resultValue;
		}

		public void SetEnumValue<TYPE_ENUM>(string preferenceId, TYPE_ENUM preferenceValue)
				where TYPE_ENUM : struct

		{
			PlayerPrefs.SetString(preferenceId, preferenceValue.ToString());
			PlayerPrefs.Save();
		}

		public void LoadSettings(AudioManager audioManager)
		{
			// Sound properties
			float mainVolume = GetFloatValue(MASTER_VOLUME_PREFERENCE_ID, DEFAULT_MAIN_VOLUME);
			float musicVolume = GetFloatValue(MUSIC_VOLUME_PREFERENCE_ID, DEFAULT_MUSIC_VOLUME);
			float sfxVolume = GetFloatValue(SFX_VOLUME_PREFERENCE_ID, DEFAULT_SFX_VOLUME);
			audioManager.SetMasterVolume(mainVolume);
			audioManager.SetMusicVolume(musicVolume);
			audioManager.SetSfxVolume(sfxVolume);

			//Graphics properties
			int qualitySettings = GetIntValue(QUALITY_SETTINGS_PREFERENCE_ID, QualitySettings.GetQualityLevel());
			QualitySettings.SetQualityLevel(qualitySettings);

			FullScreenMode fullscreenMode = GetEnumValue<FullScreenMode>(FULLSCREEN_MODE_PREFERENCE_ID, Screen.fullScreenMode);
			Screen.fullScreenMode = fullscreenMode;

			int resolutionWidth = GetIntValue(RESOLUTION_WIDTH_PREFERENCE_ID, Screen.currentResolution.width);
			int resolutionHeight = GetIntValue(RESOLUTION_HEIGHT_PREFERENCE_ID, Screen.currentResolution.height);
			int resolutionRefreshRate =
				GetIntValue(RESOLUTION_REFRESH_RATE_PREFERENCE_ID, Screen.currentResolution.refreshRate);
			// Uses the fullscreen mode applied just above, so the mode must be restored before the
			// resolution.
			Screen.SetResolution(resolutionWidth, resolutionHeight, Screen.fullScreenMode, resolutionRefreshRate);

			// Localisation properties
			int selectedLocale = GetIntValue(SELECTED_LOCALE_PREFERENCE_ID, 0);
			// The stored value is an index into the available locales; 0 selects the first locale
			// when nothing is stored.
			LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[selectedLocale];
		}

		public void LoadSettings(InputManager inputManager)
		{
			GameInputs inputs = inputManager.GetGameInputs();
			
			// Reads the rebind JSON even when inputs is null; it is applied only when inputs
			// exists.
			string gameInputsJson = PlayerPrefs.GetString("rebinds");
			if (inputs != null)
			{
				inputs.LoadBindingOverridesFromJson(gameInputsJson);
			}
		}

		public List<SaveMetaData> GetSaveMetaDatas()
		{
			return _saveMetaDatas;
		}

		/// <summary>
		/// Deletes the given file, then every indexed save with the same save name, and rewrites
		/// the index.
		/// </summary>
		public void DeleteSavegame(SaveMetaData saveData)
		{
			if(!string.IsNullOrEmpty(saveData._fileName))
			{
				File.Delete(_saveDirectoryPath + saveData._fileName);
			}

			for(int saveIndex = this._saveMetaDatas.Count - 1; saveIndex >= 0 ; saveIndex--)
			{
				var metaData = this._saveMetaDatas[saveIndex];
				if(metaData._saveName == saveData._saveName)
				{
					File.Delete(_saveDirectoryPath + metaData._fileName);
					this._saveMetaDatas.RemoveAt(saveIndex);
				}
			}

			WriteSavesIndexFile();
		}

		/// <summary>
		/// Writes the save under a file name built from its save date, replacing any earlier save
		/// with the same name, then updates the index and logs a message.
		/// </summary>
		public void SaveFileContent(SaveData saveData, String saveName)
		{
			var dateTime = saveData._saveDateTime.ToString(Config.DATE_FORMAT);
			var fileName = dateTime + "_save.sav";
			var fullPath = _saveDirectoryPath + fileName;

			// Removing the previous entry first keeps only one index entry per save name.
			DeleteSavegame(new SaveMetaData {_fileName = saveData._fileName, _saveName = saveName});

			// Create a new save meta file
			int populationCount = 0;
			// The index stores the population summed over all planets, so the save list can show
			// it without loading the full save.
			foreach (var planetSaveData in saveData._solarSystemSaveData._planetSaveDatas)
			{
				populationCount += planetSaveData._populationSaveData._population.Count;
			}
			var newSaveMetaData = new SaveMetaData
			{
				_fileName = fileName,
				_saveName = saveName,
				_saveDateTime = saveData._saveDateTime,
				_saveVersion = saveData._saveVersion,
				_gameVersion = saveData._gameVersion,
				_gameElapsedTime = saveData._elapsedTime,
				_populationCount = populationCount
			};
			this._saveMetaDatas.Add(newSaveMetaData);

			// The file name is set on the save data before serialising, so it is also stored
			// inside the save file.
			saveData._fileName = fileName;
			string jsonToSave = JsonConvert.SerializeObject(saveData, Formatting.Indented);
			File.WriteAllText(fullPath, jsonToSave);
			WriteSavesIndexFile();

			_eventManager.TriggerEvent(new MessageLogEvent(new LocalizedString(LocalisationManager.LOG_TEXTS_LOCALISATION_TABLE_REFERENCE, "LOG_GAME_SAVED")));
		}

		private void WriteSavesIndexFile()
		{
			var fullPath = $"{_saveDirectoryPath}/{SAVE_META_FILE_NAME}";
			var jsonToSave = JsonConvert.SerializeObject(_saveMetaDatas, Formatting.Indented);
			File.WriteAllText(fullPath, jsonToSave);
		}

		/// <summary>
		/// Load a save from a file. Corrupted files are moved to the corrupted folder, obsolete ones to the obsolete folder
		/// </summary>
		/// <param name="savegame">Savegame meta data</param>
		/// <returns>A SaveData object</returns>
		public SaveData? LoadSave(SaveMetaData savegame)
		{
			var fileName = savegame._fileName;
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.Error = (sender, args) =>
			{
				Debug.LogWarning(args.ErrorContext.Error.Message);;
				args.ErrorContext.Handled = true;
			};
			settings.Converters.Add(new PopulationNeedDataConverter());

			var fullPath = _saveDirectoryPath + fileName;
			var stringFileContent = File.ReadAllText(fullPath);
			var jsonLoadedContent = JsonConvert.DeserializeObject<SaveData>(stringFileContent, settings);

			if(jsonLoadedContent == null)
			{
				var corruptedFolder = _saveDirectoryPath + "Corrupted/";

				if(!Directory.Exists(corruptedFolder))
				{
					Directory.CreateDirectory(corruptedFolder);
				}

				// The timestamp prefix keeps repeated moves of the same file name from colliding.
				File.Move(fullPath, corruptedFolder + "[" + DateTime.Now.ToString(Config.DATE_FORMAT) + "]" + fileName);
			}
			// The saved file is a old obsolete save, move it in the obsolete folder
			else if(jsonLoadedContent._saveVersion != Config.CURRENT_SAVE_VERSION)
			{
				// Only saves of version 6 or lower are moved; other mismatched versions are left
				// in place.
				if(jsonLoadedContent._saveVersion <= 6)// only remove old save files
				{
					var obsoleteFolder = this._saveDirectoryPath + "Obsolete/";

					if(!Directory.Exists(obsoleteFolder))
					{
						Directory.CreateDirectory(obsoleteFolder);
					}

					Debug.LogWarning($"File {fullPath} was save with save version {jsonLoadedContent._saveVersion} it will be deleted");
					// The version is padded to three digits; e.g. version 5 gives "[save_v_005]".
					File.Move(fullPath, $"{obsoleteFolder}[{DateTime.Now.ToString(Config.DATE_FORMAT)}][save_v_{jsonLoadedContent._saveVersion:D3}]{fileName}");
					File.Delete(fullPath);
				}
			}

			return jsonLoadedContent;
		}

		public string GetDataPath()
		{
			return _dataPath;
		}

		public string GetSaveDirectoryPath()
		{
			return _saveDirectoryPath;
		}

		private static readonly string SAVE_META_FILE_NAME = "savegames.meta";
	}
}
