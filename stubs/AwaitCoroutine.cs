// Stand-in for the awaiter extension a Unity project adds so that an IEnumerator can be awaited:
// the enumerator runs as a coroutine on the engine loop, and the await resumes when it ends.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class IEnumeratorAwaitExtensions
{
    public static CoroutineAwaiter GetAwaiter(this IEnumerator routine)
    {
        return new CoroutineAwaiter(routine);
    }

    public sealed class CoroutineAwaiter : INotifyCompletion
    {
        readonly IEnumerator routine;
        bool started;

        public CoroutineAwaiter(IEnumerator routine)
        {
            this.routine = routine;
        }

        public bool IsCompleted { get; private set; }

        public void OnCompleted(Action continuation)
        {
            if (started)
            {
                return;
            }
            started = true;
            EngineLoop.StartCoroutine(routine, null, () =>
            {
                IsCompleted = true;
                continuation();
            });
        }

        public void GetResult()
        {
        }
    }
}
