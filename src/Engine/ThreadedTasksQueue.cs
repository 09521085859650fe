/*
 * Runs actions on a fixed pool of background threads and lets Unity coroutines wait for each one.
 * AddTask puts the action on an idle worker's queue, or on the shortest queue when all are busy,
 * and wakes that worker. It returns a coroutine on a hidden GameObject that polls once per frame
 * for completion. Each worker drains its queue whenever it is signalled. Closing by CloseNow,
 * CloseSafe or destruction of the GameObject stops new tasks and blocks until the workers have run
 * what is queued and exited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

namespace Galtenor.Engine {
	namespace Tools {
		public class ThreadedTasksQueue {
			private GameObject go;
			private EmptyBehaviour behaviour;

			private int numWorkers;
			private ThreadItem[] workers;
			private object lockObj = new object();
			private WaitForEndOfFrame waitForEndOfFrame;

			private bool isWorking;

			/// <summary>
			/// At least one worker is required; zero or a negative count throws before any object
			/// or thread is created.
			/// </summary>
			public ThreadedTasksQueue(int numWorkers = 2, bool dontDestroyOnLoad = false) {
				if (numWorkers < 1) {
					throw new ArgumentOutOfRangeException("numWorkers");
				}

				this.numWorkers = numWorkers;

				this.CreateGameObject(dontDestroyOnLoad);
				this.CreateThreads();
				this.isWorking = true;
			}

			public Coroutine AddTask(Action taskProc) {
				return this.AddTask_int(taskProc);
			}

			public void CloseNow() {
				TerminateAwaiting();
			}

			public Coroutine CloseSafe() {
				return behaviour.StartCoroutine(CloseSafe_int());
			}

			private IEnumerator CloseSafe_int() {
				this.TerminateSignal();
				// One frame passes after the signal before the main thread blocks in
				// AwaitThreadsFinished, which returns once every worker has drained its queue and
				// exited.
				yield return waitForEndOfFrame;

				this.AwaitThreadsFinished();
				yield return waitForEndOfFrame;
				yield return waitForEndOfFrame;
			}

			private void CreateThreads() {
				this.workers = new ThreadItem[this.numWorkers];
				for (var i = 0; i < this.numWorkers; ++i) {
					this.workers[i] = this.CreateWorker();
				}
			}

			private ThreadItem CreateWorker() {
				var worker = new ThreadItem();
				worker.thread = Threading.CreateThread(WorkerProc);
				worker.evtCycle = new AutoResetEvent(false);
				worker.evtFinished = new AutoResetEvent(false);
				worker.tasks = new Queue<TaskItem>(16);
				worker.isBusy = false;
				worker.shouldTerminate = false;

				worker.thread.Start(worker);

				return worker;
			}

			private class ThreadItem {
				public Thread thread;

				public AutoResetEvent evtCycle;
				public AutoResetEvent evtFinished;

				public Queue<TaskItem> tasks;
				public bool isBusy;
				public bool shouldTerminate;
			}

			private void WorkerProc(object obj) {
				var workerData = obj as ThreadItem;
				while (true) {
					// The event is auto-reset, so a Set that arrives while the worker is draining
					// is kept and causes at most one extra pass over the queue.
					workerData.evtCycle.WaitOne();

					while (true) {
						TaskItem task = null;
						lock (workerData) {
							if (workerData.tasks.Count <= 0) {
								// isBusy is cleared under the same lock AddTask uses to enqueue,
								// so a new task is either dequeued in this pass or followed by a
								// fresh Set.
								workerData.isBusy = false;
							} else {
								task = workerData.tasks.Dequeue();
							}
						}

						if (task == null) {
							break;
						}

						// An exception thrown by a task is logged and the task still counts as
						// complete, so the worker thread keeps running.
						try {
							task.taskProc();
						} catch (Exception e) {
							Debug.LogException(e);
						}
						lock (task) {
							task.isComplete = true;
						}
					}

					lock (workerData) {
						// shouldTerminate is checked only after the queue is empty, so tasks
						// already queued still run before the thread exits.
						if (workerData.shouldTerminate) {
							break;
						}
					}
				}

				workerData.evtFinished.Set();
			}

			private class TaskItem {
				public Action taskProc;
				public bool isComplete;
			}

			private Coroutine AddTask_int(Action taskProc) {
				lock (this.lockObj) {
					if (!isWorking) {
						throw new InvalidOperationException("ThreadedTasksQueue.AddTask() : trying to add task after terminated.");
					}
				}

				var task = new TaskItem { taskProc = taskProc, isComplete = false };

				ThreadItem freeWorker = null;
				ThreadItem minLoadWorker = null;
				int minLoadWorkerNum = -1;

				// The first idle worker wins. If all are busy, the one with the fewest queued
				// tasks is chosen, and the earlier one on a tie: busy workers with 3, 1 and 1
				// queued tasks give the second.
				foreach (var worker in this.workers) {
					lock (worker) {
						if (!worker.isBusy) {
							freeWorker = worker;
							break;
						}

						if (minLoadWorkerNum < 0 || worker.tasks.Count < minLoadWorkerNum) {
							minLoadWorkerNum = worker.tasks.Count;
							minLoadWorker = worker;
						}
					}
				}

				var workerToHandle = (freeWorker != null) ? freeWorker : minLoadWorker;
				lock (workerToHandle) {
					workerToHandle.isBusy = true;
					workerToHandle.tasks.Enqueue(task);
				}

				workerToHandle.evtCycle.Set();

				return behaviour.StartCoroutine(AwaitTaskRoutine(task));
			}

			private IEnumerator AwaitTaskRoutine(TaskItem task) {
				while (true) {
					lock (task) {
						if (task.isComplete) {
							break;
						}
					}

					yield return this.waitForEndOfFrame;
				}
			}

			private void TerminateSignal() {
				lock (this.lockObj) {
					this.isWorking = false;
				}

				foreach (var worker in this.workers) {
					lock (worker) {
						worker.shouldTerminate = true;
					}

					worker.evtCycle.Set();
				}
			}

			private void AwaitThreadsFinished() {
				var events = Array.ConvertAll<ThreadItem, AutoResetEvent>(this.workers, worker => worker.evtFinished);
				WaitHandle.WaitAll(events);
				// The workers have exited; the events are set again so later waits also return.
				foreach (var evt in events) {
					evt.Set();
				}
			}

			private void TerminateAwaiting() {
				TerminateSignal();
				AwaitThreadsFinished();
			}

			private void OnDestroy() {
				TerminateAwaiting();
			}


			private void CreateGameObject(bool dontDestroyOnLoad) {
				this.waitForEndOfFrame = new WaitForEndOfFrame();

				this.go = new GameObject("ThreadedTasksQueue");
				if (dontDestroyOnLoad) {
					UnityEngine.Object.DontDestroyOnLoad(this.go);
					this.go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontUnloadUnusedAsset;
				} else {
					this.go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
				}

				this.behaviour = this.go.AddComponent<EmptyBehaviour>();
				// If the GameObject is destroyed, for example on a scene load when
				// dontDestroyOnLoad is false, the queue terminates and waits for its workers on
				// the main thread.
				this.behaviour.onDestroy = this.OnDestroy;
			}

			private class EmptyBehaviour : MonoBehaviour {
				public Action onDestroy;
				void OnDestroy() {
					if (this.onDestroy != null) {
						this.onDestroy();
					}
					this.onDestroy = null;
				}
			}
		}
	}
}
