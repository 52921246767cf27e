/*
 * Holds one globally shared MonoBehaviour so static code can start coroutines; it is null until
 * something assigns it.
 */
using UnityEngine;

namespace Assets.Scripts.Auth
{
    public static class AuthRuntime
    {
        public static MonoBehaviour CoroutineHost { get; set; }
    }
}
