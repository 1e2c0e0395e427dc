/*
 * Turns pages of news articles from VCSNewsService into view models with bitmap images, and works
 * out pager state for the UI. setPage fetches one page and builds a view model per article, and
 * pageChangeAction guards it with the service's page count. The button and visibleRange members
 * read currentPage, which callers must set themselves because nothing here changes it. The pager
 * shows a window of up to five page numbers placed around currentPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralleria.VOCALOID.VCSLib;
using System.Windows.Media.Imaging;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class NewsPresenter
    {
		public VCSLang         lang { get { return _newsService.lang; } set { _newsService.lang = value; } }
		private VCSNewsService _newsService;
        public int currentPage = 1;
        private Dictionary<string, BitmapImage> _imageCaches;
        private const int kVisiblePageCountMax = 5;

        public NewsPresenter()
        {
            _newsService = new VCSNewsService();
            _imageCaches = new Dictionary<string, BitmapImage>();
            lang = VCSLang.jp;
        }

        public async Task<List<NewsDetailViewModel>> setPage(int pageIndex)
        {
            var          new_items = new List<NewsDetailViewModel>();
            var          results   = await _newsService.getArticlces(pageIndex);
            if (results.articles != null)
            {
                foreach (VCSNewsDetail detail in results.articles)
                {
                    var view_model = new NewsDetailViewModel(detail, lang);
                    foreach (string image_url in view_model.detail.images)
                    {
                        // A bitmap already held under this URL is reused instead of being loaded
                        // again.
                        if (_imageCaches.ContainsKey(image_url))
                        {
                            view_model.images.Add(_imageCaches[image_url]);
                            continue;
                        }

                        Uri image_uri;
                        // Relative or malformed URLs are skipped without error, so an article can
                        // end up with fewer images than URLs.
                        if (!Uri.TryCreate(image_url, UriKind.Absolute, out image_uri)) { continue; }

                        // Any exception while creating the bitmap drops only that image, not the
                        // article or the page.
                        try
                        {
                            BitmapImage image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = image_uri;
                            image.EndInit();
                            view_model.images.Add(image);
                        }
                        catch (Exception)
                        { }
                    }

                    new_items.Add(view_model);
                }
            }

            return new_items;
        }

        public async Task<List<NewsDetailViewModel>> pageChangeAction(int pageIndex)
		{
            int pageMax = _newsService.pageCount;
            var new_items = new List<NewsDetailViewModel>();

            // Out-of-range indexes return null rather than an empty list, so callers must check
            // for null.
            if (pageIndex < 1) { return null; }
            if (pageMax < pageIndex) { return null; }

            new_items = await setPage(pageIndex);
            return new_items;
        }

        public bool prevButtonEnabled()
        {
            if (currentPage <= 1) { return false; }
            return true;
        }

        public bool nextButtonEnabled()
        {
            if (currentPage >= _newsService.pageCount) { return false; }
            return true;
        }

        private int lastVisiblePage {
            // Clamped to pageCount, so with 3 pages the window is 1..3, not 1..5.
            get { return Math.Min(firstVisiblePage + kVisiblePageCountMax - 1, _newsService.pageCount); }
        }

        private int visiblePageCount {
            get { return lastVisiblePage - firstVisiblePage + 1; }
        }

        private int firstVisiblePage {
            get {
                if (_newsService.pageCount <= kVisiblePageCountMax)
                {
                    return 1;
                }

				// This keeps currentPage two slots from the left of the window. Near the end, the
				// window is pinned to the last five pages. With 10 pages, currentPage 2 gives
				// 1..5, currentPage 5 gives 3..7, and currentPage 9 gives 6..10.
				var first = currentPage - 2;

                if (first <= 0)
                {
                    return 1;
                }
                else if (_newsService.pageCount - currentPage < 2)
                {
                    return (_newsService.pageCount - kVisiblePageCountMax + 1);
                }
                else
                {
                    return first;
                }
            }
        }

        public IEnumerable<int> visibleRange
        {
            // Range takes a start and a count, which is why the count is derived from the two
            // bounds.
            get { return Enumerable.Range(firstVisiblePage, visiblePageCount); }
        }
    }
}
