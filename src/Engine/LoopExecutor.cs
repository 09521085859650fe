/*
 * Turns Unity's per-frame and application messages into C# events that plain objects can subscribe
 * to. The constructor builds a hidden GameObject that survives scene loads and attaches a
 * LoopBehaviour. That behaviour forwards Update, LateUpdate, pause, quit and level-loaded messages
 * back to the executor, and each message runs the handlers stored for its EventKind. The same
 * behaviour hosts coroutines started through InvokeCoroutine. Close stops the coroutines, empties
 * the handler lists and destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Debug = Galtenor.Engine.Log.GaltenorDebug;

namespace Galtenor.Engine {
	namespace Tools {
		public class LoopExecutor {
			public delegate void LoopDelegate();
			public delegate void LoopLevelDelegate(string levelName, GaltenorLevel level);

			/// <summary>
			/// Every event accessor stores its handler as a plain Delegate in the list for its
			/// kind, and Invoke casts it back to the delegate type of that kind.
			/// </summary>
			public event LoopDelegate FrameUpdate {
				add { AddHandler(EventKind.FrameUpdate, value); }
				remove { RemoveHandler(EventKind.FrameUpdate, value); }
			}

			public event LoopDelegate FrameLateUpdate {
				add { AddHandler(EventKind.FrameLateUpdate, value); }
				remove { RemoveHandler(EventKind.FrameLateUpdate, value); }
			}

			public event LoopDelegate ApplicationPaused {
				add { AddHandler(EventKind.ApplicationPaused, value); }
				remove { RemoveHandler(EventKind.ApplicationPaused, value); }
			}

			public event LoopDelegate ApplicationResumed {
				add { AddHandler(EventKind.ApplicationResumed, value); }
				remove { RemoveHandler(EventKind.ApplicationResumed, value); }
			}

			public event LoopDelegate ApplicationQuit {
				add { AddHandler(EventKind.ApplicationQuit, value); }
				remove { RemoveHandler(EventKind.ApplicationQuit, value); }
			}

			public event LoopLevelDelegate ApplicationLevelLoaded {
				add { AddHandler(EventKind.ApplicationLevelLoaded, value); }
				remove { RemoveHandler(EventKind.ApplicationLevelLoaded, value); }
			}

			private class LoopBehaviour : MonoBehaviour {
				private LoopExecutor executor;

				public void Init(LoopExecutor executor) {
					this.executor = executor;
				}

				void Update() {
					executor.InvokeFrameUpdate();
				}

				void LateUpdate() {
					executor.InvokeFrameLateUpdate();
				}

				void OnApplicationPause(bool pauseStatus) {
					executor.InvokeApplicationPause(pauseStatus);
				}

				void OnApplicationQuit() {
					executor.InvokeApplicationQuit();
				}

				void OnLevelWasLoaded(int level) {
					executor.InvokeLevelLoaded(level);
				}
			}

			/// <summary>
			/// Hashes each kind by its underlying integer, so the six kinds never collide.
			/// </summary>
			private class EKComparer : IEqualityComparer<EventKind> {
				public bool Equals(EventKind x, EventKind y) {
					return x == y;
				}

				public int GetHashCode(EventKind obj) {
					return (int)obj;
				}
			}

			private enum EventKind {
				FrameUpdate,
				FrameLateUpdate,
				ApplicationPaused,
				ApplicationResumed,
				ApplicationQuit,
				ApplicationLevelLoaded
			}

			private Dictionary<EventKind, FastList<Delegate>> handlers;
			private GameObject go;
			private LoopBehaviour behaviour;

			public LoopExecutor() {
				// Handler lists are keyed by kind, and the dictionary starts with room for 16
				// keys, more than the six kinds.
				this.handlers = new Dictionary<EventKind, FastList<Delegate>>(16, new EKComparer());

				this.go = new GameObject("LoopExecutor");
				UnityEngine.Object.DontDestroyOnLoad(this.go);
				this.go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontUnloadUnusedAsset;

				this.behaviour = this.go.AddComponent<LoopBehaviour>();
				this.behaviour.Init(this);
			}

			/// <summary>
			/// Safe to call twice: the second call returns early because behaviour is already null.
			/// </summary>
			public void Close() {
				if (this.behaviour == null) {
					return;
				}

				this.behaviour.StopAllCoroutines();
				// The lists are emptied but their keys stay. Handlers added after Close are stored
				// but never invoked, because every Invoke method returns once go is null.
				foreach (var handlersList in this.handlers.Values) {
					handlersList.Clear();
				}

				UnityEngine.Object.Destroy(this.go);

				this.go = null;
				this.behaviour = null;
			}

			/// <summary>
			/// Coroutines depend on the behaviour; calling these after Close fails because behaviour is
			/// null.
			/// </summary>
			public Coroutine InvokeCoroutine(IEnumerable coroutine) {
				return this.behaviour.StartCoroutine(coroutine.GetEnumerator());
			}

			public Coroutine InvokeCoroutine(IEnumerator coroutine) {
				return this.behaviour.StartCoroutine(coroutine);
			}

			public void StopCoroutine(Coroutine coroutine) {
				this.behaviour.StopCoroutine(coroutine);
			}

			private void AddHandler(EventKind kind, Delegate handler) {
				global::CollectionsExtensions.AddElementToList(this.handlers, kind, handler, 16);
			}

			private void RemoveHandler(EventKind kind, Delegate handler) {
				FastList<Delegate> handlersList;
				// When the kind has no list yet, nothing happens.
				if (this.handlers.TryGetValue(kind, out handlersList)) {
					handlersList.Remove(handler);
				}
			}

			private void Invoke(EventKind kind) {
				FastList<Delegate> handlersList;
				if (this.handlers.TryGetValue(kind, out handlersList)) {
					foreach (var item in handlersList) {
						(item as LoopDelegate)();
					}
				}
			}

			private void InvokeFrameUpdate() {
				// Unity destroys the object only at the end of the frame, so messages can still
				// arrive after Close; the null check on go drops them, here and in the other
				// Invoke methods.
				if (this.go == null) return;
				Invoke(EventKind.FrameUpdate);
			}

			private void InvokeFrameLateUpdate() {
				if (this.go == null) return;
				Invoke(EventKind.FrameLateUpdate);
			}

			private void InvokeApplicationPause(bool pauseStatus) {
				if (this.go == null) return;
				// A pauseStatus of true raises ApplicationPaused; false, sent when the application
				// resumes, raises ApplicationResumed.
				switch (pauseStatus) {
					case false:
						Invoke(EventKind.ApplicationResumed);
						break;
					case true:
						Invoke(EventKind.ApplicationPaused);
						break;
				}
			}

			private void InvokeApplicationQuit() {
				if (this.go == null) return;
				Invoke(EventKind.ApplicationQuit);
			}

			private void InvokeLevelLoaded(int level) {
				if (this.go == null) return;
				FastList<Delegate> handlersList;
				// The level index from Unity is not used. The name of the loaded scene is looked
				// up in the level definitions, and both are passed to each handler; the lookup
				// runs only when a level-loaded list exists.
				if (this.handlers.TryGetValue(EventKind.ApplicationLevelLoaded, out handlersList)) {
					var levelName = Application.loadedLevelName;
					var galtenorLevel = GaltenorLevelDefinitions.GetDefinitionByName(levelName);
					foreach (var item in handlersList) {
						(item as LoopLevelDelegate)(levelName, galtenorLevel);
					}
				}
			}

		}
	}
}
