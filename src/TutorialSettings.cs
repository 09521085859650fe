/*
 * Maps one row of the tutorial_settings SQLite table per metagame kind and stores the settings
 * dictionary as a serialized string column.
 */
using SQLite4Unity3d;
using Galtenor.Engine.Metagames;

namespace Galtenor {
    namespace Engine {
        namespace Tutorials {
            [Table("tutorial_settings")]
            public class TutorialSettings {
                [Unique]
                public MetagameKind MetagameKind { get; set; }

                private TutorialSettingsDict settings;

                /// <summary>
                /// The ORM reads and writes this column. A null dictionary is stored as null, and
                /// loading builds a new TutorialSettingsDict from the string, with
                /// IsTutorialsEnabled left false.
                /// </summary>
                [Column("Settings")]
                public string _SettingsStr {
                    get {
                        if (settings == null) {
                            return null;
                        }
                        return settings.Serialize();
                    }

                    set {
                        if (value == null) {
                            settings = null;
                            return;
                        }
                        settings = new TutorialSettingsDict(Galtenor.Engine.Tools.ParamsDict<object>.Deserialize(value));
                    }
                }

                /// <summary>
                /// Ignored by the ORM; it is the same object that _SettingsStr serializes.
                /// </summary>
                [Ignore]
                public TutorialSettingsDict Settings { get { return settings; } set { settings = value; } }
            }

            public class TutorialSettingsDict : Tools.ParamsDict<object> {
                public TutorialSettingsDict() : base() { }
                public TutorialSettingsDict(Tools.ParamsDict<object> sourceDict) : base(sourceDict) { }

                public bool IsTutorialsEnabled { get; set; }
            }
        }
    }
}
