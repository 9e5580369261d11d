// Stand-in for Unity's animation modules (UnityEngine.Animator, UnityEngine.Animations constraints):
// nothing is animated; the components keep the parameters and settings given to them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps the parameters set on it; no state machine runs.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _triggers = new Dictionary<int, bool>();

        /// <summary>The id of a parameter name: the same name always gives the same id.</summary>
        public static int StringToHash(string name) => unchecked((int) Crc32.Compute(System.Text.Encoding.UTF8.GetBytes(name)));

        public void SetTrigger(int id) => _triggers[id] = true;
    }
}

namespace UnityEngine.Animations
{
    /// <summary>A source a constraint follows, with its weight.</summary>
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    /// <summary>Keeps its sources and settings; the stand-in does not turn the transform.</summary>
    public class LookAtConstraint : Behaviour
    {
        private readonly List<ConstraintSource> _sources = new List<ConstraintSource>();

        public bool useUpObject { get; set; }
        public Transform worldUpObject { get; set; }
        public bool constraintActive { get; set; }

        /// <summary>Adds a source and returns its index.</summary>
        public int AddSource(ConstraintSource source)
        {
            _sources.Add(source);
            return _sources.Count - 1;
        }
    }
}
