/*
 * Base for coroutines whose body a subclass writes as Run and that run on a host MonoBehaviour set
 * by InitBase. InitBase has to come before Start, because Start uses the host to launch Run and
 * records the start time that CheckTimeIsOver measures against. The pre and post actions are only
 * stored here for subclasses to call. Stop halts the coroutine when both host and handle exist and
 * always drops the handle.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// A coroutine run on a host MonoBehaviour, with optional actions before/after it and a maximal
    /// life time in seconds (negative: unlimited).
    /// </summary>
    public abstract class AStandardCoroutine
    {
        protected MonoBehaviour baseOfCoroutine;
        protected Action preAction;
        protected Action postAction;
        protected bool baseInitialized;
        private float maximalLifeTime;
        private float startTime;
        private Coroutine running;

        protected void InitBase(MonoBehaviour baseOfCoroutine, Action preAction, Action postAction, float maximalLifeTime)
        {
            this.baseOfCoroutine = baseOfCoroutine;
            this.preAction = preAction;
            this.postAction = postAction;
            this.maximalLifeTime = maximalLifeTime;
            baseInitialized = true;
        }

        protected abstract IEnumerator Run();

        public void Start()
        {
            startTime = Time.time;
            running = baseOfCoroutine.StartCoroutine(Run());
        }

        protected bool CheckTimeIsOver()
        {
            // With a limit of 2 and a start at time 10 this turns true from 12 on; a negative
            // limit never turns true.
            return maximalLifeTime >= 0f && Time.time - startTime >= maximalLifeTime;
        }

        public virtual void Stop()
        {
            if (running != null && baseOfCoroutine != null)
                baseOfCoroutine.StopCoroutine(running);
            running = null;
        }
    }
}
