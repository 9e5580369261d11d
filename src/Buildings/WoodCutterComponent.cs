/*
 * Runs a woodcutter's tree spots: it lays out fixed spots in rings around the building, keeps one
 * tree object per spot, plants and cuts those trees over time, and reports efficiency figures.
 * InitialiseTreeDatas builds the layout, either from InitialiseDependencies or earlier when
 * GetTheoreticalAreaEfficiency is asked for a preview. InitialiseDependencies then spawns hidden
 * trees for the spots and absorbs nearby free trees into them. UpdateTreeCells shows or hides
 * spots according to ground and buildings, and Update plants or cuts at most one tree per frame;
 * each change to the grown-tree count also moves the planet's pollution dissipation level.
 */
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo.Buildings
{
    public class WoodcutterComponent : MonoBehaviour
    {
        [SerializeField]
        EfficiencyTooltipTrigger _efficiencyTooltipTrigger;

        /// <summary>
        /// One entry per spot, in the order InitialiseTreeDatas creates them; Save and Load depend
        /// on that order matching.
        /// </summary>
        readonly List<TreeData> _treeDatas = new List<TreeData>();

        /// <summary>
        /// Gap between the building and the inner edge of the first ring, in the building's local
        /// units.
        /// </summary>
        static readonly float MIN_TREE_RING_DISTANCE = 1.6f;
        /// <summary>
        /// Cooldowns in game hours: a planting needs 12 hours and a cut needs 24 hours since the
        /// previous one.
        /// </summary>
        static readonly float MIN_TIME_BETWEEN_TREE_PLANTED = 12.0f * Config.GAME_HOUR_DURATION;
        static readonly float MIN_TIME_BETWEEN_TREE_CUT = 24.0f * Config.GAME_HOUR_DURATION;

        BuildingComponent _buildingComponent;
        BuildingRangeComponent _buildingRangeComponent;

        float _timeSinceLastTreeCut = 0.0f;
        /// <summary>
        /// Starts at the full cooldown so that the first planting can happen at once.
        /// </summary>
        float _timeSinceLastTreePlanted = MIN_TIME_BETWEEN_TREE_PLANTED;

        /// <summary>
        /// Number of shown spots, recounted from scratch by UpdateTreeCells.
        /// </summary>
        int _activeTreeCount = 0;
        /// <summary>
        /// Grown trees counted toward dissipation; apart from the reset in Load, every change is
        /// paired with an Increase or DecreaseDissipationLevel call.
        /// </summary>
        int _grownTreeCount = 0;
        /// <summary>
        /// These hold bit masks from LayerMask.GetMask and are passed as the layerMask argument of
        /// the overlap checks.
        /// </summary>
        int _navZoneLayer;
        int _buildingLayer;

        ResourceProducerComponent _resourceProducerComponent;

        public void InitialiseDependencies(Planet planet, EventManager eventManager, PlanetVisibilityManager planetVisibilityManager)
        {
            _efficiencyTooltipTrigger.InitialiseDependencies(eventManager);
            TreeComponent treePrefab = planet.GetTreePrefab();

            // The layout may already exist from a preview call to GetTheoreticalAreaEfficiency, so
            // it is built only when the list is empty.
            if (_treeDatas.Count <= 0)
            {
                InitialiseTreeDatas(_buildingComponent, planet._radius, treePrefab._treeSize);
            }

            Transform treeRootObject = planet.GetTreesRootObject();

            Transform ownTransform = _buildingComponent.transform;

            foreach (TreeData treeData in _treeDatas)
            {
                Vector3 treePosition = ownTransform.TransformPoint(treeData._localPosition);
                // The spot's local position and rotation are turned into world space through the
                // building, but the tree is parented to the planet's tree root rather than to the
                // building.
                TreeComponent tree = Instantiate(treePrefab, treePosition, ownTransform.rotation * treeData._rotation, treeRootObject);
                tree.InitialiseDependencies(this, planetVisibilityManager);

                // Spots start hidden, and only absorption or UpdateTreeCells shows them.
                tree.gameObject.SetActive(false);
                treeData._treeComponent = tree;
            }

            float maxServiceRange = _buildingRangeComponent.GetMaxServiceRange();
            // Inactive GameObjects are not hit by OverlapSphere, so the hidden spot trees created
            // above are not caught; only existing trees within the maximum range are considered.
            Collider[] colliders = Physics.OverlapSphere(ownTransform.position, maxServiceRange);

            foreach (Collider nearbyTree in colliders)
            {
                if (nearbyTree.transform.TryGetComponent(out TreeComponent treeComponent))
                {
                    if (!treeComponent.HasWoodcutter())
                    {
                        Vector3 nearbyTreePosition = nearbyTree.transform.position;
                        float nearestTreeDistance = float.MaxValue;
                        TreeComponent nearestTreeData = null;

                        foreach (TreeData spotTreeData in _treeDatas)
                        {
                            // Linear search over all spots, including ones already shown; a second
                            // free tree mapped to a shown spot changes that spot's size or tree
                            // but leaves the counts alone.
                            float treeDistance = Vector3.Distance(nearbyTreePosition, spotTreeData._treeComponent.transform.position);
                            if (treeDistance < nearestTreeDistance)
                            {
                                nearestTreeDistance = treeDistance;
                                nearestTreeData = spotTreeData._treeComponent;
                            }
                        }

                        if (nearestTreeData != null)
                        {
                            if (treeComponent._isOnMap)
                            {
                                // A map tree passes on its height as a size: a localScale.y of 1
                                // on a planet of radius 10 gives 1 * 0.2 * 10 = 2.
                                float scale = nearbyTree.transform.localScale.y * 0.2f * planet._radius;
                                nearestTreeData.SetSize(scale);
                            }
                            else
                            {
                                nearestTreeData.SetTree(treeComponent);
                            }

                            if (!nearestTreeData.gameObject.activeSelf)
                            {
                                _activeTreeCount++;
                                _grownTreeCount++;

                                _buildingComponent.GetCurrentPlanet().GetPollutionManager().IncreaseDissipationLevel();
                                nearestTreeData.gameObject.SetActive(true);
                            }
                        }

                        // The original tree is deleted from the planet whether or not it was
                        // matched to a spot.
                        planet.DeleteTree(treeComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Lays out spots in concentric rings in the building's local space. The ring count fits
        /// whole tree widths between MIN_TREE_RING_DISTANCE and the maximum range: range 5 and tree
        /// size 1 give floor(3.4) = 3 rings with radii 2.1, 3.1 and 4.1.
        /// </summary>
        void InitialiseTreeDatas(BuildingComponent selectedBuilding, float planetRadius, float treeSize)
        {
            float maxServiceRange = selectedBuilding.GetComponent<BuildingRangeComponent>().GetMaxServiceRange();

            int treeRingCount = Mathf.FloorToInt((maxServiceRange - MIN_TREE_RING_DISTANCE) / treeSize);

            for (int treeRingIndex = 0; treeRingIndex < treeRingCount; treeRingIndex++)
            {
                float treeRingRadius = MIN_TREE_RING_DISTANCE + treeSize * 0.5f + treeSize * treeRingIndex;
                float treeRingCircumference = 2.0f * Mathf.PI * treeRingRadius * treeRingRadius;

                int maxTreesInRing = Mathf.FloorToInt(treeRingCircumference / (treeSize * (1.0f + treeRingRadius)));
                // A ring with no trees gives an infinite angle, but its loop then does not run.
                float angleBetweenTrees = 360.0f / maxTreesInRing;

                for (int treeIndex = 0; treeIndex < maxTreesInRing; treeIndex++)
                {
                    float angle = angleBetweenTrees * treeIndex;
                    Vector3 forwardTile = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;

                    // The flat offset is pulled onto the sphere of radius planetRadius centred
                    // planetRadius below the building, so every spot sits on the planet surface.
                    Vector3 tileTransformLocalPosition = forwardTile * treeRingRadius;
                    Vector3 pointFromPlanetCentre = tileTransformLocalPosition + Vector3.up * planetRadius;
                    tileTransformLocalPosition -= pointFromPlanetCentre - pointFromPlanetCentre.normalized * planetRadius;

                    // Each spot faces along its outward offset from the building and uses the
                    // unprojected radial direction as up.
                    TreeData newTreeData = new TreeData()
                    {
                        _localPosition = tileTransformLocalPosition,
                        _rotation = Quaternion.LookRotation(tileTransformLocalPosition, pointFromPlanetCentre),
                    };

                    _treeDatas.Add(newTreeData);
                }
            }
        }

        void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _buildingRangeComponent = GetComponent<BuildingRangeComponent>();
            _resourceProducerComponent = GetComponent<ResourceProducerComponent>();
            // The tooltip stays hidden until ActivateTooltipTrigger is called.
            _efficiencyTooltipTrigger.gameObject.SetActive(false);

            _navZoneLayer = LayerMask.GetMask("NavZone");
            _buildingLayer = LayerMask.GetMask("Buildings");
        }

        void Update()
        {
            if (_buildingComponent.GetIsBuilt() && !_buildingComponent.GetIsShutdown())
            {
                // The timers advance only while the building is built, running and staffed, so the
                // cooldowns pause at all other times.
                if (_buildingComponent.GetWorkerCount() > 0)
                {
                    _timeSinceLastTreeCut += Time.deltaTime;
                    _timeSinceLastTreePlanted += Time.deltaTime;

                    // Only one random spot is examined per frame, so once a cooldown ends the
                    // action waits until a pick lands on a suitable tree.
                    TreeComponent treeComponent = _treeDatas[Random.Range(0, _treeDatas.Count)]._treeComponent;

                    if (treeComponent.gameObject.activeSelf)
                    {
                        if (treeComponent.IsAdult())
                        {
                            // A grown tree is cut only after the cooldown and only when output
                            // storage is below its maximum.
                            if (_timeSinceLastTreeCut >= MIN_TIME_BETWEEN_TREE_CUT
                                && ResourceUtilities.GetStorageCount(_resourceProducerComponent.GetOutputStorage()) < _resourceProducerComponent.GetMaxStorage())
                            {
                                _grownTreeCount--;
                                treeComponent.ChopDown();
                                _timeSinceLastTreeCut = 0.0f;
                                _buildingComponent.GetCurrentPlanet().GetPollutionManager().DecreaseDissipationLevel();
                            }
                        }
                        else if (!treeComponent.IsPlanted())
                        {
                            if (_timeSinceLastTreePlanted >= MIN_TIME_BETWEEN_TREE_PLANTED)
                            {
                                treeComponent.Plant();
                                _timeSinceLastTreePlanted = 0.0f;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Share of shown spots holding grown trees: 3 grown out of 12 shown gives 0.25, and no
        /// shown spots gives 0.
        /// </summary>
        public float GetTreesEfficiency()
        {
            float treeEfficiency = 0.0f;

            if (_activeTreeCount > 0)
            {
                treeEfficiency = (float) _grownTreeCount / _activeTreeCount;
            }

            return treeEfficiency;
        }

        /// <summary>
        /// Previews the share of usable spots around selectedBuilding, which need not be this
        /// component's building, and builds the layout from that building if none exists yet.
        /// </summary>
        public float GetTheoreticalAreaEfficiency(BuildingComponent selectedBuilding, Planet planet)
        {
            if (_treeDatas.Count <= 0)
            {
                InitialiseTreeDatas(selectedBuilding, planet._radius, planet.GetTreePrefab()._treeSize);
            }

            int activeTreeCount = 0;

            foreach (TreeData treeData in _treeDatas)
            {
                // A spot is valid when a sphere of radius 0.5 touches the NavZone layer and no
                // Buildings collider; 30 valid spots out of 40 give 0.75.
                bool validCell = true;

                Vector3 tileTransformLocalPosition = treeData._localPosition;

                Vector3 tilePosition = selectedBuilding.transform.TransformPoint(tileTransformLocalPosition);

                Collider[] navCollisions = Physics.OverlapSphere(tilePosition, 0.5f, _navZoneLayer);

                if (navCollisions.Length == 0)
                {
                    validCell = false;
                }
                else
                {
                    Collider[] buildingCollisions = Physics.OverlapSphere(tilePosition, 0.5f, _buildingLayer);

                    if (buildingCollisions.Length != 0)
                    {
                        validCell = false;
                    }
                }

                if (validCell)
                {
                    // Valid spots are drawn in red and invalid ones in yellow, five units along
                    // the spot's up direction; these Debug lines are only visible in the editor.
                    Debug.DrawLine(tilePosition,
                                   tilePosition + selectedBuilding.transform.TransformVector(treeData._rotation * Vector3.up * 5.0f), Color.red);

                    activeTreeCount++;
                }
                else
                {
                    Debug.DrawLine(tilePosition,
                                   tilePosition + selectedBuilding.transform.TransformVector(treeData._rotation * Vector3.up * 5.0f), Color.yellow);
                }
            }

            float areaEfficiency = (float) activeTreeCount / _treeDatas.Count;
            return areaEfficiency;
        }

        public float GetAreaEfficiency()
        {
            // Uses the count kept by absorption and the last UpdateTreeCells rather than a fresh
            // physics check.
            float areaEfficiency = (float) _activeTreeCount / _treeDatas.Count;
            return areaEfficiency;
        }

        public float GetMaxServiceRange()
        {
            return _buildingRangeComponent.GetMaxServiceRange();
        }

        /// <summary>
        /// Re-tests every spot the same way as the preview and resets _activeTreeCount to the
        /// number of valid spots.
        /// </summary>
        public void UpdateTreeCells()
        {
            _activeTreeCount = 0;
            foreach (TreeData treeData in _treeDatas)
            {
                bool validCell = true;

                Vector3 tileTransformLocalPosition = treeData._localPosition;

                Vector3 tilePosition = _buildingComponent.transform.TransformPoint(tileTransformLocalPosition);

                Collider[] navCollisions = Physics.OverlapSphere(tilePosition, 0.5f, _navZoneLayer);

                if (navCollisions.Length == 0)
                {
                    validCell = false;
                }
                else
                {
                    Collider[] buildingCollisions = Physics.OverlapSphere(tilePosition, 0.5f, _buildingLayer);

                    if (buildingCollisions.Length != 0)
                    {
                        validCell = false;
                    }
                }

                if (validCell)
                {
                    _activeTreeCount++;

                    // A spot that becomes valid is passed through ChopDown before it is shown, and
                    // showing it does not change _grownTreeCount.
                    if (!treeData._treeComponent.gameObject.activeSelf)
                    {
                        treeData._treeComponent.ChopDown();
                        treeData._treeComponent.gameObject.SetActive(true);
                    }

                    Debug.DrawLine(tilePosition,
                                   tilePosition + _buildingComponent.transform.TransformVector(treeData._rotation * Vector3.up * 5.0f), Color.red);
                }
                else
                {
                    // A grown tree leaving the shown spots takes its count and dissipation with it.
                    if (treeData._treeComponent.gameObject.activeSelf && treeData._treeComponent.IsAdult())
                    {
                        _grownTreeCount--;
                        _buildingComponent.GetCurrentPlanet().GetPollutionManager().DecreaseDissipationLevel();
                    }
                    treeData._treeComponent.gameObject.SetActive(false);

                    Debug.DrawLine(tilePosition,
                                   tilePosition + _buildingComponent.transform.TransformVector(treeData._rotation * Vector3.up * 5.0f), Color.yellow);
                }
            }
        }

        /// <summary>
        /// Raises the grown count and dissipation together; the matching decreases happen when
        /// Update cuts a tree or UpdateTreeCells hides a grown one.
        /// </summary>
        public void AddGrownTree()
        {
            _grownTreeCount++;
            _buildingComponent.GetCurrentPlanet().GetPollutionManager().IncreaseDissipationLevel();
        }

        public SaveData.WoodcutterSaveData Save()
        {
            SaveData.WoodcutterSaveData woodcutterSaveData = new SaveData.WoodcutterSaveData()
            {
                _treesSaveData = new List<SaveData.TreeSaveData>()
            };

            // Collects one tree record per spot, in spot order.
            foreach (WoodcutterComponent.TreeData treeData in _treeDatas)
            {
                SaveData.TreeSaveData treeSaveData = treeData._treeComponent.Save();
                woodcutterSaveData._treesSaveData.Add(treeSaveData);
            }

            return woodcutterSaveData;
        }

        public void Load(SaveData.WoodcutterSaveData saveData)
        {
            // Saved records are applied by index, so the spots must already exist in the same
            // order and be at least as many as the records; the grown count restarts at 0 and
            // _activeTreeCount is left unchanged.
            _grownTreeCount = 0;

            for (int i = 0; i < saveData._treesSaveData.Count; i++)
            {
                SaveData.TreeSaveData treeSaveData = saveData._treesSaveData[i];
                _treeDatas[i]._treeComponent.Load(treeSaveData);
            }
        }

        public void ActivateTooltipTrigger()
        {
            _efficiencyTooltipTrigger.gameObject.SetActive(true);
        }

        public void DeactivateTooltipTrigger()
        {
            _efficiencyTooltipTrigger.gameObject.SetActive(false);
        }

        public void SaveTrees(Planet planet)
        {
            // Hands planted trees over to the planet as orphans and leaves unplanted spots out.
            foreach (TreeData treeData in _treeDatas)
            {
                if (treeData._treeComponent.IsPlanted())
                {
                    planet.RegisterOrphanTree(treeData._treeComponent);
                }
            }
        }

        /// <summary>
        /// Per-spot layout in the building's local space, plus the tree object created for that
        /// spot.
        /// </summary>
        class TreeData
        {
            public Vector3 _localPosition;
            public Quaternion _rotation;
            public TreeComponent _treeComponent;
        }
    }
}
