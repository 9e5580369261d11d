// Stand-in for UnityEngine.Localization.SmartFormat and .Extensions (Unity's Localization package): the Smart class that
// src imports statically (nothing of it is called), and PersistentVariablesSource's batching of variable changes.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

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
        private static int s_UpdateDepth;
        private static readonly List<(IVariable variable, Action raise)> s_Pending = new List<(IVariable, Action)>();

        static PersistentVariablesSource()
        {
            FrameDriver.Resetting += () =>
            {
                s_UpdateDepth = 0;
                s_Pending.Clear();
            };
        }

        /// <summary>Holds back the variables' change notifications until EndUpdating, so several values can be
        /// set and the strings using them refreshed once.</summary>
        public static void BeginUpdating() => s_UpdateDepth++;

        public static void EndUpdating()
        {
            if (s_UpdateDepth > 0) s_UpdateDepth--;
            if (s_UpdateDepth > 0) return;
            var pending = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var (_, raise) in pending) raise();
        }

        internal static void OnValueChanged(IVariable variable, Action raise)
        {
            if (s_UpdateDepth == 0)
            {
                raise();
                return;
            }
            if (!s_Pending.Exists(p => ReferenceEquals(p.variable, variable))) s_Pending.Add((variable, raise));
        }
    }
}
