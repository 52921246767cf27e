/*
 * Runs the end-of-game animation as a coroutine. Each tick recolors one hex of the winning path
 * with the current color from the settings list. When fireworks are on, it also flips the target
 * hexes' visibility every third tick and shows a positive effect object. The loop ends on the base
 * class time limit, after a set number of path cycles, or when Stop is called. The static
 * factories fill in defaults and call InitBase and then Init before the coroutine runs. When the
 * loop ends or Stop is called, path colors are reset, targets are shown again and the effect is
 * hidden.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Prefabs;
    using Assets.Scripts.Conf;
    using Assets.Scripts.Util;

    public class EndOfGameCOR : AStandardCoroutine
    {
        public const float StandaloneVictoryLifetimeSeconds = 10f;

        private List<HexaScript> pathAsList;
        private HexaScript target;
        private List<HexaScript> blinkTargets;
        private GameSettings gset;
        private GameObject endOfGamePositiveEffect;
        private int pathBlinkCycles;
        private bool showFirework;
        private bool externallyStopped;

        /// <summary>
        /// Defaults pathBlinkCycles to -1, which leaves only the time limit or Stop to end the
        /// loop, and turns fireworks on.
        /// </summary>
        public static EndOfGameCOR GetInstance(MonoBehaviour baseOfCoroutine, Action preAction, Action postAction, float maximalLifeTime, SortedSet<HexaScript> path, HexaScript target, GameSettings gset)
        {
            return EndOfGameCOR.GetInstance(
                baseOfCoroutine, preAction, postAction, maximalLifeTime, path, target, gset,
                pathBlinkCycles: -1, showFirework: true, additionalBlinkTargets: null);
        }

        public static EndOfGameCOR GetInstance(MonoBehaviour baseOfCoroutine, Action preAction, Action postAction, float maximalLifeTime, SortedSet<HexaScript> path, HexaScript target, GameSettings gset, IEnumerable<HexaScript> additionalBlinkTargets)
        {
            return EndOfGameCOR.GetInstance(
                baseOfCoroutine, preAction, postAction, maximalLifeTime, path, target, gset,
                pathBlinkCycles: -1, showFirework: true, additionalBlinkTargets: additionalBlinkTargets);
        }

        public static EndOfGameCOR GetInstance(MonoBehaviour baseOfCoroutine, Action preAction, Action postAction, float maximalLifeTime, SortedSet<HexaScript> path, HexaScript target, GameSettings gset, int pathBlinkCycles, bool showFirework)
        {
            return EndOfGameCOR.GetInstance(
                baseOfCoroutine, preAction, postAction, maximalLifeTime, path, target, gset,
                pathBlinkCycles, showFirework, additionalBlinkTargets: null);
        }

        public static EndOfGameCOR GetInstance(MonoBehaviour baseOfCoroutine, Action preAction, Action postAction, float maximalLifeTime, SortedSet<HexaScript> path, HexaScript target, GameSettings gset,
            int pathBlinkCycles, bool showFirework, IEnumerable<HexaScript> additionalBlinkTargets)
        {
            EndOfGameCOR eogc = new EndOfGameCOR();
            eogc.InitBase(baseOfCoroutine, preAction, postAction, maximalLifeTime);
            eogc.Init(path, target, gset, pathBlinkCycles, showFirework, additionalBlinkTargets);
            return eogc;
        }

        internal System.Collections.Generic.IReadOnlyList<HexaScript> BlinkTargets
        {
            get { return blinkTargets; }
        }

        private void Init(SortedSet<HexaScript> path, HexaScript target, GameSettings gset,
            int pathBlinkCycles, bool showFirework, IEnumerable<HexaScript> additionalBlinkTargets)
        {
            this.gset = gset;
            this.target = target;
            this.pathBlinkCycles = pathBlinkCycles;
            this.showFirework = showFirework;
            this.blinkTargets = BuildBlinkTargets(target, additionalBlinkTargets);
            // Blink targets are removed from the path list so they are shown and hidden rather
            // than recolored; because the path comes from a SortedSet, each hex appears once.
            this.pathAsList = path.ToList();
            foreach (HexaScript blinkTarget in blinkTargets)
            {
                this.pathAsList.Remove(blinkTarget);
            }

            // The effect object is found by name under the coroutine host and moved to the
            // target's x and y while keeping its own z.
            endOfGamePositiveEffect = HierarchyUtil.FindByNameInHierarchy(this.baseOfCoroutine.gameObject, "EndOfGamePositivEffect");
            if (endOfGamePositiveEffect != null && this.target != null)
            {
                Transform effectTf = endOfGamePositiveEffect.transform;
                effectTf.position = new Vector3(this.target.transform.position.x, this.target.transform.position.y, effectTf.position.z);
            }
        }

        /// <summary>
        /// Puts the primary target first and drops nulls and duplicates; the result is empty when
        /// the primary is null and no extra targets are given.
        /// </summary>
        private static List<HexaScript> BuildBlinkTargets(HexaScript primary, IEnumerable<HexaScript> additionalBlinkTargets)
        {
            List<HexaScript> targets = new List<HexaScript>();
            AddUniqueBlinkTarget(targets, primary);
            if (additionalBlinkTargets != null)
            {
                foreach (HexaScript hex in additionalBlinkTargets)
                {
                    AddUniqueBlinkTarget(targets, hex);
                }
            }

            return targets;
        }

        private static void AddUniqueBlinkTarget(List<HexaScript> list, HexaScript hex)
        {
            if (hex != null && !list.Contains(hex))
            {
                list.Add(hex);
            }
        }

        protected override IEnumerator Run()
        {
            if (!this.baseInitialized)
            {
                throw new System.Exception("EndOfGameCOR is not initialized");
            }

            this.preAction?.Invoke();

            if (this.showFirework && endOfGamePositiveEffect != null)
            {
                endOfGamePositiveEffect.SetActive(true);
            }
            int colorIdx = 0;
            int pathIdx = 0;
            bool showTarget = true;
            int TARGET_BLINKING_TICK_COUNT = 3;
            int targetBlinkingTick = 0;
            int completedPathCycles = 0;
            // Example with 4 path hexes and pathBlinkCycles 2: ticks 1 to 4 use color 0, tick 4
            // wraps and advances the color, and tick 8 completes the second cycle and breaks
            // before its wait. With an empty path and pathBlinkCycles 2, the loop instead ends
            // after 2 × 3 = 6 ticks. The color list must be non-empty whenever the path is.
            int pathLen = this.pathAsList?.Count ?? 0;
            while (!this.CheckTimeIsOver() && !externallyStopped)
            {
                if (pathLen > 0)
                {
                    pathAsList[pathIdx].SetTemporaryColor(gset.EndOfGameChangingColorList[colorIdx]);
                    if (++pathIdx >= pathLen)
                    {
                        pathIdx = 0;
                        colorIdx = (colorIdx + 1) % gset.EndOfGameChangingColorList.Count;
                        if (++completedPathCycles >= pathBlinkCycles &&
                            pathBlinkCycles > 0)
                        {
                            break;
                        }
                    }
                }
                else if (pathBlinkCycles > 0)
                {
                    if (++completedPathCycles >= pathBlinkCycles * TARGET_BLINKING_TICK_COUNT)
                    {
                        break;
                    }
                }

                // Blinking depends on showFirework. The tick counter starts at 0, so the first
                // tick hides the targets and every third tick after that flips them.
                if (this.showFirework && blinkTargets.Count > 0)
                {
                    if ((targetBlinkingTick % TARGET_BLINKING_TICK_COUNT) == 0)
                    {
                        targetBlinkingTick = 0;
                        showTarget = !showTarget;
                        this.SetBlinkTargetsActive(showTarget);
                    }
                    targetBlinkingTick++;
                }
                yield return new WaitForSeconds(gset.EndOfGameBlinkPeriodSeconds);
            }

            // After Stop, the visuals were already restored there, so only postAction runs.
            if (externallyStopped)
            {
                this.postAction?.Invoke();
                yield break;
            }

            this.DoRestoreVisuals();
            this.postAction?.Invoke();
        }

        /// <summary>
        /// A repeated call only forwards to base.Stop. The first call sets the flag so the loop
        /// exits and Run skips a second restore, then restores the visuals immediately.
        /// </summary>
        public override void Stop()
        {
            if (externallyStopped)
            {
                base.Stop();
                return;
            }

            externallyStopped = true;
            base.Stop();
            this.DoRestoreVisuals();
        }

        /// <summary>
        /// Targets are reactivated because a stop can come while they are hidden; the effect is
        /// switched off only when this instance may have switched it on.
        /// </summary>
        private void DoRestoreVisuals()
        {
            if (pathAsList != null)
            {
                foreach (HexaScript hex in pathAsList)
                {
                    if (hex != null)
                    {
                        hex.ResetColor();
                    }
                }
            }

            this.SetBlinkTargetsActive(true);
            if (this.showFirework && endOfGamePositiveEffect != null)
            {
                endOfGamePositiveEffect.SetActive(false);
            }
        }

        private void SetBlinkTargetsActive(bool active)
        {
            if (blinkTargets == null)
            {
                return;
            }

            foreach (HexaScript blinkTarget in blinkTargets)
            {
                if (blinkTarget != null && blinkTarget.gameObject != null)
                {
                    blinkTarget.gameObject.SetActive(active);
                }
            }
        }
    }
}
