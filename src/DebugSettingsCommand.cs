/*
 * Provides a console command that lists and edits named debug switches and numbers held in the
 * locator's DebugSettings. Each entry pairs a key and description with a string setter and a
 * string getter, so Perform handles bool, int and float values the same way: it looks up the key,
 * passes the raw text to Set, then reprints every entry. The typed subclasses parse the text and
 * decide what happens when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class DebugSettingsCommand : ConsoleCommand
{
    /// <summary>
    /// One row of the settings table. Set receives the raw console text and Get returns the current
    /// value as display text; the typed subclasses build both delegates.
    /// </summary>
    private class DebugSetting
    {
        public readonly string Key;

        public readonly string Description;

        public readonly Action<string> Set;

        public readonly Func<string> Get;

        public DebugSetting(string key, string description, Action<string> set, Func<string> get)
        {
            Key = key;
            Description = description;
            Set = set;
            Get = get;
        }
    }

    /// <summary>
    /// Wraps a bool property. If the text does not parse as a bool, including the empty string
    /// passed when no value is given, the current value is inverted. So "dsettings loading" toggles
    /// the setting and "dsettings loading true" forces it on.
    /// </summary>
    private class BoolSetting : DebugSetting
    {
        public BoolSetting(string key, string description, Action<bool> set, Func<bool> get)
            : base(key, description, delegate(string input)
            {
                // bool.TryParse accepts "true" or "false" in any letter case, so "True" and
                // "FALSE" set the value directly.
                if (!bool.TryParse(input, out var result))
                {
                    result = !get();
                }
                set(result);
            }, () => get().ToString())
        {
        }
    }

    /// <summary>
    /// Wraps a float property. Text that does not parse writes the current value back unchanged, so
    /// a missing or bad value leaves the setting as it was.
    /// </summary>
    private class FloatSetting : DebugSetting
    {
        public FloatSetting(string key, string description, Action<float> set, Func<float> get)
            : base(key, description, delegate(string input)
            {
                // float.TryParse uses the current culture, so the accepted decimal separator
                // follows the machine's locale.
                if (!float.TryParse(input, out var result))
                {
                    result = get();
                }
                set(result);
            }, () => get().ToString())
        {
        }
    }

    /// <summary>
    /// Wraps an int property with the same rule as the float setting: unparsable text, such as
    /// "abc" or "2.5", writes back the current value.
    /// </summary>
    private class IntSetting : DebugSetting
    {
        public IntSetting(string key, string description, Action<int> set, Func<int> get)
            : base(key, description, delegate(string input)
            {
                if (!int.TryParse(input, out var result))
                {
                    result = get();
                }
                set(result);
            }, () => get().ToString())
        {
        }
    }

    /// <summary>
    /// Searched in order by Perform and printed in order by PrintSettings; when two entries share a
    /// key, only the first one is reachable by lookup.
    /// </summary>
    private readonly List<DebugSetting> m_SettingList;

    public override string Description => "dsettings - displays or change debug settings";

    /// <summary>
    /// Read on every call rather than cached, so the lambdas in the table reach whatever
    /// DebugSettings the locator holds when a setting is actually read or written. The constructor
    /// therefore does not need the locator to exist yet.
    /// </summary>
    private DebugSettings Settings => console.Locator.DebugSettings;

    public DebugSettingsCommand(IConsole console)
        : base(console)
    {
        // Each entry's setter and getter touch the same DebugSettings property; the key is what
        // the user types as the second word.
        m_SettingList = new List<DebugSetting>()
        {
            new BoolSetting("master_store", "Turn display of master store on and off", v =>
            {
                Settings.DisplayMasterStore = v;
            }, () =>
            {
                return Settings.DisplayMasterStore;
            }),
            new BoolSetting("loading", "Turn display of loading process on and off", v =>
            {
                Settings.DisplayLoadingProcess = v;
            }, () =>
            {
                return Settings.DisplayLoadingProcess;
            }),
            new BoolSetting("store_log", "Switch all store operations logging", v =>
            {
                Settings.StoreLog = v;
            }, () =>
            {
                return Settings.StoreLog;
            }),
            new IntSetting("opf", "How many objects to load per frame in object creator queue", v =>
            {
                Settings.ObjectCreatePerFrame = v;
            }, () =>
            {
                return Settings.ObjectCreatePerFrame;
            }),
            new IntSetting("dpf", "How many objects to delete per frame in object creator queue", v =>
            {
                Settings.ObjectDeletePerFrame = v;
            }, () =>
            {
                return Settings.ObjectDeletePerFrame;
            }),
            new FloatSetting("active_radius", "Active radius for tile loading", v =>
            {
                Settings.ActiveRadius = v;
            }, () =>
            {
                return Settings.ActiveRadius;
            }),
            new FloatSetting("inactive_radius", "Inactive radius for tile loading", v =>
            {
                Settings.InactiveRadius = v;
            }, () =>
            {
                return Settings.InactiveRadius;
            }),
            new FloatSetting("server_vis", "Period of visibility update on the server", v =>
            {
                Settings.ServerVisibilityUpdate = v;
            }, () =>
            {
                return Settings.ServerVisibilityUpdate;
            }),
            new IntSetting("server_opf", "How many objects per frame does server create", v =>
            {
                Settings.ServerCreatePerFrame = v;
            }, () =>
            {
                return Settings.ServerCreatePerFrame;
            }),
            new IntSetting("client_opf", "How many object updates per frame does client handle", v =>
            {
                Settings.ClientCreatePerFrame = v;
            }, () =>
            {
                return Settings.ClientCreatePerFrame;
            }),
            new IntSetting("srv_owner_change", "How many change owner events to process per frame", v =>
            {
                Settings.ServerChangeOwnerRate = v;
            }, () =>
            {
                return Settings.ServerChangeOwnerRate;
            }),
            new BoolSetting("client_stat_collect", "Collect client net stats", v =>
            {
                Settings.CollectClientNetStats = v;
            }, () =>
            {
                return Settings.CollectClientNetStats;
            }),
            new BoolSetting("server_stat_collect", "Collect server net stats", v =>
            {
                Settings.CollectServerNetStats = v;
            }, () =>
            {
                return Settings.CollectServerNetStats;
            }),
            new BoolSetting("client_stat_display", "Display client net stats", v =>
            {
                Settings.DisplayClientNetStats = v;
            }, () =>
            {
                return Settings.DisplayClientNetStats;
            }),
            new BoolSetting("client_stat_display", "Display client net stats", v =>
            {
                Settings.DisplayClientNetStats = v;
            }, () =>
            {
                return Settings.DisplayClientNetStats;
            }),
            new BoolSetting("zcomp_collect", "Collect Zstandard compression stats", v =>
            {
                Settings.CollectCompressionStats = v;
            }, () =>
            {
                return Settings.CollectCompressionStats;
            }),
            new BoolSetting("zcomp_display", "Display Zstandard compression stats", v =>
            {
                Settings.DisplayCompressionStats = v;
            }, () =>
            {
                return Settings.DisplayCompressionStats;
            }),
            new BoolSetting("dcomp_collect", "Collect delta compression stats", v =>
            {
                Settings.CollectDeltaCompressionStats = v;
            }, () =>
            {
                return Settings.CollectDeltaCompressionStats;
            }),
            new BoolSetting("dcomp_display", "Display delta compression stats", v =>
            {
                Settings.DisplayDeltaCompressionStats = v;
            }, () =>
            {
                return Settings.DisplayDeltaCompressionStats;
            }),
            new BoolSetting("mappings", "Display control mappings", v =>
            {
                Settings.DisplayMappings = v;
            }, () =>
            {
                return Settings.DisplayMappings;
            }),
            new BoolSetting("errors", "Display errors", v =>
            {
                Settings.DisplayErrors = v;
            }, () =>
            {
                return Settings.DisplayErrors;
            })
        };
    }

    /// <summary>
    /// Expects param[0] to be the command word, param[1] an optional key and param[2] an optional
    /// value. For example, "dsettings opf 50" sets ObjectCreatePerFrame to 50.
    /// </summary>
    public override void Perform(string[] param)
    {
        // Checked before any entry's delegates run, because every Set and Get dereferences
        // console.Locator through the Settings property.
        if (console.Locator == null)
        {
            console.Print("Debug settings not initialized");
            return;
        }
        DebugSettings debugSettings = console.Locator.DebugSettings;
        // With only the command word, the current values are listed and nothing changes.
        if (param.Length < 2)
        {
            PrintSettings();
            return;
        }
        string key = param[1];
        // A missing value becomes an empty string. That string never parses, so a bool setting
        // flips and an int or float setting keeps its value.
        string input = ((param.Length >= 3) ? param[2] : string.Empty);
        // Key matching uses string equality, so it is case-sensitive: "OPF" is reported as
        // unknown.
        DebugSetting debugSetting = m_SettingList.FirstOrDefault((DebugSetting s) => s.Key == key);
        if (debugSetting == null)
        {
            console.Print("Unknown setting key: " + key);
            return;
        }
        // Reprinting after the write shows the value as it now reads back, including a toggled or
        // unchanged result when parsing failed.
        debugSetting.Set(input);
        PrintSettings();
    }

    /// <summary>
    /// Prints one line per entry, as "[key] (description): value", calling each getter at print
    /// time.
    /// </summary>
    private void PrintSettings()
    {
        foreach (DebugSetting setting in m_SettingList)
        {
            console.Print($"[{setting.Key}] ({setting.Description}): {setting.Get()}");
        }
    }
}
