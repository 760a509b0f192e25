/*
 * Builds pager markup for MVC views: first, previous, next and last links around a text box
 * holding the current page and a span showing the last page. PageLinks makes real links from a
 * caller-supplied URL function. JSPagingNavigationBar makes script-driven anchors and also renders
 * a page-size drop-down. Both clamp the caller's CurrentPage to LastPage and replace its PageSize
 * list through SetPageSizeList, so the PageInfo passed in is changed. Disabled links get the class
 * "disabled" and lose their href or onclick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace DaltaVik.CustomerUI.HtmlHelpers
{
    public static class PagingHtmlHelper
    {
        /// <summary>
        /// Example: page 3 of 5 gives links to pages 1, 2, 4 and 5, all enabled. On page 1 the
        /// first and previous links are disabled, though the URL function is still called with 0
        /// for the previous one.
        /// </summary>
        public static HtmlString PageLinks(this HtmlHelper htmlHelper, PageInfo pageInfo, Func<int, string> PageUrl, String OnRefresh)
        {
            if (pageInfo.CurrentPage > pageInfo.LastPage)
            {
                pageInfo.CurrentPage = pageInfo.LastPage;
            }
            StringBuilder StrResult = new StringBuilder();
            // With CurrentPage below 1, such as 0 after clamping to a LastPage of 0, the first and
            // previous links are omitted.
            if (pageInfo != null && pageInfo.CurrentPage >= 1)
            {
                StrResult.Append(GetTagString("|<", PageUrl(1), pageInfo.CurrentPage == 1));
                StrResult.Append(GetTagString("<", PageUrl(pageInfo.CurrentPage - 1), pageInfo.CurrentPage == 1));
            }
            StrResult.Append(GetInputTagString(pageInfo.CurrentPage.ToString(), pageInfo.LastPage.ToString(), OnRefresh));
            if (pageInfo != null && pageInfo.CurrentPage <= pageInfo.LastPage)
            {
                StrResult.Append(GetTagString(">", PageUrl(pageInfo.CurrentPage + 1), pageInfo.CurrentPage == pageInfo.LastPage));
                StrResult.Append(GetTagString(">|", PageUrl(pageInfo.LastPage), pageInfo.CurrentPage == pageInfo.LastPage));
            }
            // Fills pageInfo.PageSize even though this method renders no drop-down.
            pageInfo.PageSize = SetPageSizeList(pageInfo.PageSizeItems, pageInfo.ItemsPerPage);
            return new HtmlString(StrResult.ToString());
        }

        /// <summary>
        /// Using JavaScript to handle the event
        /// </summary>
        /// <param name="pageInfo">Need pass in "PageSizeItems" and "ItemsPerPage"</param>
        public static HtmlString JSPagingNavigationBar(this HtmlHelper htmlHelper, PageInfo pageInfo,
                                                       string onRefresh = "refreshPage()",
                                                       string onFirstClick = "firstPage()",
                                                       string onBackClick = "backPage()",
                                                       string onNextClick = "nextPage()",
                                                       string onLastClick = "lastPage()")
        {
            if (pageInfo.CurrentPage > pageInfo.LastPage)
            {
                pageInfo.CurrentPage = pageInfo.LastPage;
            }
            StringBuilder StrResult = new StringBuilder();
            if (pageInfo != null)
            {
                // The first-page link is always rendered; it is disabled only on page 1.
                StrResult.Append(GetAnchorTagString("|<", onFirstClick, pageInfo.CurrentPage == 1));
                if (pageInfo.CurrentPage >= 1)
                {
                    StrResult.Append(GetAnchorTagString("<", onBackClick, pageInfo.CurrentPage == 1));
                }
                StrResult.Append(GetInputTagString(pageInfo.CurrentPage.ToString(), pageInfo.LastPage.ToString(), onRefresh));
                if (pageInfo.CurrentPage <= pageInfo.LastPage)
                {
                    StrResult.Append(GetAnchorTagString(">", onNextClick, pageInfo.CurrentPage == pageInfo.LastPage));
                }
                if (pageInfo != null)
                {
                    StrResult.Append(GetAnchorTagString(">|", onLastClick, pageInfo.CurrentPage == pageInfo.LastPage));
                }
                // The list has to be built before GetDropDownTagString, which renders
                // pageInfo.PageSize.
                pageInfo.PageSize = SetPageSizeList(pageInfo.PageSizeItems, pageInfo.ItemsPerPage);
                StrResult.Append(GetDropDownTagString(htmlHelper, pageInfo, onRefresh));
            }
            return new HtmlString(StrResult.ToString());
        }

        private static string GetTagString(string innerHtml, string hrefValue, bool isDisabled)
        {
            // SetInnerText HTML-encodes the label, so "<" and "|<" show literally.
            var result = new TagBuilder("a");
            if (!isDisabled)
            {
                result.MergeAttribute("href", hrefValue);
            }
            else
            {
                result.MergeAttribute("class", "disabled");
            }
            result.SetInnerText(innerHtml);
            return result.ToString();
        }

        private static string GetAnchorTagString(string innerHtml, string jsMethod, bool isDisabled)
        {
            var result = new TagBuilder("a");
            // Every anchor gets a no-op href so it renders as a link; clicks run the script
            // handler only when the anchor is enabled.
            result.MergeAttribute("href", "javascript:void(0);");
            if (!isDisabled)
            {
                result.MergeAttribute("onclick", jsMethod);
            }
            else
            {
                result.MergeAttribute("class", "disabled");
            }
            result.SetInnerText(innerHtml);
            return result.ToString();
        }

        private static string GetInputTagString(string CurrentPage, string TotalPage, string OnRefresh)
        {
            // The fixed ids txtCurPage and spLastPage mean every pager on one page shares them.
            // Editing the box fires OnRefresh through onChange.
            var firstPart = new TagBuilder("input");
            firstPart.MergeAttribute("id", "txtCurPage");
            firstPart.MergeAttribute("type", "text");
            firstPart.MergeAttribute("value", CurrentPage);
            firstPart.MergeAttribute("onChange", OnRefresh);
            firstPart.MergeAttribute("style", "width:30px");

            var secondPart = new TagBuilder("span");
            secondPart.MergeAttribute("id", "spLastPage");
            secondPart.SetInnerText(TotalPage);

            return string.Format("{0} / {1}", firstPart.ToString(), secondPart.ToString());
        }

        private static string GetDropDownTagString(HtmlHelper helper, PageInfo pageInfo, string OnRefresh)
        {
            var result = new TagBuilder("span");
            result.MergeAttribute("class", "bold");
            result.SetInnerText(" Page Size ");
            StringBuilder secondPart = new StringBuilder();
            secondPart.Append(result.ToString());
            // Renders under the name ddlPageSize and calls OnRefresh whenever the size changes.
            secondPart.Append(helper.DropDownList("ddlPageSize", pageInfo.PageSize, new { @onChange = OnRefresh }).ToHtmlString());

            return secondPart.ToString();
        }

        /// <summary>
        /// Set Page Size
        /// </summary>
        public static List<SelectListItem> SetPageSizeList(List<string> pageitem,int selectedvalue)
        {
            Boolean isselected = false;
            var pageSize = new List<SelectListItem>();
            // Marks each item whose text equals the selected number: with items "10", "25" and
            // "50", a value of 25 selects only "25", and 30 selects nothing. Duplicates of a match
            // are all selected. The flag resets after each item, so a match never carries over to
            // the next one.
            foreach (var item in pageitem)
            {
                if (item == selectedvalue.ToString())
                    isselected = true;
                pageSize.Add(new SelectListItem { Text = item, Value = item, Selected = isselected });
                isselected = false;
            }
            return pageSize;
        }
    }
}
