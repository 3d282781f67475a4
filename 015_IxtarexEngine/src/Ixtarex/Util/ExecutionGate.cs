/*
 * A gate that callers can await. It is closed while a TaskCompletionSource exists. Lock creates
 * one, and Unlock completes it and clears it, which wakes every awaiter. Checkpoint gives
 * outsiders a read-only view of the gate: it forwards the lock and unlock events and offers a
 * cancellable wait. Disposing opens the gate and detaches the checkpoint.
 */
using Ixtarex;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
    public class ExecutionGate : IDisposable
    {
        private Checkpoint checkPoint { get; set; }
        public ExecutionGate(bool locked = false)
        {
            checkPoint = new Checkpoint(this);

            Locked = locked;
        }
        /// <summary>
        /// Null means open, and non-null means closed. Awaiters share this source's task.
        /// </summary>
        private TaskCompletionSource<bool> gateStateSource;

        async Task WaitForOpen()
        {
            if (IsOpen)
            {
                return;
            }
            await gateStateSource?.Task;
        }

        public delegate void OnLockDelegate();
        public event OnLockDelegate OnLock;
        public delegate void OnUnlockDelegate();
        public event OnUnlockDelegate OnUnlock;

        /// <summary>
        /// Only the open-to-closed change creates a source and raises OnLock. Locking a closed gate
        /// does nothing.
        /// </summary>
        public void Lock()
        {
            if(IsOpen)
            {
                gateStateSource = new TaskCompletionSource<bool>();
                OnLock?.Invoke();
            }
        }

        public void Unlock()
        {
            if(IsClosed)
            {
                // Completing the task releases all waiters. The source is cleared before OnUnlock,
                // so handlers already see IsOpen.
                if(gateStateSource.TrySetResult(true))
                {
                    gateStateSource = null;
                }
                else
                {
                    throw new InvalidOperationException("ExecutionGate failed");
                }
                OnUnlock?.Invoke();
            }
        }

        public bool Locked
        {
            get { return IsClosed; }
            set
            {
                if (value) Lock();
                else Unlock();
            }
        }

        public ICheckpoint CheckPoint { get { return checkPoint; } }

        public bool IsClosed { get { return gateStateSource != null && gateStateSource.Task != null; } }
        public bool IsOpen { get { return !IsClosed; } }

        public  interface ICheckpoint
        {
            event ExecutionGate.OnLockDelegate OnLock;
            event ExecutionGate.OnUnlockDelegate OnUnlock;
            bool Locked { get; }
            Task WaitForUnlock(System.Threading.CancellationToken ct);
        }

        private class Checkpoint : ICheckpoint, IDisposable
        {
            private ExecutionGate Gate;
            public Checkpoint(ExecutionGate parent)
            {
                Gate = parent;
                Gate.OnLock += Gate_OnLock;
                Gate.OnUnlock += Gate_OnUnlock;
            }

            public event OnLockDelegate OnLock;

            public event OnUnlockDelegate OnUnlock;

            void Gate_OnLock() { OnLock?.Invoke(); }

            void Gate_OnUnlock() { OnUnlock?.Invoke(); }

            public bool Locked { get { return Gate.Locked; } }

            /// <summary>
            /// Cancellation is checked even when the gate was already open, so a cancelled token
            /// always throws here.
            /// </summary>
            public async Task WaitForUnlock(CancellationToken ct)
            {
                if(Gate.IsClosed)
                {
                    await Gate.WaitForOpen()?.WithCancellation(true ,ct);
                }
                ct.ThrowIfCancellationRequested();
            }

            public void Dispose()
            {
                Gate.OnLock -= Gate_OnLock;
                Gate.OnUnlock -= Gate_OnUnlock;
            }
        }

        /// <summary>
        /// Unlock runs first so pending waiters are released before the checkpoint stops forwarding
        /// events.
        /// </summary>
        public void Dispose()
        {
            Unlock();
            checkPoint.Dispose();
        }


    }
}
