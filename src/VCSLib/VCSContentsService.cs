/*
 * Fetches one page of content entries. The page size and drps list are copied into a content
 * request and sent through the shared server API. On success, the returned contents replace
 * products.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System.Collections.Generic;

    /// <summary>
    /// サーバーのコンテンツ一覧（1ページ分）
    /// </summary>
    public class VCSContentsService
    {
        public int countPerPage = 10;
        public List<string> drps = new List<string>(0);
        public List<VCSContentDetail> products = new List<VCSContentDetail>(0);

        /// <summary>
        /// 1ページ目を取得して products に入れる。通信・サーバーのエラーでは false を返し products は変えない
        /// </summary>
        public bool getDataFromServer()
        {
            var param = new VCSContentParam();
            param.num = countPerPage;
            param.drps = drps;

            var response = VCSServerAPI.shared().sendContentRequest(param);
            // Checked in this order, statusResponse is read only when isFailure is false.
            if (response.isFailure || !response.statusResponse.isSuccess)
            {
                return false;
            }
            products = response.contents;
            return true;
        }
    }
}
