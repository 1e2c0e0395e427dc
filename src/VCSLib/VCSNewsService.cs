/*
 * Fetches news articles one page at a time through the shared server API and keeps each
 * successfully fetched page in a dictionary keyed by page index. Later calls for that index return
 * the kept page without a request. total_entries is taken from each successful reply and capped at
 * 99 pages' worth, and pageCount is derived from it and countPerPage. Changing countPerPage
 * empties the cache. A failed request returns an empty result with a total of zero and leaves the
 * cache and the stored total as they were.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;

    public class VCSNewsService
    {
        public struct ArticlesResult
        {
            public int total_entries;
            public VCSNewsDetail[] articles;

            /// <summary>
            /// Copies the list into a new array, so later changes to the cached list do not change
            /// this result. A null list gives an empty array.
            /// </summary>
            public ArticlesResult(int total_entries, List<VCSNewsDetail> articles)
            {
                this.total_entries = total_entries;
                if (articles != null)
                {
                    this.articles = new VCSNewsDetail[articles.Count];
                    articles.CopyTo(this.articles);
                }
                else
                {
                    this.articles = new VCSNewsDetail[0];
                }
            }
        }

        private int _countPerPage = 10;
        private int _total_entries;
        private const int pagesUpperBound = 99;
        private Dictionary<int, List<VCSNewsDetail>> articlesByPage;

        public VCSLang lang;               // default is VCSLang.jp
        public int total_entries
        {
            get { return _total_entries; }
            // The cap uses the page size at the time of setting. With 10 per page the cap is 990,
            // so a server total of 1500 is stored as 990. The stored value is not recomputed if
            // countPerPage changes later.
            set { _total_entries = Math.Min(value, pagesUpperBound * _countPerPage); }		// make sure the number is lower than the upper bound
        }

        public int countPerPage
        {
            get { return _countPerPage; }
            set
            {
                _countPerPage = value;
                // Pages fetched with the old page size hold a different number of articles per
                // index, so every cached page is dropped.
                clearCache();
            }
        }

        public int pageCount
        {
            get
            {
                // A zero page size would make the division below meaningless, so it is reported as
                // zero pages.
                if (countPerPage == 0)
                {
                    return 0;
                }
                // Rounds up so that a partial last page counts: 25 entries at 10 per page gives
                // 2.5, which becomes 3.
                return (int)Math.Ceiling(total_entries / (float)countPerPage);
            }
        }

        public VCSNewsService()
        {
            articlesByPage = new Dictionary<int, List<VCSNewsDetail>>();
            lang = VCSLang.jp;
        }

        /// <summary>
        /// The cache key is only the page index. A page cached before lang or the server data
        /// changes is returned as it is, together with the currently stored total.
        /// </summary>
        public async Task<ArticlesResult> getArticlces(int pageIndex)
        {
            // make sure artcile is not cached
            if (articlesByPage.ContainsKey(pageIndex))
            {
                return new ArticlesResult(total_entries, articlesByPage[pageIndex]);
            }

            var param = new VCSNewsParam();
            param.num = countPerPage;
            param.page = pageIndex;
            // Any language other than en is sent as "jp".
            param.lang = ((lang == VCSLang.en) ? "en" : "jp");	// the setting of news param is only "en" and "jp"

            var sendNewsResponse = await VCSServerAPI.shared().sendNewsRequest(param);
            var response = sendNewsResponse;
            // The transport, the server status block and the presence of a total must all succeed.
            // Otherwise nothing is cached.
            if (response.isSuccess && response.statusResponse.isSuccess && response.total_entries != null)	// server status
            {
                // The total is set through the property, so it is capped. The returned result
                // carries the capped value, not the raw server number.
                total_entries = response.total_entries.Value;
                articlesByPage[pageIndex] = response.news;
                return new ArticlesResult(total_entries, response.news);
            }
            else
            {
                return new ArticlesResult(0, null);
            }
        }

        public void clearCache()
        {
            articlesByPage.Clear();
        }
    }
}
