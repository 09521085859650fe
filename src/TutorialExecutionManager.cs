/*
 * Connects a tutorial executor to the tutorial settings stored in the account database. The
 * constructor loads the settings of every metagame kind and picks or creates the entry for the
 * current one. Run hands those settings, and the manager itself as callbacks, to the executor; its
 * Started and Finished calls raise the Start and Finish events. Terminate, Close and incoming
 * events are forwarded to the executor when one exists. UpdateSettings writes new settings back,
 * and ResetTutorials wipes all stored settings.
 */
using System.Collections.Generic;
using Galtenor.Engine.Account;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Events;
using Event = Galtenor.Engine.Events.Event;
using UnityEngine;

namespace Galtenor {
    namespace Engine {
        namespace Tutorials {
            public class TutorialExecutionManager : IEventListener, IRunnable, IPausable, ITutorialExecutionCallbacks {
                public event System.Action Start;
                public event System.Action Finish;

                public TutorialSettingsDict Settings { get { return settings.Settings; } }

                private Account.Account account;
                private MetagameKind metagameKind;
                private TutorialSettings settings;
                private ITutorialExecutor executor;

                /// <summary>
                /// Cached copy of the user's TutorialsEnabled flag. UpdateSettings compares against
                /// it to decide whether the user row must be written too.
                /// </summary>
                private bool tutorialsEnabled;

                /// <summary>
                /// All stored settings rows by metagame kind; settings is the entry for the current
                /// kind.
                /// </summary>
                private Dictionary<MetagameKind, TutorialSettings> settingsDict;

                public TutorialExecutionManager(Account.Account account, MetagameKind metagameKind, ITutorialExecutor executor) {
                    this.account = account;
                    this.executor = executor;
                    this.metagameKind = metagameKind;

                    ReadSettings();
                }

                public void Run() {
                    if (executor != null) {
                        executor.Init(Settings, this);
                    }
                }

                public void Pause() {

                }

                public void Resume() {

                }

                public void Terminate() {
                    if (executor != null) {
                        executor.Terminate();
                    }
                }

                public void Close() {
                    if (executor != null) {
                        executor.Close();
                    }
                }

                public void OnEventReceived(Event evt) {
                    if (executor != null) { 
                        executor.OnEventReceived(evt); 
                    }
                }

                public void Started() {
                    if (Start != null) {
                        Start();
                    }
                }

                public void Finished() {
                    if (Finish != null) {
                        Finish();
                    }
                }

                public void CheckCompletion() {
                    var names = System.Enum.GetNames(typeof(MetagameKind));
                    var kinds = System.Enum.GetValues(typeof(MetagameKind));

                    int count = names.Length;

                    bool isComplete = true;

                    // Names and values come back in the same order, so names[i] is the name of the
                    // kind at kinds[i]. Each kind's progress is read from its own settings under a
                    // key equal to its name. A kind with no row, or whose state is not Finished,
                    // ends the check early. Only when all kinds are finished are tutorials
                    // switched off.
                    for (int i = 0; i < count; ++i) {
                        string key = names[i];
                        MetagameKind value = (MetagameKind)kinds.GetValue(i);

                        if (!settingsDict.ContainsKey(value) || GetState(settingsDict[value].Settings.Get(key)) != TutorialState.Finished) {
                            isComplete = false;
                            break;
                        }
                    }

                    if (isComplete) {
                        SetTutorialsEnabled(false);
                    }
                }

                public void SetTutorialsEnabled(bool enabled) {
                    executor.SetTutorialsEnabled(enabled);
                }

                public bool GetIsTutorialsEnabled() {
                    return settings.Settings.IsTutorialsEnabled;
                }

                public void ResetTutorials() {
                    account.Database.RunInTransaction("TutorialExecutionManager.ResetTutorials",
                    () => {
                        // The whole reset runs in one transaction: the user flag is turned back
                        // on, every stored settings row is dropped, and the current kind starts
                        // again with empty settings. Other kinds are also removed from the
                        // in-memory map.
                        var user = account.Database.User;
                        user.TutorialsEnabled = true;
                        account.Database.User = user;
                        tutorialsEnabled = true;

                        account.Database.DropTutorialSettings();

                        // EmptyTutorialSettings takes IsTutorialsEnabled from
                        // account.Database.User, which is assigned just above.
                        this.settings = EmptyTutorialSettings(metagameKind);

                        if (executor != null) {
                            executor.ResetSettings(settings.Settings);
                        }

                        settingsDict.Clear();
                        settingsDict[metagameKind] = settings;
                    });
                }

                public void UpdateSettings(TutorialSettingsDict settingsDict) {
                    settings.Settings = settingsDict;

                    // When the enabled flag has changed, the settings and the user flag are saved
                    // in one transaction and the cache follows. Otherwise only the settings row is
                    // updated.
                    if (tutorialsEnabled != settings.Settings.IsTutorialsEnabled) {
                        account.Database.RunInTransaction("TutorialExecutionManager.UpdateSettings",
                        () => {
                            account.Database.UpdateTutorialSettings(settings);

                            var user = account.Database.User;
                            user.TutorialsEnabled = settings.Settings.IsTutorialsEnabled;
                            account.Database.User = user;
                            tutorialsEnabled = user.TutorialsEnabled;
                        });
                    } else {
                        account.Database.UpdateTutorialSettings(settings);
                    }
                }

                private TutorialSettings EmptyTutorialSettings(MetagameKind metagameKind) {
                    return new TutorialSettings() { MetagameKind = metagameKind, 
                                                    Settings = new TutorialSettingsDict(){ IsTutorialsEnabled = account.Database.User.TutorialsEnabled } 
                                                  };
                }

                private void ReadSettings() {
                    settingsDict = account.Database.SelectTutorialsSettings();

                    if (settingsDict == null) {
                        settingsDict = new Dictionary<MetagameKind, TutorialSettings>();
                    }

                    if (!settingsDict.ContainsKey(metagameKind)) {
                        settings = EmptyTutorialSettings(metagameKind);
                        settingsDict[metagameKind] = settings;
                    } else {
                        settings = settingsDict[metagameKind];
                    }

                    tutorialsEnabled = account.Database.User.TutorialsEnabled;
                    // The flag is taken from the user row in both branches; a TutorialSettingsDict
                    // rebuilt from its stored string would otherwise have it false.
                    settings.Settings.IsTutorialsEnabled = tutorialsEnabled;
                }

                public static TutorialState GetState(object value) {
                    // A null value counts as state 0. Otherwise the value's text is parsed as an
                    // integer, so 2 or "2" both give state 2, and non-numeric text throws a
                    // FormatException.
                    return (TutorialState)(value != null ? int.Parse(value.ToString()) : 0);
                }
            }
        }
    }
}
