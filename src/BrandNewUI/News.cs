/*
 * Fetches the newest news item for the app from the Steam Web API and shows its title, body and
 * date in three Text fields. The response is parsed with JsonUtility into nested private classes
 * whose field names mirror the JSON keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class News : MonoBehaviour
    {
        #region Serialize Fields
        [SerializeField]
        private Text m_Content;
        [SerializeField]
        private Text m_Title;
        [SerializeField]
        private Text m_Date;
        #endregion

        #region Fields
        private MappingController m_MappingController;
        #endregion

        #region Methods
        public void Init(MappingController controller)
        {
            m_MappingController = controller;
        }

        /// <summary>
        /// Coroutine: yielding the WWW waits for the request, which asks for one item. Any of the
        /// following ends it without touching the texts: a transport error, an empty body, JSON
        /// that JsonUtility rejects with ArgumentException, or a missing appnews.
        /// </summary>
        public IEnumerator DowloadLastNews()
        {
            var www = new WWW("http://api.steampowered.com/ISteamNews/GetNewsForApp/v0002/?appid=YOUR_APP_ID" + "&count=1");
            yield return www;
            if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text)) yield break;
            NewsData data = null;
            try { data = JsonUtility.FromJson<NewsData>(www.text); }
            catch (ArgumentException) { }
            if (data == null || data.appnews == null) yield break;
            FillNews(data.appnews);
        }

        private void FillNews(SteamAppNews news)
        {
            // newsitems[0] is read only when the reported count is positive.
            if (news.count <= 0) return;
            var n = news.newsitems[0];
            string cont = n.contents;
            // First drops an [img] tag together with everything up to the next closing bracket,
            // then any remaining bracketed tag. For example, '[b]Hi[/b][img]a.png[/img]' becomes
            // 'Hi'.
            cont = Regex.Replace(cont, @"\[img\]\s*(.*?)\s*\]", "");
            cont = Regex.Replace(cont, @"\[\s*(.*?)\s*\]", "");
            m_Content.text = cont;
            m_Title.text = n.title;
            // date is in Unix seconds; multiplying by 1000 gives milliseconds, whose ticks are
            // added to the epoch. For example, 90 becomes 90,000 ms, which is 90 seconds after the
            // epoch.
            var sp = TimeSpan.FromMilliseconds(n.date * 1000d);
            var d = new DateTime(1970, 1, 1).AddTicks(sp.Ticks);
            m_Date.text = d.ToShortDateString();
        }

        /// <summary>
        /// Public fields are named like the JSON keys, because JsonUtility matches serialised
        /// fields by name.
        /// </summary>
        [Serializable]
        private class NewsData
        {
            public SteamAppNews appnews;
        }

        [Serializable]
        private class SteamAppNews
        {
            public ulong appid;
            public List<NewsItem> newsitems;
            public int count;
        }

        [Serializable]
        private class NewsItem
        {
            public string gid;
            public string title;
            public string url;
            public bool is_external_url;
            public string author;
            public string contents;
            public ulong date;
            public string feedname;
            public int feed_type;
            public ulong appid;
        }
        #endregion
    }
}
