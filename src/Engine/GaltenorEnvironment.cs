using System;
using System.Collections.Generic;
using System.Diagnostics;
using Galtenor.Analytics;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Database;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Purchases;
using Galtenor.Engine.Quests;
using Galtenor.Engine.Tools;
using Galtenor.Localization;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Logger = Galtenor.Analytics.Logger;

#if UNITY_EDITOR
using UnityEditor;
using UnityEngine.SceneManagement;
#endif

namespace Galtenor.Engine
{
	public class GaltenorEnvironment : IDisposable
	{
		private class LateDestroyHandler : MonoBehaviour
		{
			public event Action OnLateDestroy;

			private static LateDestroyHandler s_Instance = null;

			public static LateDestroyHandler Instance
			{
				get { return GetInstance(); }
			}

			private static LateDestroyHandler GetInstance()
			{
				if (s_Instance == null)
				{
					var go = new GameObject(typeof (LateDestroyHandler).Name);
					DontDestroyOnLoad(go);
					s_Instance = go.AddComponent<LateDestroyHandler>();
				}
                
				return s_Instance;
			}

			private void OnDestroy()
			{
				if (OnLateDestroy != null)
				{
					OnLateDestroy();
				}
				s_Instance = null;
			}
		}

		private static bool s_PlayModeCallbackRegistered = false;

		private enum State
		{
			NotInitialized,
			Initialized,
			Closing,
			Closed
		}

		public delegate void DiffucultyChangedDelegate(MetagameKind metagameKind, CogTaskKind cogtaskKind, ParamsVector difficultiesVector);

		private State state = State.NotInitialized;

		private Account.User user;
		private Account.Account account;
		private MetagamesManager metagamesManager;
		private QuestsManager questsManager;
		private PurchasesManager purchasesManager; 
		private LoopExecutor loopExecutor;
		private SessionDurationReporter sessionDurationReporter;
		private VRPlatform vrPlatform;
		private EnvironmentInfo envInfo;

        private LocaleManager localeManager;

		private DiffucultyChangedDelegate onDiffucultyChanged;

		public GaltenorEnvironment(Account.User user = null)
		{
			this.user = user;
			envInfo = EnvironmentInfo.Acquire();
			localeManager = LocaleManager.Instance;
			if (vrPlatform != null)
			{
				InitVrPlatform();
			}
			else
			{
				OnPlatformReady();
			}
		}

		private void InitVrPlatform()
		{
			try
			{
				vrPlatform.Error += OnPlatformError;
				vrPlatform.Init(OnPlatformInit);
			}
			catch (System.Exception e)
			{
				throw e;
			}
		}

		private void OnPlatformError(int code, string message, string action)
		{
		}

		private void OnPlatformInit()
		{
			vrPlatform.GetUser(OnPlatformUser);
		}

		private void OnPlatformUser(VRPlatform.User platformUser)
		{
			if (user == null)
			{
				user = Database.Database.CreateOrGetUser(platformUser);
			}
			else
			{
				user.PlatformUser = platformUser;
			}
			vrPlatform.GetPurchases(OnPlatformReady);
		}

		private void OnPlatformReady(Dictionary<string, int> purchasesDict = null)
		{
			if (user == null)
			{
				user = Database.Database.CreateOrGetUser();
			}
			loopExecutor = new LoopExecutor();
			account = new Account.Account(this, user, loopExecutor);
			purchasesManager = new PurchasesManager(this, vrPlatform);
			metagamesManager = new MetagamesManager(account, OnMetagameFinished);
			questsManager = new QuestsManager(account.Database, localeManager, loopExecutor);
			sessionDurationReporter = SessionDurationReporter.Create(this);
			if (purchasesDict != null)
			{
				purchasesManager.RestoreInappPurchases(purchasesDict);
			}
			state = State.Initialized;
			Logger.SubmitEnvironment(this);
			if (Ready != null)
			{
				Ready();
			}
		}

		public void Update()
		{
			if (vrPlatform != null)
			{
				vrPlatform.Update();
			}
		}

		public event Action Ready;

		private static GaltenorEnvironment s_CurrentEnvironment = null;

		public void SetAsCurrent()
		{
			if (s_CurrentEnvironment != null)
			{
				s_CurrentEnvironment.Close();
				s_CurrentEnvironment = null;
			}
			s_CurrentEnvironment = this;
			LateDestroyHandler.Instance.OnLateDestroy += OnLateDestroy;
		}

		void IDisposable.Dispose()
		{
			Close();
		}

		public bool IsReady { get { return state == State.Initialized; } }
		public DiffucultyChangedDelegate OnDiffucultyChanged { get { return onDiffucultyChanged; } set {onDiffucultyChanged = value;}}

		private void OnLateDestroy()
		{
			ClosePrepare();
			CloseFinish();
		}

		private void ClosePrepare()
		{
			Debug.Log("GaltenorEnvironment: closing...");
			state = State.Closing;
			if (sessionDurationReporter != null)
			{
				sessionDurationReporter.Close();
			}
			Logger.ReleaseEnvironment(this);
			loopExecutor.Close();
			questsManager.Close();
			if (vrPlatform != null)
			{
				vrPlatform.Error -= OnPlatformError;
			}
		}

		private void CloseFinish()
		{
			account.Logout();
			account = null;
			metagamesManager = null;
			if (ReferenceEquals(s_CurrentEnvironment, this))
			{
				s_CurrentEnvironment = null;
			}
			state = State.Closed;
			Debug.Log("GaltenorEnvironment: closed.");
		}

		public void Close()
		{
			switch (state)
			{
				case State.NotInitialized:
				case State.Closing:
				case State.Closed:
					return;
			}
			LateDestroyHandler.Instance.OnLateDestroy -= OnLateDestroy;
			ClosePrepare();
			metagamesManager.TerminateSafe(OnMetagameManagerTerminated);
			onDiffucultyChanged = null;
		}

		private void OnMetagameManagerTerminated()
		{
			CloseFinish();
        }

        public void HandleDifficultyChanged(CogTaskKind cogtaskKind, ParamsVector lastDifficultyParams, ParamsVector newDifficultyParams){
			if(onDiffucultyChanged != null){
				var execMan =  metagamesManager.GetCurrentExecutionManager();
				if(execMan != null)
				{
					var isSame = true;
					foreach(var kv in lastDifficultyParams)
					{
						if(kv.Key.TaskKind == cogtaskKind)
						{
							var val = newDifficultyParams[kv.Key];
							if(kv.Value != val)
							{
								isSame = false;
								break;
							}
						}
					}
					if(!isSame)
					{
						onDiffucultyChanged(execMan.GetMetagameKind(), cogtaskKind, newDifficultyParams);
					}
				}
			}
        }

        private void OnMetagameFinished(MetagameKind kind, IMetagameExecutor executor)
		{  }

		public static GaltenorEnvironment Current { get { return s_CurrentEnvironment; } }
		public Account.Account Account { get { return account; } }
		public MetagamesManager MetagamesManager { get { return metagamesManager; } }
		public QuestsManager QuestsManager { get { return questsManager; } }
		public PurchasesManager PurchasesManager { get { return purchasesManager; } }
		public LocaleManager LocaleManager { get { return localeManager; } }
		public IEnvironmentInfo Info { get { return envInfo; } }

		[Conditional("UNITY_EDITOR")]
		private static void RegisterEditorCallbacks()
		{
#if UNITY_EDITOR
			if (s_PlayModeCallbackRegistered)
			{
				return;
			}

			s_PlayModeCallbackRegistered = true;

			EditorApplication.playmodeStateChanged += () =>
			{
				if (EditorApplication.isPlaying)
				{
					var sceneName = SceneManager.GetActiveScene().name;
					try
					{
						if (s_CurrentEnvironment != null &&
						    !string.Equals(sceneName, Scenes.MainMenu.Name))
						{
							s_CurrentEnvironment.Close();
						}
					}
					catch (Exception e)
					{
						Debug.LogError("error in playmodeStateChanged handler: " + e.ToString());
					}
				}
			};
#endif
		}
	}
}
