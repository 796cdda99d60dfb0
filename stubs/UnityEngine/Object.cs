// Stand-in for the Unity engine: objects, components and the coroutines of the player loop,
// with only the members that the SDK calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        // No scenes are loaded here, so every object stays.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public string name;

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            return new T();
        }
    }

    public class MonoBehaviour : Object
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            PlayerLoop.Step(coroutine);
            if (!coroutine.done)
                PlayerLoop.running.Add(coroutine);
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }
    }

    /// <summary>
    /// The host calls Run to play frames until no coroutine waits. A coroutine that yielded a WWW
    /// resumes once its request has ended, one that yielded a Coroutine once that one has ended,
    /// any other one in the next frame.
    /// </summary>
    public static class PlayerLoop
    {
        internal static List<Coroutine> running = new List<Coroutine>();

        public static void Run()
        {
            while (running.Count > 0)
            {
                Thread.Sleep(1);
                foreach (Coroutine coroutine in running.ToArray())
                {
                    if (IsReady(coroutine.routine.Current))
                        Step(coroutine);
                }
                running.RemoveAll(coroutine => coroutine.done);
            }
        }

        static bool IsReady(object wait)
        {
            if (wait is WWW)
                return ((WWW)wait).Poll();
            if (wait is Coroutine)
                return ((Coroutine)wait).done;
            return true;
        }

        // An exception is logged and ends its coroutine, as in Unity.
        internal static void Step(Coroutine coroutine)
        {
            try
            {
                coroutine.done = !coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                coroutine.done = true;
            }
        }
    }
}
