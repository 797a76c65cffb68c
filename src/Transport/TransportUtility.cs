/*
 * Holds transport constants and helpers that append a numeric guid to a match name after a '|' and
 * split it back off. For example, AddGuidToMatchName("Match", 42) gives "Match|42", and stripping
 * that yields "Match" and 42.
 */
using UnityEngine.Networking;
using UnityEngine;

namespace Transport
{
    public static class TransportUtility
    {
        public const int Port = 8888;
        public const string Localhost = "127.0.0.1";
        public const int MatchMakingDomain = 1;

        public static void StripGuidFromMatchName(string matchName, out string result, out ulong guid)
        {
            result = matchName;
            guid = 0;

            // Searches from the end, so only the last '|' separates the two parts: "a|b|7" gives
            // "a|b" and 7. A name with no '|' is returned unchanged with guid 0.
            for (int i = matchName.Length - 1; i >= 0; --i)
            {
                if (matchName[i] == '|')
                {
                    result = matchName.Substring(0, i);
                    // ulong.Parse throws if the text after the last '|' is empty or not a number.
                    guid = ulong.Parse(matchName.Substring(i + 1, matchName.Length - i - 1));

                    return;
                }
            }
        }

        public static string AddGuidToMatchName(string matchName, ulong guid)
        {
            return string.Format("{0}|{1}", matchName, guid);
        }

        public static ulong GetGuidFromMatchName(string matchName)
        {
            string noGuidName;
            ulong guid;

            StripGuidFromMatchName(matchName, out noGuidName, out guid);

            return guid;
        }

        public static string GetMatchNameWithoutGUID(string matchName)
        {
            string noGuidName;
            ulong guid;

            StripGuidFromMatchName(matchName, out noGuidName, out guid);

            return noGuidName;
        }

        public static string GetVersion()
        {
            return Application.version;
        }
    }
}
