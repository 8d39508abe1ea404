/*
 * Runs queued actions on a fixed set of worker threads, with one dispatcher thread handing each
 * queued action to the first idle worker. The queue, the worker list and the pool's liveness are
 * shared between callers and the dispatcher and guarded by one lock. Start must be called for
 * anything to run; Terminate or Dispose ends the dispatcher loop, which then terminates every
 * worker and drops the lists.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;

public class ThreadPool : IDisposable {

    public ThreadPool(int maxThreads = -1) {
        // A negative count means one thread per processor, and every count is clamped to at least
        // 1; e.g. 0 becomes 1.
        maxThreads = Mathf.Clamp(maxThreads < 0 ? Environment.ProcessorCount : maxThreads, 1, int.MaxValue);
        actions = new Queue<Action>();
        pool = new List<ThreadPoolThread>(maxThreads);
        for (int i = 0; i < maxThreads; ++i) {
            pool.Add(new ThreadPoolThread());
        }
    }

    public bool Alive { get; private set; }
    public bool Busy {
        get {
            lock (LOCK) {
                // After disposal the lists are null, so Busy reports false.
                if (!Alive || pool == null || actions == null) {
                    return false;
                }
                if (actions.Count > 0) {
                    return true;
                }
                foreach (var th in pool) {
                    if (!th.Available) {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public void Enqueue(Action action) {
        lock (LOCK) {
            actions.Enqueue(action);
        }
    }

    public void Start() {
        if (worker != null) {
            return;
        }
        Alive = true;
        worker = new Thread(() => {
                // Moves at most one action per lock pass, to the first available worker, and loops
                // again without sleeping.
                while (Alive) {
                    lock (LOCK) {
                        if (actions.Count > 0) {
                            foreach (var th in pool) {
                                if (th.Available) {
                                    // Found an available thread so assign this action
                                    // and stop looking for surplus threads
                                    Action act = actions.Dequeue();
                                    th.Enqueue(act);
                                    break;
                                }
                            }
                        }
                    }
                }
                // Runs on the dispatcher thread once Alive turns false, so the workers are
                // terminated only after the loop exits.
                DisposeInternal();
            });
        worker.Start();
    }

    public void Terminate() {
        Alive = false;
    }

    public void Wait(int intervalCycle = 100) {
        // Busy is polled every intervalCycle milliseconds, with a floor of 1.
        intervalCycle = Mathf.Clamp(intervalCycle, 1, int.MaxValue);
        while (Busy) {
            Thread.Sleep(intervalCycle);
        }
    }

    private List<ThreadPoolThread> pool;
    private Thread worker;
    private Queue<Action> actions;
    private readonly object LOCK = new object();
    public void Dispose() {
        Alive = false;
    }

    private void DisposeInternal() {
        lock (LOCK) {
            // dispose actions only
            Alive = false;
            foreach (var th in pool) {
                th.Terminate();
            }
            // clean
            pool = null;
            actions = null;
            worker = null;
            Main.ForceGC();
        }
    }
}
