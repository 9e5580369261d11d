/*
 * Places the sun at the world origin and puts each listed planet on its own pivot object so that
 * it circles the sun. The pivots are spun every frame at a speed inversely proportional to orbit
 * size. The class also finds planets by name or by reference, shows or hides their orbits, and
 * gathers or restores their save data. LateUpdate depends on Start having made each planet's
 * parent its pivot. Load matches saved planets to scene planets by reference, so references must
 * be unique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LorlaNia.UtilityToolbox;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.Assertions;

namespace Ixmezo
{
	public class SolarSystem : MonoBehaviour
	{
		private readonly List<Transform> _orbitCenters = new List<Transform>();

		[SerializeField] 
		private Planet _sun;
		
		[SerializeField] 
		private List<Planet> _planets;

		private void Start()
		{
			_sun.transform.position = Vector3.zero;
			_sun.transform.SetParent(transform);

			// The fixed seed gives the planets the same starting angles on every run.
			UnityEngine.Random.InitState(6660666);

			foreach (Planet planet in _planets)
			{
				// Each planet gets a pivot at the system's center, and rotating that pivot carries
				// the planet around the sun without touching the planet's own rotation.
				GameObject orbitCenter = new GameObject(planet.name + " orbit center");
				orbitCenter.transform.SetParent(transform);
				orbitCenter.transform.localPosition = Vector3.zero;

				planet.transform.SetParent(orbitCenter.transform);
				// The planet sits along the pivot's local forward axis at its orbit size, so the
				// orbit radius equals that value.
				planet.transform.localPosition = Vector3.forward * planet.GetOrbitSize();

				// The integer overload of Random.Range excludes the maximum, so the starting angle
				// is a whole number of degrees from 0 to 359.
				planet.transform.parent.Rotate(transform.up, UnityEngine.Random.Range(0, 360));
			}
		}
		
		private void LateUpdate()
		{
			foreach (Planet planet in _planets)
			{
				// The step in degrees is deltaTime / orbitSize * 1000. At 60 fps with orbit size
				// 100, that is about 0.167 degrees per frame, or 10 degrees per second, and orbit
				// size 200 turns half as fast.
				planet.transform.parent.Rotate(transform.up, Time.deltaTime / planet.GetOrbitSize() * 1000);
			}
		}

		public List<string> GetPlanetNames()
		{
			List<string> planetNames = new List<string>();
			
			foreach (Planet planet in _planets)
			{
				planetNames.Add(planet.GetPlanetName());
			}

			return planetNames;
		}

		/// <summary>
		/// A linear scan that returns null when nothing matches, with an assertion that fires if
		/// two planets share a name.
		/// </summary>
		public Planet GetPlanetByName(string planetName)
		{
			Planet planetSearched = null;
			
			foreach (Planet planet in _planets)
			{
				if (planet.GetPlanetName() == planetName)
				{
					Assert.IsNull(planetSearched);
					planetSearched = planet;
				}
			}

			return planetSearched;
		}

		/// <summary>
		/// Same scan keyed on the planet reference. Flight and route loading in this program
		/// resolve saved references through it.
		/// </summary>
		public Planet GetPlanetByReference(string planetReference)
		{
			Planet planetSearched = null;
			
			foreach (Planet planet in _planets)
			{
				if (planet.GetPlanetReference() == planetReference)
				{
					Assert.IsNull(planetSearched);
					planetSearched = planet;
				}
			}

			return planetSearched;
		}
		
		/// <summary>
		/// Returns the live list rather than a copy, so changes a caller makes affect which planets
		/// orbit and get saved.
		/// </summary>
		public List<Planet> GetPlanets()
		{
			return _planets;
		}

		public Planet GetSun()
		{
			return _sun;
		}

		public void ShowOrbits()
		{
			foreach (Planet planet in _planets)
			{
				planet.ShowOrbit();
			}
		}
		
		public void HideOrbits()
		{
			foreach (Planet planet in _planets)
			{
				planet.HideOrbit();
			}
		}

		public SaveData.SolarSystemSaveData Save()
		{
			SaveData.SolarSystemSaveData solarSystemSaveData = new SaveData.SolarSystemSaveData();

			List<SaveData.PlanetSaveData> planetSaveDatas = new List<SaveData.PlanetSaveData>();

			solarSystemSaveData._sunSaveData = _sun.Save();

			foreach (Planet planet in _planets)
			{
				planetSaveDatas.Add(planet.Save());
			}

			solarSystemSaveData._planetSaveDatas = planetSaveDatas;

			return solarSystemSaveData;
		}

		/// <summary>
		/// This coroutine waits for the sun to load, then goes through the saved entries in order
		/// and waits for each planet whose reference matches. Saved entries with no matching planet
		/// are skipped, and planets missing from the save are left unchanged.
		/// </summary>
		public IEnumerator Load(SaveData.SolarSystemSaveData saveDataSolarSystemSaveData)
		{
			yield return _sun.Load(saveDataSolarSystemSaveData._sunSaveData);
			
			foreach (SaveData.PlanetSaveData planetSaveData in saveDataSolarSystemSaveData._planetSaveDatas)
			{
				foreach (Planet planet in _planets)
				{
					if (planet.GetPlanetReference() == planetSaveData._planetReference)
					{
						yield return planet.Load(planetSaveData);
					}
				}
			}
		}
	}
}
