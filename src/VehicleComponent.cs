/*
 * Drives a vehicle's take-off and engine effects, and stores its type, cargo size, one-shot flag
 * and space route. TakingOff plays the take-off sound and particles, then calls StartEngine after
 * Config.SPACESHIP_TAKING_OFF_DURATION, which switches on the trail and the engine sound. Save and
 * Load turn position, rotation, type and route into VehicleSaveData and back.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Ixmezo
{
    public class VehicleComponent : MonoBehaviour
    {
        [NonSerialized]
        public float _timeToLaunch;
        
        [SerializeField]
        private AudioClip _takeOffAudioClip;
        
        [SerializeField]
        private AudioClip _engineAudioClip;
        
        [SerializeField]
        private AudioSource _audioSource;
        
        [SerializeField]
        private Types.ResourceType _vehicleType;
        
        [SerializeField]
        private TrailRenderer _trail;
        
        [SerializeField]
        private ParticleSystem _takeOffParticles;

        [SerializeField]
        private int _cargoSize;
        
        [SerializeField]
        private bool _isOneShotSpaceship;
        
        private Managers.GameManager _gameManager;
        private SpaceRouteData _spaceRouteData;
        private bool _isEngineStarted = false;


        /// <summary>
        /// Silences the effects unless StartEngine already ran, for example on a vehicle that was
        /// started before its first frame.
        /// </summary>
        void Start()
        {
            if (!_isEngineStarted)
            {
                StopEngine();
            }
        }

        public void InitialiseDependencies(Managers.GameManager gameManager)
        {
            _gameManager = gameManager;
        }

        public Types.ResourceType GetVehicleType()
        {
            return _vehicleType;
        }

        public void SelectVehicle()
        {
            _gameManager.SetSelectedVehicle(this);
        }

        public void TakingOff()
        {
            _audioSource.clip = _takeOffAudioClip;
            _audioSource.Play();
            _takeOffParticles.Play();
            // Volume reaches full over the first third of the take-off duration. With a duration
            // of 3, the fade lasts 1.
            _audioSource.DOFade(1F, Config.SPACESHIP_TAKING_OFF_DURATION / 3F).SetEase(Ease.InExpo);

            // Passing false to SetUpdate keeps the delay on the regular, time-scaled update, so
            // pausing time delays the engine start.
            DOTween.Sequence()
                .SetUpdate(false)
                .AppendInterval(Config.SPACESHIP_TAKING_OFF_DURATION)
                .AppendCallback(StartEngine);
        }
        
        public void StartEngine()
        {
            _isEngineStarted = true;
            _trail.emitting = true;
            _audioSource.clip = _engineAudioClip;
            _audioSource.Play();
            _takeOffParticles.Stop();
        }

        public void StopEngine()
        {
            _trail.emitting = false;
            _audioSource.Stop();
            _takeOffParticles.Stop();
        }

        public void SetSpaceRoute(SpaceRouteData spaceRouteData)
        {
            _spaceRouteData = spaceRouteData;
        }

        public SpaceRouteData GetSpaceRoute()
        {
            return _spaceRouteData;
        }

        public int GetCargoSize()
        {
            return _cargoSize;
        }
        
        /// <summary>
        /// _spaceRouteData must be set by SetSpaceRoute or Load before saving.
        /// </summary>
        public SaveData.VehicleSaveData Save()
        {
            SaveData.VehicleSaveData vehicleSaveData = new SaveData.VehicleSaveData()
            {
                _position = transform.localPosition,
                _rotation = transform.localRotation,
                _vehicleType = _vehicleType,
                _spaceRouteSaveData = _spaceRouteData.Save()
            };

            return vehicleSaveData;
        }

        /// <summary>
        /// Needs InitialiseDependencies first, because the route is rebuilt against the game
        /// manager's solar system.
        /// </summary>
        public void Load(SaveData.VehicleSaveData vehicleSaveData)
        {
            transform.localPosition = vehicleSaveData._position;
            transform.localRotation = vehicleSaveData._rotation;
            _vehicleType = vehicleSaveData._vehicleType;
            _spaceRouteData = new SpaceRouteData();
            _spaceRouteData.Load(vehicleSaveData._spaceRouteSaveData, _gameManager.GetSolarSystem());
        }

        public bool GetIsOneShotSpaceship()
        {
            return _isOneShotSpaceship;
        }
    }
}
