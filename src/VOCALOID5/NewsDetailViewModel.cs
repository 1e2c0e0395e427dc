using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// News article shown in NewsWindow; images are filled by NewsPresenter from detail.images.
    /// </summary>
    public class NewsDetailViewModel
    {
        public VCSNewsDetail detail;
        public List<BitmapImage> images = new List<BitmapImage>();

        public NewsDetailViewModel(VCSNewsDetail detail, VCSLang lang)
        {
            this.detail = detail;
        }
    }
}
