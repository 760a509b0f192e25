using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace DaltaVik.CustomerUI.HtmlHelpers;

// This class is used in the services listing table
public class PageInfo
{
    private int itemsPerPage;
    private int currentPage;

    public List<string> PageSizeItems = new()
    {
        "10",
        "50",
        "100",
        "1000"
    };

    public int TotalItems { get; set; }

    // Items to show per page
    public int ItemsPerPage
    {
        get => itemsPerPage;
        // Any size not in PageSizeItems is replaced by the first entry; for example, 25 becomes
        // 10.
        set => itemsPerPage = ValidatePageSize(value);
    }

    // Current page
    public int CurrentPage
    {
        get => currentPage;
        // Zero or a negative value becomes 1. There is no upper bound checked against LastPage.
        set => currentPage = value <= 0
            ? 1
            : value;
    }

    public int Mode { get; set; } // 1 Open, 2 History

    public List <SelectListItem>? PageSize { get; set; }

    public PageInfo()
    {
        // ItemsPerPage stays 0 until it is assigned, and LastPage divides by it.
        CurrentPage = 1;
    }

    // Calculate item start in page
    public int PageStart => (CurrentPage - 1) * ItemsPerPage + 1;

    // Calculate item end in page
    public int PageEnd
    {
        get
        {
            // For example, page 3 with 50 per page and 120 items gives PageStart 101, an end of
            // 150 clipped to 120, and LastPage ceil(2.4) = 3.
            var end = (CurrentPage - 1) * ItemsPerPage + ItemsPerPage;
            if (end >= TotalItems)
            {
                return TotalItems;
            }

            return end;
        }
    }

    // Calculate total pages available
    public int LastPage => (int)Math.Ceiling((decimal)TotalItems / ItemsPerPage);

    // Check to see if provided page size is valid
    public int ValidatePageSize(int PageSize)
    {
        if (!PageSizeItems.Contains(PageSize.ToString()))
        {
            PageSize = Convert.ToInt32(PageSizeItems.FirstOrDefault());
        }

        return PageSize;
    }

}
