// Stand-in for Unity's animation modules (UnityEngine.Animator, UnityEngine.Animations constraints):
// nothing is animated; the constraint keeps the settings given to it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>No state machine runs, so a trigger set on it starts nothing.</summary>
    public class Animator : Behaviour
    {
        /// <summary>The id of a parameter name: the same name always gives the same id.</summary>
        public static int StringToHash(string name) => unchecked((int) Crc32.Compute(System.Text.Encoding.UTF8.GetBytes(name)));

        public void SetTrigger(int id)
        {
        }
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
