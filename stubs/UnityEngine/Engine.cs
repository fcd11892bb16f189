// Stand-in for the Unity engine's player loop: one Engine.Step() runs one frame of 0.02 s over the
// active objects of the scene, calling the scripts' lifecycle methods by name as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        internal static readonly List<Routine> routines = new List<Routine>();
        static int frame;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float resumeAt;
        }

        static bool Due(float at) => at <= Time.time + 1e-4f;

        // False when the routine has ended.
        internal static bool Advance(Routine r)
        {
            if (!r.steps.MoveNext())
            {
                return false;
            }
            // yield return null waits for the next frame.
            r.resumeAt = Time.time + (r.steps.Current is WaitForSeconds w ? w.seconds : 1e-3f);
            return true;
        }

        internal static object Call(Behaviour b, string method, params object[] args) =>
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);

        static void CallAll(string method)
        {
            foreach (Behaviour b in Active<Behaviour>())
            {
                if (b.started)
                {
                    Call(b, method);
                }
            }
        }

        internal static List<T> Active<T>() =>
            Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        public static void Reset()
        {
            Objects.Clear();
            doomed.Clear();
            routines.Clear();
            Physics.contacts.Clear();
            frame = 0;
            Time.time = 0;
            Input.Horizontal = Input.Vertical = 0;
        }

        public static void Step()
        {
            Time.time = ++frame * Time.deltaTime;
            // Only Start, FixedUpdate, Update and LateUpdate are called here, and Start only for
            // behaviours on active objects. Unity also calls Awake, OnEnable and its other
            // messages.
            foreach (Behaviour b in Active<Behaviour>().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            // FixedUpdate runs exactly once per Step here. Unity runs it on its own fixed
            // timestep, which can mean zero or several calls in one frame.
            CallAll("FixedUpdate");
            Physics.Simulate();
            CallAll("Update");
            foreach (Routine r in routines.ToList())
            {
                if (r.owner.destroyed)
                {
                    routines.Remove(r);
                }
                else if (r.owner.gameObject.activeInHierarchy && Due(r.resumeAt) && !Advance(r))
                {
                    routines.Remove(r);
                }
            }
            CallAll("LateUpdate");
            foreach (var d in doomed.Where(d => Due(d.at)).ToList())
            {
                doomed.Remove(d);
                Kill(d.obj);
            }
            Input.LeftButtonDown = false;
            Input.KeyDown = null;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < MathF.Round(seconds / Time.deltaTime); i++)
            {
                Step();
            }
        }

        // A destroyed GameObject takes its components and its children with it.
        static void Kill(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject g && Objects.Remove(g))
            {
                g.components.ForEach(c => c.destroyed = true);
                Objects.Where(o => ReferenceEquals(o.transform.parent, g.transform)).ToList().ForEach(Kill);
            }
        }
    }
}
