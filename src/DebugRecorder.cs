/*
 * Keeps time-stamped text entries per UID and category, and exposes them through a "record"
 * console command. The command turns categories on or off through the static switches. It also
 * prints one UID's entries, optionally filtered by "+category" or "-category" arguments. Entries
 * are stored in a dictionary on a hidden MonoBehaviour that is created on first use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Utility to record string messages with accurate timings and multiple categories.
/// </summary>
/// <description>
/// > record enable 3           # enables "3" category
///
/// > record disable all        # disables all categories
/// </description>
/// <description>
/// > record show got_uid +1    # to show only '1' category
///
/// > record show got_uid -3    # to show all - '3' category
/// </description>
public static class DebugRecorder
{
    #region Commands

    public class Command : ConsoleCommand
    {
        public override string Description
        {
            get
            {
                return "record enable <category/all>\n" +
                       "record disable <category/all>\n" +
                       "record show <uid> [<category>]";
            }
        }

        public Command(IConsole console) : base(console)
        {

        }

        public override void Perform(string[] param)
        {
            // param[0] is the command word itself; param[1] picks the subcommand.
            var command = param[1];

            switch (command)
            {
                case "enable":
                    // Enable and disable need a third argument, which is either "all" or a
                    // category name.
                    if (param[2] == "all")
                    {
                        DebugRecorder.EnableAll();
                    }
                    else
                    {
                        DebugRecorder.EnableCategory(param[2]);
                    }
                    break;

                case "disable":
                    if (param[2] == "all")
                    {
                        DebugRecorder.DisableAll();
                    }
                    else
                    {
                        DebugRecorder.DisableCategory(param[2]);
                    }
                    break;

                case "show":
                    // With exactly three arguments, every entry is printed for the UID given as an
                    // unsigned integer in param[2].
                    if (param.Length == 3)
                    {
                        var records = DebugRecorder.GetRecords((KeyValueStorage.UID)uint.Parse(param[2]));
                        if (records.Length == 0)
                        {
                            console.Print("no records");
                        }
                        else
                        {
                            foreach (var record in records)
                            {
                                // Time is printed as hours, minutes, seconds and milliseconds, for
                                // example [14:03:07:250][net] text.
                                console.Print(string.Format("[{0}][{1}] {2}", record.Time.ToString("HH:mm:ss:fff"), record.Category, record.Event));
                            }
                        }
                    }
                    else if (param.Length >= 4)
                    {
                        var entries = param.Skip(3);

                        // Only arguments starting with '+' or '-' count, and the sign is stripped
                        // to get the category name.
                        var include = entries.Where(x => x[0] == '+').Select(x => x.Substring(1));
                        var exclude = entries.Where(x => x[0] == '-').Select(x => x.Substring(1));
                        IEnumerable<DebugRecorder.Entry> records;

                        // The mode is chosen by count. More includes than excludes shows only the
                        // included categories; otherwise everything but the excluded ones is
                        // shown. Example: "+1 -3 +2" is 2 against 1, so only categories 1 and 2
                        // show and "-3" is ignored. "+1 -3" is a tie, so everything except 3
                        // shows.
                        if (include.Count() > exclude.Count())
                        {
                            records = DebugRecorder
                                .GetRecords((KeyValueStorage.UID)uint.Parse(param[2]))
                                .Where(x => include.Contains(x.Category));
                        }
                        else
                        {
                            records = DebugRecorder
                                .GetRecords((KeyValueStorage.UID)uint.Parse(param[2]))
                                .Where(x => !exclude.Contains(x.Category));
                        }

                        // records is a lazy query over the fetched array, so Count() and the loop
                        // below each filter it again.
                        if (records.Count() == 0)
                        {
                            console.Print("no records");
                        }
                        else
                        {
                            foreach (var record in records)
                            {
                                console.Print(string.Format("[{0}][{1}] {2}", record.Time.ToString("HH:mm:ss:fff"), record.Category, record.Event));
                            }
                        }
                    }
                    break;

                // Any other subcommand prints this error. "show" with fewer than three arguments
                // prints nothing.
                default:
                    console.Print("record -- wrong arguments");
                    break;
            }
        }
    }

    #endregion

    /// <summary>
    /// One recorded message: its category, its wall-clock time and its text.
    /// </summary>
    public struct Entry
    {
        public string Category;
        public System.DateTime Time;
        public string Event;
    }

    /// <summary>
    /// The global switch and per-category switches set by the console command.
    /// </summary>
    private static bool m_EnableAll = true;
    private static Dictionary<string, bool> m_Enabled = new Dictionary<string, bool>();

    /// <summary>
    /// A component used only to hold the per-UID record lists.
    /// </summary>
    private class DebugRecorderInstance : MonoBehaviour
    {
        public Dictionary<KeyValueStorage.UID, List<Entry>> Records = new Dictionary<KeyValueStorage.UID, List<Entry>>();
    }

    private static DebugRecorderInstance m_Instance;

    private static DebugRecorderInstance Instance
    {
        get
        {
            // Unity's null check also catches a destroyed instance. In that case a new holder is
            // created, and it starts with no records.
            if (m_Instance == null)
            {
                m_Instance = new GameObject("DebugRecorderInstance").AddComponent<DebugRecorderInstance>();
            }

            return m_Instance;
        }
    }

    public static void Record(string category, KeyValueStorage.UID uid, string text)
    {
    }

    public static void Record(string category, KeyValueStorage.UID uid, string format, object arg1)
    {
    }

    public static void Record(string category, KeyValueStorage.UID uid, string format, object arg1, object arg2)
    {
    }

    public static void Record(string category, KeyValueStorage.UID uid, string format, object arg1, object arg2, object arg3)
    {
    }

    public static void Record(string category, KeyValueStorage.UID uid, string format, object arg1, object arg2, object arg3, object arg4)
    {
    }

    public static Entry[] GetRecords(KeyValueStorage.UID uid)
    {
        List<Entry> entries;
        // An unknown UID yields an empty array, not null.
        if (!Instance.Records.TryGetValue(uid, out entries))
        {
            return new Entry[] { };
        }
        else
        {
            // ToArray returns a new array, so callers cannot change the stored list.
            return entries.ToArray();
        }
    }

    public static void EnableCategory(string category)
    {
        // The indexer adds the category or overwrites its current value.
        m_Enabled[category] = true;
    }

    public static void DisableCategory(string category)
    {
        m_Enabled[category] = false;
    }

    public static void EnableAll()
    {
        m_EnableAll = true;
    }

    public static void DisableAll()
    {
        m_EnableAll = false;
    }
}
