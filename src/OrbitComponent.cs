/*
 * Puts this object into orbit around a planet by parenting it to a pivot at the planet's center
 * and turning that pivot about the world X axis each frame.
 */
using UnityEngine;

namespace Ixmezo
{
    public class OrbitComponent : MonoBehaviour
    {
        private Planet _currentPlanet;

        private Transform _orbitCenter;
    
        public void SetCurrentPlanet(Planet currentPlanet)
        {
            _currentPlanet = currentPlanet;

            _orbitCenter = new GameObject("OldStarShipObitCenter").transform;
            _orbitCenter.SetParent(currentPlanet.transform);
            _orbitCenter.localPosition = Vector3.zero;
            _orbitCenter.LookAt(transform.position);

            transform.SetParent(_orbitCenter, true);
            // The pivot faces the object, so the local position points along the pivot's forward
            // axis. Scaling it keeps that direction at radius plus altitude, e.g. 10 + 2 gives 12
            // units from the center.
            transform.localPosition = transform.localPosition.normalized * (currentPlanet._radius + Config.SPACESHIP_ORBITING_ALTITUDE);
        }

        private void Update()
        {
            if (_currentPlanet != null)
            {
                _orbitCenter.Rotate(Vector3.right, Time.deltaTime * Config.SPACESHIP_ORBITING_SPEED, Space.World);
            }
        }
    }
}
