// Stands in for UnityEngine.MonoBehaviour (coroutines; messages are found by reflection in Engine),
// Coroutine, YieldInstruction, WaitForSeconds and WaitForEndOfFrame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now, then on Engine.Step frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.Coroutines.Add(co);
            Engine.Advance(co);
            return co;
        }

        /// <summary>
        /// This stub has only the IEnumerator overload; Unity can also stop a coroutine by
        /// Coroutine or by method name.
        /// </summary>
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.Coroutines.Where(c => c.Owner == this && c.Root == routine))
            {
                co.Done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.Coroutines.Where(c => c.Owner == this))
            {
                co.Done = true;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal double ResumeAt;
        internal int Frame;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            Owner = owner;
            Root = root;
            Stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
