// Stand-in for Unity's rendering modules (UnityEngine.Renderer and its kinds, Material, Shader, Sprite,
// Light, ParticleSystem, UnityEngine.U2D.SpriteAtlas) and for UnityEngine.TextAsset: nothing is drawn;
// components and assets keep the values set on them. Art is not shipped: assets are blank placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader: only its property-name ids are used.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();

        /// <summary>The id of a property name: the same name always gives the same id.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_propertyIds)
            {
                if (!s_propertyIds.TryGetValue(name, out int id))
                {
                    id = s_propertyIds.Count + 1;
                    s_propertyIds[name] = id;
                }
                return id;
            }
        }
    }

    /// <summary>A material: its colour and the shader properties given values on it.</summary>
    public class Material : Object
    {
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();

        public Color color { get; set; } = Color.white;

        /// <summary>True for a property the material holds a value for.</summary>
        public bool HasProperty(int nameID) => _ints.ContainsKey(nameID);

        public void SetInt(int nameID, int value) => _ints[nameID] = value;

        /// <summary>A copy with its own property values, as a renderer's instanced material is.</summary>
        internal Material CloneInstance()
        {
            var instance = new Material { name = name + " (Instance)", color = color };
            foreach (KeyValuePair<int, int> pair in _ints) instance._ints[pair.Key] = pair.Value;
            return instance;
        }
    }

    /// <summary>A 2D image asset: a blank placeholder with a name.</summary>
    public class Sprite : Object
    {
    }

    /// <summary>Holds the materials that would draw an object. Reading material/materials gives this
    /// renderer's own copies, made on first read, so changing them leaves the shared asset alone.</summary>
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = new Material[0];
        private readonly HashSet<Material> _instances = new HashSet<Material>();

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public Material material
        {
            get
            {
                if (_materials.Length == 0) _materials = new[] { new Material { name = name + " Material" } };
                return Instanced(0);
            }
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[_materials.Length];
                for (int i = 0; i < _materials.Length; i++) result[i] = Instanced(i);
                return result;
            }
        }

        private Material Instanced(int index)
        {
            Material current = _materials[index];
            if (current == null || _instances.Contains(current)) return current;
            Material instance = current.CloneInstance();
            _instances.Add(instance);
            _materials[index] = instance;
            return instance;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }

    /// <summary>A polyline through the points set on it.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, System.Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] private bool _emitting = true;

        public bool emitting
        {
            get => _emitting;
            set => _emitting = value;
        }
    }

    /// <summary>A particle effect: no particle is simulated, so Play and Stop have nothing to do.</summary>
    public class ParticleSystem : Component
    {
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    /// <summary>Static batching merges meshes for drawing; nothing is drawn, so there is nothing to do.</summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot)
        {
        }
    }

    /// <summary>A light: only switched on and off.</summary>
    public class Light : Behaviour
    {
    }

    /// <summary>A text file asset. The game reads its definition tables through it.</summary>
    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset(string text) => _text = text ?? "";

        public string text => _text;
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A sprite atlas: art is not shipped, so GetSprite gives a blank sprite of the asked name
    /// (the same sprite each time for the same name).</summary>
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        public Sprite GetSprite(string name)
        {
            if (!_sprites.TryGetValue(name, out Sprite sprite))
            {
                sprite = new Sprite { name = name };
                _sprites[name] = sprite;
            }
            return sprite;
        }
    }
}
