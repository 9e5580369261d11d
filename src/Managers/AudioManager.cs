/*
 * Drives the game's music and sound effects from game events: one general channel plays one-off or
 * looping tracks, and three planet channels, keyed by planet reference strings, play per-planet
 * music that steps up as population levels appear. The two InitialiseDependencies overloads must
 * run in order, EventManager first (the GameManager overload asserts it), because the second
 * builds the channel map that every handler indexes. Two flags are shared by all handlers: whether
 * a general track currently owns the music, and whether planet selection or a population decrease
 * may cut it off. A DOTween sequence timed to the clip length hands music back to the selected
 * planet's channel when a one-off track ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Ixmezo.Events;
using Ixmezo.Managers;
using static Ixmezo.SaveData;
using Ixmezo.Types;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Audio;

namespace Ixmezo.Managers
{
    public class AudioManager : SerializedMonoBehaviour
    {
        /// <summary>
        /// Music set for one planet; _planetReference is matched against the channel keys
        /// "GREEN_PLANET", "RED_PLANET" and "BLUE_PLANET", and entries with any other reference are
        /// never used.
        /// </summary>
        [Serializable]
        public class PlanetMusicData
        {
            public string _planetReference;
            public AudioClip _emptyMusicAudioClip;
            public AudioClip _firstLevelMusicAudioClip;
            public AudioClip _secondLevelMusicAudioClip;
            public AudioClip _thirdLevelMusicAudioClip;
        }

        private const float MUSIC_TRANSITION_FADE_DURATION = 3f;


        [SerializeField] private MusicChannel _generalMusicChannel;

        [SerializeField] private MusicChannel _greenPlanetMusicChannel;

        [SerializeField] private MusicChannel _redPlanetMusicChannel;

        [SerializeField] private MusicChannel _bluePlanetMusicChannel;


        [SerializeField] private AudioClip _menuMusic;

        [SerializeField] private List<PlanetMusicData> _planetMusicData;

        [SerializeField] private AudioClip _firstLaunchMusic;

        [SerializeField] private AudioClip _populationDecreasingMusic;

        [SerializeField] private Dictionary<SoundGameEvent.SoundType, AudioSource> _soundDictionary;

        [SerializeField] private AudioSource _buildForbiddenSound;

        [SerializeField] private AudioSource _messageSound;

        [SerializeField] private AudioMixer _audioMixer;

        private GameManager _gameManager;

        /// <summary>
        /// Planet channels by planet reference; filled in the GameManager overload of
        /// InitialiseDependencies, and the indexer lookups elsewhere throw KeyNotFoundException for
        /// a reference that is not one of the three keys.
        /// </summary>
        private readonly Dictionary<string, MusicChannel> _namedMusicChannels =
            new Dictionary<string, MusicChannel>();

        private EventManager _eventManager;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        /// <summary>
        /// True while a general track (first launch or population decrease) holds the music and the
        /// planet channels are faded out.
        /// </summary>
        private bool _doesPlayMusicOnGeneralChannel = false;
        /// <summary>
        /// Only meaningful while _doesPlayMusicOnGeneralChannel is true: the first-launch track
        /// sets it true, while the looping population-decrease track sets it false, so planet
        /// selection and a new decrease are ignored.
        /// </summary>
        private bool _canGeneralChannelBeInterrupted = false;

        /// <summary>
        /// Timer for one-off general tracks only; it fires OnGeneralTrackPlayCompleted after the
        /// clip's length and is null when no one-off track is pending.
        /// </summary>
        private Sequence _generalTrackSequence;

        /// <summary>
        /// Multiplier turning a log10 volume ratio into decibels for the mixer.
        /// </summary>
        private static readonly int SOUND_MODULATION_VALUE = 20;


        /// <summary>
        /// Registers every event handler through the helper; must be called before the GameManager
        /// overload.
        /// </summary>
        public void InitialiseDependencies(EventManager eventManager)
        {
            _eventManager = eventManager;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            
            _eventLifecycleManagerHelper.RegisterManagedEvent<NewPopulationLevelAppearsEvent>(OnPopulationLevelAppearsEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PopulationDecreaseEvent>(OnPopulationDecreaseEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<LaunchSpaceshipEvent>(OnLaunchSpaceshipEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PlanetSelectionEvent>(OnPlanetSelectionEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<FirstCityCenterBuildEvent>(OnFirstCityCenterBuildEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<SoundGameEvent>(OnSoundGameEvent);
        }

        /// <summary>
        /// Tears down the helper that holds the event registrations made in InitialiseDependencies.
        /// </summary>
        private void OnDestroy()
        {
            _eventLifecycleManagerHelper.Destroy();
        }

        public void InitialiseDependencies(GameManager gameManager)
        {
            Assert.IsNotNull(_eventManager);
            _gameManager = gameManager;

            // Clearing first keeps a repeated call from throwing on a duplicate Add.
            _namedMusicChannels.Clear();
            _namedMusicChannels.Add("GREEN_PLANET", _greenPlanetMusicChannel);
            _namedMusicChannels.Add("RED_PLANET", _redPlanetMusicChannel);
            _namedMusicChannels.Add("BLUE_PLANET", _bluePlanetMusicChannel);

            //Reset all music channels to empty state
            foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
            {
                // A channel with no matching PlanetMusicData is left untouched; if two entries
                // share a reference, both are applied and the later one wins.
                foreach (PlanetMusicData planetMusicData in _planetMusicData)
                {
                    if (planetMusicData._planetReference == pair.Key)
                    {
                        pair.Value.ChangeState(MusicChannel.MusicState.EMPTY, planetMusicData,
                            MUSIC_TRANSITION_FADE_DURATION);
                        pair.Value.StopPlaying();
                    }
                }
            }
        }
        
        private void OnSoundGameEvent(GameEvent gameEvent)
        {
            SoundGameEvent soundGameEvent = gameEvent as SoundGameEvent;
            // Sound types with no entry in the dictionary are ignored.
            if(_soundDictionary.TryGetValue(soundGameEvent._soundType, out AudioSource audioSource))
                audioSource.Play();
        }

        private void OnPlanetSelectionEvent(GameEvent gameEvent)
        {
            PlanetSelectionEvent planetSelectionEvent = gameEvent as PlanetSelectionEvent;

            // Selection changes only move music when no general track plays, or when the playing
            // one is interruptible.
            if (!_doesPlayMusicOnGeneralChannel || _canGeneralChannelBeInterrupted)
            {
                switch (planetSelectionEvent._selectionStatusType)
                {
                    case SelectionStatusType.SELECTED:
                        string planetReference = planetSelectionEvent._selectedPlanet.GetPlanetReference();
                        if (_generalTrackSequence != null)
                        {
                            // Completing with callbacks runs OnGeneralTrackPlayCompleted now,
                            // ending the one-off track and clearing the general flag before the
                            // selected planet fades in.
                            _generalTrackSequence.Complete(true);
                            _generalTrackSequence = null;
                        }

                        _namedMusicChannels[planetReference].FadeIn(MUSIC_TRANSITION_FADE_DURATION);
                        break;
                    case SelectionStatusType.DESELECTED:
                        string oldPlanetReference = planetSelectionEvent._selectedPlanet.GetPlanetReference();
                        _namedMusicChannels[oldPlanetReference].FadeOut(MUSIC_TRANSITION_FADE_DURATION);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// A take-off count of zero marks the first launch, which alone plays the interruptible
        /// launch track.
        /// </summary>
        private void OnLaunchSpaceshipEvent(GameEvent gameEvent)
        {
            LaunchSpaceshipEvent launchSpaceshipEvent = gameEvent as LaunchSpaceshipEvent;
            if (launchSpaceshipEvent._takeOffCount == 0)
            {
                PlayAudioClipOnGeneralMusicChannelOnce(_firstLaunchMusic, canBeInterrupted: true);
            }
        }

        private void OnFirstCityCenterBuildEvent(GameEvent gameEvent)
        {
            FirstCityCenterBuildEvent firstCityCenterBuildEvent = gameEvent as FirstCityCenterBuildEvent;
            foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
            {
                if (pair.Key == firstCityCenterBuildEvent._planetReference)
                {
                    // Only an EMPTY channel is moved to FIRST_LEVEL, so a planet already at a
                    // higher level keeps its music.
                    if (pair.Value.GetState() == MusicChannel.MusicState.EMPTY)
                    {
                        foreach (PlanetMusicData planetMusicData in _planetMusicData)
                        {
                            if (firstCityCenterBuildEvent._planetReference == planetMusicData._planetReference)
                            {
                                pair.Value.ChangeState(MusicChannel.MusicState.FIRST_LEVEL, planetMusicData,
                                    MUSIC_TRANSITION_FADE_DURATION);
                            }
                        }
                    }
                    
                    // While a general track plays, the planet channel is stopped right after its
                    // state change so it stays silent under that track.
                    if(_doesPlayMusicOnGeneralChannel)
                        pair.Value.StopPlaying();
                }
            }
        }

        private void OnPopulationLevelAppearsEvent(GameEvent gameEvent)
        {
            NewPopulationLevelAppearsEvent newPopulationLevelAppearsEvent =
                gameEvent as NewPopulationLevelAppearsEvent;

            foreach (PlanetMusicData planetMusicData in _planetMusicData)
            {
                if (newPopulationLevelAppearsEvent._planetReference == planetMusicData._planetReference)
                {
                    foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
                    {
                        if (pair.Key == planetMusicData._planetReference)
                        {
                            // Levels 2 and 3 map to SECOND_LEVEL and THIRD_LEVEL; any other level
                            // changes no state, but the stop rule below still applies.
                            if (newPopulationLevelAppearsEvent._populationLevel == 2)
                            {
                                pair.Value.ChangeState(MusicChannel.MusicState.SECOND_LEVEL, planetMusicData,
                                    MUSIC_TRANSITION_FADE_DURATION);
                            }
                            else if (newPopulationLevelAppearsEvent._populationLevel == 3)
                            {
                                pair.Value.ChangeState(MusicChannel.MusicState.THIRD_LEVEL, planetMusicData,
                                    MUSIC_TRANSITION_FADE_DURATION);
                            }

                            // The channel keeps playing only if its planet is the selected one and
                            // no general track plays; e.g. level 3 on RED_PLANET while
                            // GREEN_PLANET is selected sets THIRD_LEVEL and stops the red channel.
                            if (_doesPlayMusicOnGeneralChannel || _gameManager.GetSelectedPlanet()==null||_gameManager.GetSelectedPlanet().GetPlanetReference() != newPopulationLevelAppearsEvent._planetReference)
                            {
                                pair.Value.StopPlaying();
                            }
                        }
                    }
                }
            }
        }

        private void OnPopulationDecreaseEvent(GameEvent gameEvent)
        {
            PopulationDecreaseEvent populationDecreaseEvent = (gameEvent as PopulationDecreaseEvent);
            switch (populationDecreaseEvent._eventLifecycleType)
            {
                
                case Types.EventLifecycleType.START:
                    if (!_doesPlayMusicOnGeneralChannel || _canGeneralChannelBeInterrupted)
                    {
                        if (_generalTrackSequence != null)
                        {
                            // Completing without callbacks discards a pending one-off track's
                            // hand-back, because the looping decrease music takes over the general
                            // channel instead.
                            _generalTrackSequence.Complete();
                            _generalTrackSequence = null;
                        }

                        PlayLoopingAudioClipOnGeneralMusicChannel(_populationDecreasingMusic);
                    }

                    break;
                case Types.EventLifecycleType.END:
                    // The hand-back runs only if the decrease loop is still what the general
                    // channel plays, so an END does not cut off a different track.
                    if (_doesPlayMusicOnGeneralChannel)
                    {
                        if (_generalMusicChannel.IsPlaying(_populationDecreasingMusic))
                            OnGeneralTrackPlayCompleted();
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// No timer is set, so the loop lasts until the decrease END event or ResetAllChannel; it
        /// also blocks interruption.
        /// </summary>
        private void PlayLoopingAudioClipOnGeneralMusicChannel(AudioClip audioClip)
        {
            _generalMusicChannel.SetAudioClip(audioClip);
            _generalMusicChannel.SetDoesLoop(true);
            _generalMusicChannel.FadeIn(MUSIC_TRANSITION_FADE_DURATION);

            _doesPlayMusicOnGeneralChannel = true;
            _canGeneralChannelBeInterrupted = false;

            foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
            {
                pair.Value.FadeOut(MUSIC_TRANSITION_FADE_DURATION);
            }
        }

        private void PlayAudioClipOnGeneralMusicChannelOnce(AudioClip audioClip, bool canBeInterrupted)
        {
            _generalMusicChannel.SetAudioClip(audioClip);
            _generalMusicChannel.SetDoesLoop(false);
            _generalMusicChannel.FadeIn(MUSIC_TRANSITION_FADE_DURATION);

            foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
            {
                pair.Value.FadeOut(MUSIC_TRANSITION_FADE_DURATION);
            }

            _doesPlayMusicOnGeneralChannel = true;
            _canGeneralChannelBeInterrupted = canBeInterrupted;

            // The interval equals the clip length, e.g. a 90-second clip fires
            // OnGeneralTrackPlayCompleted 90 seconds later, returning music to the selected
            // planet.
            _generalTrackSequence = DOTween.Sequence()
                .AppendInterval(audioClip.length)
                .AppendCallback(OnGeneralTrackPlayCompleted);
        }

        /// <summary>
        /// Gives the music back to the planets: the general channel fades out and only the selected
        /// planet's channel fades in; with no planet selected, the music fades to silence.
        /// </summary>
        private void OnGeneralTrackPlayCompleted()
        {
            Planet selectedPlanet = _gameManager.GetSelectedPlanet();
            _doesPlayMusicOnGeneralChannel = false;
            _generalMusicChannel.FadeOut(MUSIC_TRANSITION_FADE_DURATION);

            //Start to play selected planet music again
            if (selectedPlanet != null)
            {
                _namedMusicChannels[selectedPlanet.GetPlanetReference()].FadeIn(MUSIC_TRANSITION_FADE_DURATION);
            }
        }

        public void PlayMessageBeepSound()
        {
            _messageSound.Play();
        }

        public void PlayShortcutUnavailableSound()
        {
            _buildForbiddenSound.Play();
        }

        /// <summary>
        /// Stores only each planet channel's state, keyed by planet reference; the flags, the
        /// general channel and the timer are not saved.
        /// </summary>
        public AudioManagerSaveData Save()
        {
            AudioManagerSaveData audioManagerSaveData = new AudioManagerSaveData()
            {
                _currentMusicStates = new Dictionary<string, MusicChannel.MusicState>()
            };

            foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
            {
                audioManagerSaveData._currentMusicStates.Add(pair.Key, pair.Value.GetState());
            }

            return audioManagerSaveData;
        }

        /// <summary>
        /// Needs the channel map filled first; entries without matching PlanetMusicData are
        /// skipped, and each restored channel is stopped again unless its planet is the selected
        /// one, so only that planet's music keeps playing.
        /// </summary>
        public void Load(AudioManagerSaveData audioManagerSaveData)
        {
            foreach (KeyValuePair<string, MusicChannel.MusicState> pair in audioManagerSaveData._currentMusicStates)
            {
                foreach (PlanetMusicData planetMusicData in _planetMusicData)
                {
                    if (planetMusicData._planetReference == pair.Key)
                    {
                        _namedMusicChannels[pair.Key].StopPlaying();
                        _namedMusicChannels[pair.Key].ChangeState(pair.Value, planetMusicData,
                            MUSIC_TRANSITION_FADE_DURATION);

                        Planet selectedPlanet = _gameManager.GetSelectedPlanet();
                        if (selectedPlanet == null || selectedPlanet.GetPlanetReference() != planetMusicData._planetReference)
                        {
                            _namedMusicChannels[pair.Key].StopPlaying();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// AudioListener.volume is global and scales all audio, on a 0 to 1 scale.
        /// </summary>
        public void SetMasterVolume(float masterVolumeRatio)
        {
            AudioListener.volume = masterVolumeRatio;
        }

        /// <summary>
        /// Converts a linear ratio to decibels: 1 gives 0 dB, 0.1 gives -20 dB, 0.5 about -6 dB.
        /// </summary>
        public void SetMusicVolume(float musicVolumeRatio)
        {
            _audioMixer.SetFloat("MusicVolume", Mathf.Log10(musicVolumeRatio) * SOUND_MODULATION_VALUE);
        }

        public void SetSfxVolume(float sfxVolumeRatio)
        {
            _audioMixer.SetFloat("SfxVolume", Mathf.Log10(sfxVolumeRatio ) * SOUND_MODULATION_VALUE);
        }

        public void FadeGeneralChannel()
        {
            _generalMusicChannel.FadeOut(MUSIC_TRANSITION_FADE_DURATION);
        }


        /// <summary>
        /// Starts the menu clip directly, with no fade, leaving the flags and the timer as they
        /// are.
        /// </summary>
        public void PlayMenuMusic()
        {
            _generalMusicChannel.PlayMusic(_menuMusic);
        }

        /// <summary>
        /// Fades only; the flags and any pending one-off timer are left, so that timer can still
        /// fire its hand-back later.
        /// </summary>
        public void FadeAllChannel()
        {
            _generalMusicChannel.FadeOut(MUSIC_TRANSITION_FADE_DURATION);

            foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
            {
                pair.Value.FadeOut(MUSIC_TRANSITION_FADE_DURATION);
            }
        }

        public void ResetAllChannel()
        {
            _generalMusicChannel.StopPlaying();

            if (_generalTrackSequence != null)
            {
                // Kill drops the timer without running its callback, so nothing fades back in
                // after the reset.
                _generalTrackSequence.Kill();
                _generalTrackSequence = null;
            }

            _doesPlayMusicOnGeneralChannel = false;
            _canGeneralChannelBeInterrupted = false;

            foreach (KeyValuePair<string, MusicChannel> pair in _namedMusicChannels)
            {
                pair.Value.ResetChannel();
            }
        }
    }
}
