/*
 * Callbacks from a contents window: an awaitable install that takes a list of content details, and
 * a cancel that takes only the window.
 */
using System.Threading.Tasks;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    public interface VSGContentsWindowDelegate
    {
        Task contentsWindowInstall(VSGContentsWindow w, System.Collections.Generic.List<Ralleria.VOCALOID.VCSLib.VCSContentDetail> products);
        void contentsWindowCancelInstall(VSGContentsWindow w);
    }
}
