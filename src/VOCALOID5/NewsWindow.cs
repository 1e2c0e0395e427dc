/*
 * Builds the news window in code: a DockPanel with a pager row at the bottom and a ScrollViewer
 * holding the article list. On Loaded it sets the presenter's language and shows the presenter's
 * current page. Each page button calls changePage, which awaits the presenter, stores the new page
 * index only when items come back, and calls show. show rebuilds both the article list and the
 * pager from the presenter's state on every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shows one page of news from NewsPresenter, with previous/next and page number buttons.
    /// </summary>
    public class NewsWindow : Window
    {
        NewsPresenter _presenter = new NewsPresenter();
        StackPanel _articles = new StackPanel();
        StackPanel _pager = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        ScrollViewer _scroll = new ScrollViewer();

        public NewsWindow()
        {
            Title = Properties.Resources.MainMenu_Help_OpenNews_Header;
            Width = 640;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var panel = new DockPanel { Margin = new Thickness(8) };
            // The pager is added first and docked at the bottom, so the scroll viewer, as the last
            // child, fills the remaining space.
            DockPanel.SetDock(_pager, Dock.Bottom);
            panel.Children.Add(_pager);
            _scroll.Content = _articles;
            panel.Children.Add(_scroll);
            Content = panel;

            // The language is read from the current culture when the window loads, before the
            // first page is requested.
            Loaded += async (s, e) => {
                _presenter.lang = App.GetVCSLangFromCurrentCulture();
                show(await _presenter.setPage(_presenter.currentPage));
            };
        }

        async void changePage(int pageIndex)
        {
            // A null result leaves currentPage and the shown articles unchanged.
            var items = await _presenter.pageChangeAction(pageIndex);
            if (items == null)
            {
                return;
            }
            // currentPage must be updated before show, because show builds the pager buttons from
            // it.
            _presenter.currentPage = pageIndex;
            show(items);
        }

        void show(List<NewsDetailViewModel> items)
        {
            // Articles are rebuilt from scratch, so nothing from the previous page remains.
            _articles.Children.Clear();
            foreach (var item in items)
            {
                _articles.Children.Add(new TextBlock { Text = item.detail.title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) });
                // "d" formats the date with the current culture's short date pattern.
                _articles.Children.Add(new TextBlock { Text = item.detail.date.ToString("d"), Opacity = 0.7 });
                _articles.Children.Add(new TextBlock { Text = item.detail.body, TextWrapping = TextWrapping.Wrap });
                foreach (var image in item.images)
                {
                    _articles.Children.Add(new Image { Source = image, MaxHeight = 240, HorizontalAlignment = HorizontalAlignment.Left });
                }
                if (!String.IsNullOrEmpty(item.detail.article_url))
                {
                    var link = new Hyperlink(new Run(item.detail.article_url)) { NavigateUri = new Uri(item.detail.article_url) };
                    // A link click opens the article's absolute URI through Process.Start.
                    link.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);
                    _articles.Children.Add(new TextBlock(link));
                }
            }
            _scroll.ScrollToTop();

            _pager.Children.Clear();
            // The previous and next buttons target currentPage minus or plus one; whether they are
            // enabled is left to the presenter. Page number buttons are disabled only for the
            // current page.
            addPageButton("<", _presenter.currentPage - 1, _presenter.prevButtonEnabled());
            foreach (int page in _presenter.visibleRange)
            {
                addPageButton(page.ToString(), page, page != _presenter.currentPage);
            }
            addPageButton(">", _presenter.currentPage + 1, _presenter.nextButtonEnabled());
        }

        void addPageButton(string text, int pageIndex, bool enabled)
        {
            var button = new Button { Content = text, MinWidth = 28, Margin = new Thickness(2), IsEnabled = enabled };
            // Each lambda captures its own pageIndex parameter, so every button keeps the page it
            // was created for.
            button.Click += (s, e) => changePage(pageIndex);
            _pager.Children.Add(button);
        }
    }
}
