// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// A background operation (scene loading). Done is set by the host's frame loop.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity's AsyncOperation also has allowSceneActivation, priority and a completed event,
        /// while this stub offers only progress and isDone, and both are set from outside the
        /// class.
        /// </summary>
        internal float m_Progress;
        internal bool m_IsDone;

        public float progress => m_Progress;

        public bool isDone => m_IsDone;
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested on top) and what it waits on.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal Coroutines.Wait m_Wait;
        internal double m_Until;
        internal int m_Frame;
        internal long m_Pass;
        internal object m_Target;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        internal enum Wait
        {
            NextFrame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Coroutine,
            Operation
        }

        internal static readonly List<Coroutine> s_All = new List<Coroutine>();
        // Counts the fixed-step and end-of-frame passes, so a coroutine resumes only in a pass after its yield.
        static long s_Pass;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        static bool OwnerGone(Coroutine co) => co.m_Owner == null || !co.m_Owner.gameObject.activeInHierarchy;

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (OwnerGone(co))
                {
                    co.m_Done = true;
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogExceptionInternal(e);
                    Finish(co);
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object value = top.Current;
                co.m_Frame = Time.frameCount;
                co.m_Pass = s_Pass;
                co.m_Target = value;
                if (value is IEnumerator)
                {
                    co.m_Stack.Push((IEnumerator)value);
                    continue;
                }
                if (value is Coroutine)
                {
                    co.m_Wait = ((Coroutine)value).m_Done ? Wait.NextFrame : Wait.Coroutine;
                }
                else if (value is WaitForSeconds)
                {
                    co.m_Wait = Wait.Seconds;
                    co.m_Until = Time.exactTime + ((WaitForSeconds)value).m_Seconds;
                }
                else if (value is WaitForFixedUpdate)
                {
                    co.m_Wait = Wait.FixedUpdate;
                }
                else if (value is WaitForEndOfFrame)
                {
                    co.m_Wait = Wait.EndOfFrame;
                }
                else if (value is AsyncOperation)
                {
                    co.m_Wait = Wait.Operation;
                }
                else
                {
                    co.m_Wait = Wait.NextFrame;
                }
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            foreach (Coroutine waiter in s_All.ToArray())
            {
                if (!waiter.m_Done && waiter.m_Wait == Wait.Coroutine && waiter.m_Target == co)
                {
                    waiter.m_Wait = Wait.NextFrame;
                    Step(waiter);
                }
            }
        }

        /// <summary>Resumes the coroutines that wait for the given point of the frame.</summary>
        internal static void Run(Wait phase)
        {
            if (phase != Wait.NextFrame)
            {
                s_Pass++;
            }
            int count = s_All.Count;
            for (int i = 0; i < count && i < s_All.Count; i++)
            {
                Coroutine co = s_All[i];
                if (co.m_Done) continue;
                if (OwnerGone(co))
                {
                    co.m_Done = true;
                    continue;
                }
                bool due;
                switch (co.m_Wait)
                {
                    case Wait.NextFrame:
                        due = phase == Wait.NextFrame && Time.frameCount > co.m_Frame;
                        break;
                    case Wait.Seconds:
                        due = phase == Wait.NextFrame && Time.frameCount > co.m_Frame && Time.exactTime >= co.m_Until - 1e-6;
                        break;
                    case Wait.Operation:
                        due = phase == Wait.NextFrame && Time.frameCount > co.m_Frame && ((AsyncOperation)co.m_Target).m_IsDone;
                        break;
                    case Wait.FixedUpdate:
                    case Wait.EndOfFrame:
                        due = phase == co.m_Wait && s_Pass > co.m_Pass;
                        break;
                    default:
                        due = false;
                        break;
                }
                if (due)
                {
                    Step(co);
                }
            }
        }

        /// <summary>Stops the coroutines whose behaviour is destroyed or whose object became inactive.</summary>
        internal static void StopOrphans()
        {
            foreach (Coroutine co in s_All)
            {
                if (!co.m_Done && OwnerGone(co))
                {
                    co.m_Done = true;
                }
            }
        }

        internal static void Compact() => s_All.RemoveAll(co => co.m_Done);
    }
}
