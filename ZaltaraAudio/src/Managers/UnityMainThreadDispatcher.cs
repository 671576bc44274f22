using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zaltara.Audio.Managers
{
    /// <summary>
    /// Executes queued actions on the Unity main interactivity thread during the Update() phase.
    /// </summary>
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        private static readonly Queue<Action> runOnceQueue  = new Queue<Action>();
		private static readonly List<Action> runLoopList    = new List<Action>();

		/// <summary>
		/// Runs on the main thread once per frame; one-shot actions run before the loop actions in
		/// the same frame.
		/// </summary>
		public void Update()
        {
			// Executes all queued RunOnce() actions
			lock (runOnceQueue) {
				// Only the actions queued before this pass run; one that a one-shot action enqueues
				// runs on the next Update.
				for (int n = runOnceQueue.Count; n > 0; n--) {
					runOnceQueue.Dequeue().Invoke();
				}
			}

			// Executes the actions in the RunInLoop() queue
			lock (runLoopList) {
				// The lock is held while actions run; they run from a copy, so an action that calls
				// RunInLoop or RemoveFromLoop changes the list for the next frame.
				foreach (Action action in runLoopList.ToArray()) {
					action();
				}
			}
		}

		/// <summary>
		/// Safe to call from any thread; the action runs on the next Update.
		/// </summary>
		public void RunOnce(Action action) {
			lock (runOnceQueue) {
				runOnceQueue.Enqueue(action);
			}
		}

		/// <summary>
		/// Adding the same delegate twice makes it run twice per frame.
		/// </summary>
		public void RunInLoop(Action action) {
			lock (runLoopList) {
				runLoopList.Add(action);
			}
		}

		/// <summary>
		/// Removes only the first matching delegate; for a method group, equal target and method
		/// count as a match.
		/// </summary>
		public void RemoveFromLoop(Action action) {
			lock (runLoopList) {
				runLoopList.Remove(action);
			}
		}
	}
}
