// Stand-in for Unity's coroutines and yield instructions (Unity's engine core), run by the frame driver:
// null waits a frame, WaitForSeconds scaled time, WaitForSecondsRealtime unscaled time, a nested
// IEnumerator or Coroutine its end, and an AsyncOperation its completion.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waitingOn;
        internal float _waitUntil;
        internal bool _isDone;
        internal int _lastAdvanceFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            _isDone = true;
            _owner._coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _endTime;

        public WaitForSecondsRealtime(float time) => _endTime = Time.unscaledTime + time;

        public override bool keepWaiting => Time.unscaledTime < _endTime;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// Only isDone is kept, set through Complete; Unity's AsyncOperation also reports progress,
    /// priority and allowSceneActivation and raises a completed event, none of which exist here.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }

        protected internal void Complete()
        {
            isDone = true;
        }
    }

    internal static class CoroutineRunner
    {
        private static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static void Clear() => s_running.Clear();

        internal static void Begin(Coroutine coroutine)
        {
            s_running.Add(coroutine);
            Advance(coroutine);
        }

        /// <summary>Resumes every coroutine whose wait is over; endOfFrame only stops those whose owner is gone.</summary>
        internal static void ResumeAll(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (coroutine._isDone || !coroutine._owner || !coroutine._owner.gameObject.activeInHierarchy)
                {
                    if (!coroutine._isDone) coroutine.Stop();
                    s_running.Remove(coroutine);
                    continue;
                }
                if (endOfFrame) continue;
                if (coroutine._lastAdvanceFrame == Time.frameCount) continue;
                if (!IsWaitOver(coroutine)) continue;
                Advance(coroutine);
                if (coroutine._isDone) s_running.Remove(coroutine);
            }
        }

        private static bool IsWaitOver(Coroutine coroutine)
        {
            switch (coroutine._waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= coroutine._waitUntil;
                case Coroutine other:
                    return other._isDone;
                case AsyncOperation operation:
                    return operation.isDone;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                default:
                    return true;
            }
        }

        /// <summary>Runs the coroutine up to its next wait.</summary>
        private static void Advance(Coroutine coroutine)
        {
            coroutine._waitingOn = null;
            coroutine._lastAdvanceFrame = Time.frameCount;
            while (coroutine._stack.Count > 0 && !coroutine._isDone)
            {
                IEnumerator top = coroutine._stack.Peek();
                bool hasNext;
                try
                {
                    hasNext = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception, coroutine._owner);
                    coroutine.Stop();
                    return;
                }
                if (!hasNext)
                {
                    coroutine._stack.Pop();
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) continue;
                        coroutine._waitingOn = custom;
                        return;
                    case IEnumerator nested:
                        coroutine._stack.Push(nested);
                        continue;
                    case Coroutine other when other._isDone:
                        continue;
                    case AsyncOperation operation when operation.isDone:
                        continue;
                    case WaitForSeconds wait:
                        coroutine._waitUntil = Time.time + wait._seconds;
                        coroutine._waitingOn = wait;
                        return;
                    default:
                        coroutine._waitingOn = current;
                        return;
                }
            }
            coroutine.Stop();
        }
    }
}
