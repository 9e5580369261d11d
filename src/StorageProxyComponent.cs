/*
 * A resource store that uses its own dictionary until it is bound to a planet, after which it
 * forwards to the planet's storage. GetStoredResources returns the live dictionary of whichever
 * source applies. Clear empties only the local dictionary and asserts that no planet is bound.
 * Once bound, the proxy has no way to be unbound.
 */
using System.Collections.Generic;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo
{
    public class StorageProxyComponent : MonoBehaviour
    {
        private readonly Dictionary<ResourceType, int> _storedResources = new Dictionary<ResourceType, int>();

        private Planet _planet;

        public Dictionary<ResourceType, int> GetStoredResources()
        {
            Dictionary<ResourceType, int> storedResources = _storedResources;

            if (_planet != null)
            {
                storedResources = _planet.GetStoredResources();
            }

            return storedResources;
        }

        public void Clear()
        {
            Assert.IsNull(_planet);

            _storedResources.Clear();
        }

        public void SetAsPlanetStorage(Planet planet)
        {
            Assert.IsNotNull(planet);
            _planet = planet;
        }

        public bool GetIsPlanetStorage()
        {
            return _planet != null;
        }
    }
}
