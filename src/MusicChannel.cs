/*
 * Plays a channel's music through a pool of AudioSources and cross-fades between clips with
 * DOTween volume tweens. The pool starts with the serialized prototype and grows by cloning it
 * only when a swap finds no free source. Two lists track sources whose fade is still running, and
 * each tween's onComplete removes its source again. An opposing fade is always completed before a
 * new fade starts, so a source sits in at most one list. _currentChannelIndex marks the source
 * that holds the active clip.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo
{
    public class MusicChannel : MonoBehaviour
    {
        public enum MusicState
        {
            NONE,
            EMPTY,
            FIRST_LEVEL,
            SECOND_LEVEL,
            THIRD_LEVEL
        }

        /// <summary>
        /// Index into _musicAudioSources of the source that carries the current clip. The public
        /// FadeIn and FadeOut act on this source, and the end of a fade-out reads it to decide
        /// whether to keep the clip.
        /// </summary>
        private int _currentChannelIndex = 0;

        private readonly List<AudioSource> _musicAudioSources  = new List<AudioSource>();
        private readonly List<AudioSource> _fadingOutAudioSources = new List<AudioSource>();
        private readonly List<AudioSource> _fadingInAudioSources = new List<AudioSource>();

        [SerializeField] private AudioSource _musicAudioSourcePrototype;

        private MusicState _currentState;

        /// <summary>
        /// Registers the prototype as source 0, which SetAudioClip, SetDoesLoop and PlayMusic
        /// address directly.
        /// </summary>
        private void Awake()
        {
            _musicAudioSources.Add(_musicAudioSourcePrototype);
        }

        /// <summary>
        /// Every pooled source starts playing silently and looping, so later fades only need to
        /// change the volume.
        /// </summary>
        private void Start()
        {
            foreach (AudioSource musicAudioSource in _musicAudioSources)
            {
                musicAudioSource.volume = 0.0f;
                musicAudioSource.loop = true;
                musicAudioSource.Play();
            }
        }

        public void FadeIn(float fadeInDuration)
        {
            FadeIn(_musicAudioSources[_currentChannelIndex], fadeInDuration);
        }

        /// <summary>
        /// Killing with complete set to true jumps a running fade-out to its end and runs its
        /// onComplete, which takes the source out of _fadingOutAudioSources. A source that is
        /// already fading in, or that has no clip, is left as it is.
        /// </summary>
        private void FadeIn(AudioSource musicAudioSource, float fadeDuration)
        {
            if (_fadingOutAudioSources.Contains(musicAudioSource))
            {
                DOTween.Kill(musicAudioSource, true);
            }

            if (!_fadingInAudioSources.Contains(musicAudioSource))
            {
                if (musicAudioSource.clip != null)
                {
                    // SetAudioClip assigns a clip without playing it, so playback starts here when
                    // it is needed.
                    if (!musicAudioSource.isPlaying)
                    {
                        musicAudioSource.Play();
                    }

                    musicAudioSource.DOFade(1.0f, fadeDuration)
                        .onComplete = () => _fadingInAudioSources.Remove(musicAudioSource);

                    _fadingInAudioSources.Add(musicAudioSource);
                }
            }
        }

        public void FadeOut(float fadeOutDuration)
        {
            FadeOut(_musicAudioSources[_currentChannelIndex], fadeOutDuration);
        }

        private void FadeOut(AudioSource musicAudioSource, float fadeDuration)
        {
            if (_fadingInAudioSources.Contains(musicAudioSource))
            {
                DOTween.Kill(musicAudioSource, true);
            }

            if (!_fadingOutAudioSources.Contains(musicAudioSource))
            {
                if (musicAudioSource.clip != null)
                {
                    musicAudioSource.DOFade(0.0f, fadeDuration)
                        .onComplete = () =>
                    {
                        // The index is read when the fade ends, not when it starts, so a source
                        // that became current in the meantime keeps its clip. Any other source is
                        // emptied and counts as free for SwapAudioClipWithFade.
                        if (musicAudioSource != _musicAudioSources[_currentChannelIndex])
                        {
                            musicAudioSource.clip = null;
                        }

                        _fadingOutAudioSources.Remove(musicAudioSource);
                    };

                    _fadingOutAudioSources.Add(musicAudioSource);
                }
            }
        }

        /// <summary>
        /// Puts a clip on source 0 at zero volume, rewound to the start but not playing. The public
        /// FadeIn then starts playback and raises the volume.
        /// </summary>
        public void SetAudioClip(AudioClip audioClip)
        {
            _currentChannelIndex = 0;

            _musicAudioSources[0].clip = audioClip;
            _musicAudioSources[0].volume = 0.0f;
            _musicAudioSources[0].time = 0.0f;
        }

        public void SetDoesLoop(bool doesLoop)
        {
            _musicAudioSources[0].loop = doesLoop;
        }

        /// <summary>
        /// Fades out every source that holds a clip or is fading in, and gives the new clip to the
        /// first source with no clip that is not still fading out. Example: source 0 plays, 1 is
        /// fading out and 2 is empty. Source 0 fades out, 1 finishes its own fade, and 2 receives
        /// the clip and becomes current.
        /// </summary>
        private void SwapAudioClipWithFade(AudioClip audioClip, float fadeDuration)
        {
            bool audioClipCanBePlayed = false;
            for(int index = 0; index < _musicAudioSources.Count; index++)
            {
                AudioSource musicAudioSource = _musicAudioSources[index];
                if (_fadingInAudioSources.Contains(musicAudioSource))
                {
                    // The fade-in is finished at full volume first, so the fade-out starts from
                    // there.
                    DOTween.Kill(musicAudioSource, true);
                    FadeOut(musicAudioSource, fadeDuration);
                }
                else if (musicAudioSource.clip != null)
                {
                    FadeOut(musicAudioSource, fadeDuration);
                }
                else if (!audioClipCanBePlayed && !_fadingOutAudioSources.Contains(musicAudioSource))
                {
                    musicAudioSource.clip = audioClip;
                    musicAudioSource.volume = 0.0f;
                    musicAudioSource.Play();

                    FadeIn(musicAudioSource, fadeDuration);
                    
                    audioClipCanBePlayed = true;
                    _currentChannelIndex = index;
                }
            }

            // No source was free, so a clone of the prototype is parented here, appended to the
            // pool and made current. No shown code removes sources, so the pool only grows.
            if (!audioClipCanBePlayed)
            {
                AudioSource newMusicAudioSource = Instantiate(_musicAudioSourcePrototype, transform);
                newMusicAudioSource.name += $" #{_musicAudioSources.Count}";
                _currentChannelIndex = _musicAudioSources.Count;
                _musicAudioSources.Add(newMusicAudioSource);
                Debug.LogWarning($"New audio source has been created for music channel {name}");

                newMusicAudioSource.clip = audioClip;
                newMusicAudioSource.volume = 0.0f;
                newMusicAudioSource.Play();
                FadeIn(newMusicAudioSource, fadeDuration);
            }
        }

        public MusicState GetState()
        {
            return _currentState;
        }

        /// <summary>
        /// A state is accepted only if its enum value is higher than the current one, so music
        /// escalates but never steps back. Example: at SECOND_LEVEL, a request for FIRST_LEVEL or
        /// EMPTY does nothing, and NONE can never pass the check.
        /// </summary>
        public void ChangeState(MusicState musicState, AudioManager.PlanetMusicData planetMusicData, float fadeDuration)
        {
            if ((int) musicState > (int) _currentState)
            {
                _currentState = musicState;
                
                switch (musicState)
                {
                    case MusicState.EMPTY:
                        SwapAudioClipWithFade(planetMusicData._emptyMusicAudioClip, fadeDuration);
                        break;
                    
                    case MusicState.FIRST_LEVEL:
                        SwapAudioClipWithFade(planetMusicData._firstLevelMusicAudioClip, fadeDuration);
                        break;
                    
                    case MusicState.SECOND_LEVEL:
                        SwapAudioClipWithFade(planetMusicData._secondLevelMusicAudioClip, fadeDuration);
                        break;
                    
                    case MusicState.THIRD_LEVEL:
                        SwapAudioClipWithFade(planetMusicData._thirdLevelMusicAudioClip, fadeDuration);
                        break;
                    
                    // Reached only by values outside the named members, because NONE is filtered
                    // out by the comparison above.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(musicState), musicState, null);
                }
            }
        }

        public void StopPlaying()
        {
            // Walks backwards because completing each tween runs its onComplete, which removes the
            // source from the list being iterated.
            for (int index = _fadingInAudioSources.Count - 1; index >= 0; --index)
            {
                AudioSource fadingInAudioSource = _fadingInAudioSources[index];
                DOTween.Kill(fadingInAudioSource, true);
            }
            
            for (int index = _fadingOutAudioSources.Count - 1; index >= 0; --index)
            {
                AudioSource fadingOutAudioSource = _fadingOutAudioSources[index];
                DOTween.Kill(fadingOutAudioSource, true);
            }
            
            Assert.AreEqual(0, _fadingInAudioSources.Count);
            Assert.AreEqual(0, _fadingOutAudioSources.Count);
            
            foreach (AudioSource musicAudioSource in _musicAudioSources)
            {
                musicAudioSource.Stop();
                musicAudioSource.volume = 0.0f;
            }
        }

        /// <summary>
        /// Clears every clip so all sources count as free for the next swap. It also returns the
        /// state to NONE so that ChangeState accepts any level again.
        /// </summary>
        public void ResetChannel()
        {
            StopPlaying();
            
            _currentChannelIndex = 0;
            foreach (AudioSource musicAudioSource in _musicAudioSources)
            {
                musicAudioSource.Stop();
                musicAudioSource.volume = 0.0f;
                musicAudioSource.clip = null;
            }

            _currentState = MusicState.NONE;
        }

        /// <summary>
        /// True when any pooled source has this clip assigned, whether or not it is audible.
        /// Passing null returns true when any source has no clip.
        /// </summary>
        public bool IsPlaying(AudioClip audioClip)
        {
            bool isPlaying = false;
            foreach (AudioSource audioSource in _musicAudioSources)
            {
                if (audioSource.clip == audioClip)
                {
                    isPlaying = true;
                }
            }

            return isPlaying;
        }

        /// <summary>
        /// Plays the clip at once at full volume on source 0, with no fade. It does not change the
        /// state or _currentChannelIndex.
        /// </summary>
        public void PlayMusic(AudioClip audioClip)
        {
            _musicAudioSources[0].clip = audioClip;
            _musicAudioSources[0].loop = true;
            _musicAudioSources[0].volume = 1.0f;
            _musicAudioSources[0].Play();
        }
    }
}
