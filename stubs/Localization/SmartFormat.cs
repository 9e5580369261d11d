// Stand-in for UnityEngine.Localization.SmartFormat and .Extensions (Unity's Localization package): the Smart class that
// src imports statically (nothing of it is called), and PersistentVariablesSource's batching calls, which have nothing to
// batch: no string listens to its variables.

namespace UnityEngine.Localization.SmartFormat
{
    /// <summary>Only named by <c>using static</c>; no member is called.</summary>
    public static class Smart
    {
    }
}

namespace UnityEngine.Localization.SmartFormat.Extensions
{
    public class PersistentVariablesSource
    {
        public static void BeginUpdating()
        {
        }

        public static void EndUpdating()
        {
        }
    }
}
