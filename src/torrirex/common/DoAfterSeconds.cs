using System;
using System.Collections;
using UnityEngine;

namespace torrirex.common
{
    public static class DoAfterSecondsExtensions
    {
        /// <summary>
        /// Runs action after seconds of scaled time, on mb's coroutine (see Utility.SetTimeout).
        /// </summary>
        public static void DoAfterSeconds(this MonoBehaviour mb, float seconds, Action action)
        {
            Utility.SetTimeout(mb, action, seconds);
        }

        /// <summary>
        /// Runs action after seconds of unscaled time, so it still fires while Time.timeScale is 0.
        /// </summary>
        public static void DoAfterSecondsRealtime(this MonoBehaviour mb, float seconds, Action action)
        {
            mb.StartCoroutine(AfterRealtime(action, seconds));
        }

        private static IEnumerator AfterRealtime(Action action, float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            action();
        }
    }
}
