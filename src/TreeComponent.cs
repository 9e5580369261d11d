/*
 * Grows a tree from zero scale to a random maximum and tells its woodcutter when it is fully
 * grown. The component's enabled flag doubles as the growth switch: Plant turns Update on, while
 * reaching full size, SetTree, SetSize and ChopDown turn it off. Save stores the growth state and
 * local placement. Load restores them, reports a grown tree to its woodcutter, and restores
 * placement only for trees without one. InitialiseDependencies must therefore run before Load for
 * trees that belong to a woodcutter.
 */
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo
{
    public class TreeComponent : MonoBehaviour
    {
        public bool _isOnMap = false;

        public float _treeSize = 1.6f;

        private float _size;

        private float _maxSize;

        private bool _isPlanted = false;

        private WoodcutterComponent _woodcutter;
        private OcclusionComponent _occlusionComponent;

        public void InitialiseDependencies(WoodcutterComponent woodcutterComponent, PlanetVisibilityManager planetVisibilityManager)
        {
            _woodcutter = woodcutterComponent;
            _occlusionComponent = GetComponent<OcclusionComponent>();
            
            planetVisibilityManager.AddObject(_occlusionComponent);
        }

        private void Update()
        {
            if (_isPlanted && _size < _maxSize)
            {
                // Growth is linear. For example, at a rate of 0.1 per second, a tree with maximum
                // size 0.8 is fully grown after 8 seconds, possibly overshooting slightly on the
                // last frame.
                _size += GameplayConfig.TREES_GROW_RATE * Time.deltaTime;
                transform.localScale = Vector3.one * _size;
                if (_size >= _maxSize)
                {
                    // Runs only once per growth, because the component disables itself right
                    // after.
                    _woodcutter.AddGrownTree();

                    // disable Update and let woodcutter remove this treeComponent
                    enabled = false;
                }
            }
        }

        /// <summary>
        /// Copies another tree's growth state and scale without telling any woodcutter.
        /// </summary>
        public void SetTree(TreeComponent treeComponent)
        {
            _size = treeComponent._size;
            _maxSize = treeComponent._maxSize;
            _isPlanted = treeComponent._isPlanted;

            transform.localScale = Vector3.one * _size;

            // disable Update as we don't want to add it to the woodcutter yet
            enabled = false;
        }

        public void Plant()
        {
            _size = 0;
            _isPlanted = true;
            // The full-grown size is a random float between 0.6 and 1.
            _maxSize = Random.Range(0.6f, 1f);

            transform.localScale = Vector3.one * _size;

            // enable Update to process tree growth
            enabled = true;
        }

        public bool IsAdult()
        {
            // A chopped-down tree is never adult, whatever its size fields hold.
            return _isPlanted && _size >= _maxSize;
        }

        public bool IsPlanted()
        {
            return _isPlanted;
        }

        public void ChopDown()
        {
            _size = 0;
            _isPlanted = false;
            transform.localScale = Vector3.one * _size;

            // disable Update
            enabled = false;
        }

        /// <summary>
        /// Makes the tree instantly full-grown at the given size, since maximum equals size,
        /// without notifying the woodcutter.
        /// </summary>
        public void SetSize(float treeSize)
        {
            _size = treeSize;
            _isPlanted = true;
            _maxSize = treeSize;

            transform.localScale = Vector3.one * _size;
            
            // disable Update as we don't want to add it to the woodcutter yet
            enabled = false;
        }
        
        public SaveData.TreeSaveData Save()
        {
            SaveData.TreeSaveData saveData = new SaveData.TreeSaveData();
            
            saveData._isPlanted = _isPlanted;
            saveData._size = _size;
            saveData._maxSize = _maxSize;
            saveData._localPosition = transform.localPosition;
            saveData._localRotation = transform.localRotation;
            
            return saveData;
        }

        public void Load(SaveData.TreeSaveData treeSaveData)
        {
            _isPlanted = treeSaveData._isPlanted;
            _size = treeSaveData._size;
            _maxSize = treeSaveData._maxSize;

            // Both branches apply the saved scale, so an unplanted tree keeps whatever size it was
            // saved with.
            if (_isPlanted)
            {
                transform.localScale = Vector3.one * _size;
                
                if (_size >= _maxSize)
                {
                    // Without a woodcutter, a grown tree is not reported and Update is left as it
                    // was.
                    if (_woodcutter != null)
                    {
                        _woodcutter.AddGrownTree();

                        // disable Update and let woodcutter remove this treeComponent
                        enabled = false;
                    }
                }
            }
            else
            {
                transform.localScale = Vector3.one * _size;
            }

            // Only trees without a woodcutter take their saved position and rotation.
            if (_woodcutter == null)
            {
                transform.localPosition = treeSaveData._localPosition;
                transform.localRotation = treeSaveData._localRotation;
            }
        }

        public bool HasWoodcutter()
        {
            return _woodcutter != null;
        }
    }
}
