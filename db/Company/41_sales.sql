-- Customer portal sales: the orders of 31_so.sql with their prices, PO numbers and currencies,
-- orders submitted on the web (SOQuotes, until they are entered as sales orders), shipments and
-- their packages, items with categories, prices and the supplies of equipment models, the
-- customers' bill-to, and the invoice lines an order of an item again is checked against.
-- Parameters shadow columns of the same name, so columns are always written with an alias.

ALTER TABLE ARCustomers ADD COLUMN IF NOT EXISTS BillToID INT NULL;  -- NULL: bills itself
ALTER TABLE ARCustomers ADD COLUMN IF NOT EXISTS BlanketPO VARCHAR(64) NULL;
ALTER TABLE ARCustomers ADD COLUMN IF NOT EXISTS RequirePONum TINYINT(1) NOT NULL DEFAULT 0;

-- SOTypeID: the order type the SaleOrdersAllowedShow option lists (comma separated; empty: all).
ALTER TABLE SOOrders ADD COLUMN IF NOT EXISTS PONumber VARCHAR(64) NULL;
ALTER TABLE SOOrders ADD COLUMN IF NOT EXISTS CurrencyID INT NOT NULL DEFAULT 1;
ALTER TABLE SOOrders ADD COLUMN IF NOT EXISTS SOTypeID INT NULL;
ALTER TABLE SOOrderDetails ADD COLUMN IF NOT EXISTS Price DECIMAL(19,4) NOT NULL DEFAULT 0;
ALTER TABLE SOOrderDetails ADD COLUMN IF NOT EXISTS EquipmentID INT NULL;

ALTER TABLE ICItems ADD COLUMN IF NOT EXISTS CategoryID INT NULL;
ALTER TABLE ICItems ADD COLUMN IF NOT EXISTS Price DECIMAL(19,4) NOT NULL DEFAULT 0;
ALTER TABLE ICItems ADD COLUMN IF NOT EXISTS Stocked TINYINT(1) NOT NULL DEFAULT 1;
ALTER TABLE ARInvoices ADD COLUMN IF NOT EXISTS SOID INT NULL;

CREATE TABLE IF NOT EXISTS ICCategories (
    CategoryID INT NOT NULL PRIMARY KEY,
    Description VARCHAR(128) NOT NULL
);

-- A price of an item from a quantity on, for one customer (its bill-to) or, CustomerID NULL, for
-- all; an item without one sells at ICItems.Price. Prices are in the home currency.
CREATE TABLE IF NOT EXISTS ICItemPrices (
    ItemID INT NOT NULL,
    CustomerID INT NULL,
    MinQuantity INT NOT NULL DEFAULT 1,
    Price DECIMAL(19,4) NOT NULL
);

-- The supplies of a model (ItemID; SCEquipments.ItemID, 42_service.sql) that its equipment is
-- ordered with.
CREATE TABLE IF NOT EXISTS ICItemSupplies (
    ItemID INT NOT NULL,
    SupplyItemID INT NOT NULL,
    PRIMARY KEY (ItemID, SupplyItemID)
);

-- The equipment a service invoice's line was for.
ALTER TABLE ARInvoiceDetails ADD COLUMN IF NOT EXISTS EquipmentID INT NULL;

-- Orders submitted on the web by a customer (CustomerID: in master mode the master) for itself or
-- one of its locations (ShipToID); SOID is the sales order entered from one.
CREATE TABLE SOQuotes (
    QuoteID INT NOT NULL PRIMARY KEY,
    QuoteNumber VARCHAR(32) NOT NULL,
    CustomerID INT NOT NULL,
    ShipToID INT NOT NULL,
    ContactID INT NULL,
    Date DATETIME NOT NULL,
    PONumber VARCHAR(64) NULL,
    CurrencyID INT NOT NULL DEFAULT 1,
    SOID INT NULL
);

CREATE TABLE SOQuoteDetails (
    QuoteDetailID INT AUTO_INCREMENT PRIMARY KEY,
    QuoteID INT NOT NULL,
    ItemID INT NOT NULL,
    EquipmentID INT NULL,
    Quantity DECIMAL(19,4) NOT NULL DEFAULT 0,
    Price DECIMAL(19,4) NOT NULL DEFAULT 0
);

CREATE TABLE SOShipments (
    ShipmentID INT NOT NULL PRIMARY KEY,
    ShipmentNumber VARCHAR(32) NOT NULL,
    SOID INT NOT NULL,
    Description VARCHAR(255) NULL,
    ShipDate DATETIME NULL,
    EstDeliveryDate DATETIME NULL,
    DeliveryDate DATETIME NULL,
    ShipMethod VARCHAR(64) NULL,
    Freight DECIMAL(19,4) NOT NULL DEFAULT 0,
    FreightCost DECIMAL(19,4) NOT NULL DEFAULT 0,
    Weight DECIMAL(19,4) NOT NULL DEFAULT 0
);

CREATE TABLE SOShipmentDetails (
    ShipmentDetailID INT AUTO_INCREMENT PRIMARY KEY,
    ShipmentID INT NOT NULL,
    ItemID INT NOT NULL,
    Description VARCHAR(255) NULL,
    SerialNumber VARCHAR(64) NULL,
    Shipped DECIMAL(19,4) NOT NULL DEFAULT 0,
    Fulfilled DECIMAL(19,4) NOT NULL DEFAULT 0,
    Reversed DECIMAL(19,4) NOT NULL DEFAULT 0
);

-- ShipmentURL: the carrier's tracking page of the package.
CREATE TABLE SOShipmentPackages (
    ShipmentPackageID INT NOT NULL PRIMARY KEY,
    ShipmentID INT NOT NULL,
    PackageNumber VARCHAR(32) NOT NULL,
    TrackingNumber VARCHAR(64) NULL,
    ShipmentURL VARCHAR(255) NULL,
    PackageDate DATETIME NULL,
    DeliveryDate DATETIME NULL,
    Weight DECIMAL(19,4) NOT NULL DEFAULT 0
);

-- Sales orders (IsQuote 0) and web orders (1) with their totals and ship-to, in the columns the
-- portal's lists read; the customer of both is the location shipped to. IsOpen: an order not closed (StatusID 2, 3), a web order not yet entered.
CREATE VIEW einfo_Sales_Documents AS
SELECT h.IsQuote, h.QuoteID, h.QuoteNumber, h.QDate, COALESCE(h.PONumber, '') AS PONumber, CAST(COALESCE(h.QTotal, 0) AS DECIMAL(19,4)) AS QTotal,
    h.CurrencyID, h.CustomerID, h.ShipToID, h.SOTypeID, h.IsOpen, c.MasterCustomerID, s.CustomerNumber, s.CustomerName AS ShipToName,
    COALESCE(s.Address, '') AS ShipToAddress, COALESCE(s.City, '') AS ShipToCity, COALESCE(s.State, '') AS ShipToState,
    COALESCE(s.Zip, '') AS ShipToZip, COALESCE(s.Country, '') AS ShipToCountry
FROM (SELECT 0 AS IsQuote, o.SOID AS QuoteID, o.SONumber AS QuoteNumber, o.Date AS QDate, o.PONumber, o.CurrencyID, o.CustomerID,
          o.CustomerID AS ShipToID, o.SOTypeID, o.StatusID NOT IN (2, 3) AS IsOpen,
          (SELECT SUM(d.Quantity * d.Price) FROM SOOrderDetails d WHERE d.SOID = o.SOID) AS QTotal
      FROM SOOrders o
      UNION ALL
      SELECT 1, q.QuoteID, q.QuoteNumber, q.Date, q.PONumber, q.CurrencyID, q.ShipToID, q.ShipToID, NULL, q.SOID IS NULL,
          (SELECT SUM(d.Quantity * d.Price) FROM SOQuoteDetails d WHERE d.QuoteID = q.QuoteID)
      FROM SOQuotes q) h
    JOIN ARCustomers c ON c.CustomerID = h.CustomerID
    JOIN ARCustomers s ON s.CustomerID = h.ShipToID;

-- The lines of both, in the same way.
CREATE VIEW einfo_Sales_DocumentLines AS
SELECT l.IsQuote, l.DocumentID, l.LineID, l.ItemID, i.Item AS ItemNumber, COALESCE(i.Description, i.Item) AS ItemDescription,
    l.Quantity, l.Price AS DisplayPrice, l.Quantity * l.Price AS DisplayAmount, l.BackOrdered, l.Canceled, l.Shipped,
    COALESCE(l.EquipmentID, 0) AS EquipmentID, COALESCE(e.EquipmentNumber, '') AS EquipmentNumber
FROM (SELECT 0 AS IsQuote, d.SOID AS DocumentID, d.DetailID AS LineID, d.ItemID, d.Quantity, d.Price, d.BackOrdered, d.Canceled,
          d.Shipped, d.EquipmentID
      FROM SOOrderDetails d
      UNION ALL
      SELECT 1, d.QuoteID, d.QuoteDetailID, d.ItemID, d.Quantity, d.Price, 0, 0, 0, d.EquipmentID
      FROM SOQuoteDetails d) l
    LEFT JOIN ICItems i ON i.ItemID = l.ItemID
    LEFT JOIN SCEquipments e ON e.EquipmentID = l.EquipmentID;

DELIMITER //

-- The customer's (in master mode also its locations') orders or web orders, newest first:
-- OrderTypes applies to orders; Days: of the last that many days (NULL: all); OpenOnly; ItemsOnly:
-- with a line of an active item; SearchText: a LIKE pattern of the number, PO number or ship-to
-- (NULL: all). A page of PageSize rows (NULL: all), then the TotalCount of all.
CREATE PROCEDURE einfo_Sales_ListDocuments(IN IsQuote TINYINT(1), IN CustomerID INT, IN IsMasterMode TINYINT(1), IN OrderTypes VARCHAR(255),
    IN Days INT, IN OpenOnly TINYINT(1), IN ItemsOnly TINYINT(1), IN SearchText VARCHAR(255), IN CurPage INT, IN PageSize INT)
BEGIN
    DECLARE vTotal INT;
    DECLARE vRows INT DEFAULT COALESCE(PageSize, 2147483647);
    DECLARE vOffset INT DEFAULT (GREATEST(COALESCE(CurPage, 1), 1) - 1) * COALESCE(PageSize, 0);
    DROP TEMPORARY TABLE IF EXISTS tmpDocuments;
    CREATE TEMPORARY TABLE tmpDocuments AS
    SELECT v.QuoteID, v.QuoteNumber, v.QDate, v.PONumber, v.QTotal, v.CurrencyID, v.CustomerNumber, v.ShipToName, v.ShipToAddress,
        v.ShipToCity, v.ShipToState, v.ShipToZip, v.ShipToCountry
    FROM einfo_Sales_Documents v
    WHERE v.IsQuote = IsQuote AND (v.CustomerID = CustomerID OR (IsMasterMode = 1 AND v.MasterCustomerID = CustomerID))
        AND (IsQuote = 1 OR COALESCE(OrderTypes, '') = '' OR FIND_IN_SET(v.SOTypeID, REPLACE(OrderTypes, ' ', '')) > 0)
        AND (Days IS NULL OR v.QDate >= DATE_SUB(NOW(), INTERVAL Days DAY))
        AND (COALESCE(OpenOnly, 0) = 0 OR v.IsOpen = 1)
        AND (COALESCE(ItemsOnly, 0) = 0 OR EXISTS (SELECT 1 FROM einfo_Sales_DocumentLines l JOIN ICItems i ON i.ItemID = l.ItemID
            WHERE l.IsQuote = v.IsQuote AND l.DocumentID = v.QuoteID AND i.Active = 1))
        AND (SearchText IS NULL OR v.QuoteNumber LIKE SearchText OR v.PONumber LIKE SearchText OR v.ShipToName LIKE SearchText);
    SELECT COUNT(*) INTO vTotal FROM tmpDocuments;
    SELECT * FROM tmpDocuments t ORDER BY t.QDate DESC, t.QuoteID DESC LIMIT vOffset, vRows;
    SELECT vTotal AS TotalCount;
    DROP TEMPORARY TABLE tmpDocuments;
END //

CREATE PROCEDURE einfo_Sales_GetOrderList_Find(IN OrderTypes VARCHAR(255), IN CustomerID INT, IN SearchText VARCHAR(255), IN IsMasterMode TINYINT(1))
BEGIN
    CALL einfo_Sales_ListDocuments(0, CustomerID, IsMasterMode, OrderTypes, NULL, 0, 0, SearchText, 1, NULL);
END //

-- AllOrders 0: the orders of the last 30 days.
CREATE PROCEDURE einfo_Sales_GetOrderList_paging(IN CustomerID INT, IN AllOrders TINYINT(1), IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1),
    IN CurPage INT, IN PageSize INT)
BEGIN
    CALL einfo_Sales_ListDocuments(0, CustomerID, IsMasterMode, OrderTypes, IF(AllOrders = 1, NULL, 30), 0, 0, NULL, CurPage, PageSize);
END //

CREATE PROCEDURE einfo_Sales_GetQuoteList_Find(IN CustomerID INT, IN SearchText VARCHAR(255), IN IsMasterMode TINYINT(1))
BEGIN
    CALL einfo_Sales_ListDocuments(1, CustomerID, IsMasterMode, NULL, NULL, 0, 0, SearchText, 1, NULL);
END //

-- The newly submitted web orders (not yet entered).
CREATE PROCEDURE einfo_Sales_GetQuoteList_paging(IN CustomerID INT, IN IsMasterMode TINYINT(1), IN CurPage INT, IN PageSize INT)
BEGIN
    CALL einfo_Sales_ListDocuments(1, CustomerID, IsMasterMode, NULL, NULL, 1, 0, NULL, CurPage, PageSize);
END //

CREATE PROCEDURE einfo_Sales_GetQuoteList_All(IN CustomerID INT, IN IsMasterMode TINYINT(1))
BEGIN
    CALL einfo_Sales_ListDocuments(1, CustomerID, IsMasterMode, NULL, NULL, 0, 0, NULL, 1, NULL);
END //

CREATE PROCEDURE einfo_Sales_GetQuoteList_Last30(IN CustomerID INT, IN IsMasterMode TINYINT(1))
BEGIN
    CALL einfo_Sales_ListDocuments(1, CustomerID, IsMasterMode, NULL, 30, 0, 1, NULL, 1, NULL);
END //

-- Order lines of the customer (in master mode also of its locations) by Mode, as the dashboard's
-- sales card counts them: 1 new (open, left to ship, not picked), 2 picked (scanned, Picketed the
-- quantity scanned), 3 shipped on orders of the last 30 days, 4 back-ordered on open orders,
-- 5 canceled on orders of the last 30 days. A page of them, and TotalCount of all.
CREATE PROCEDURE einfo_Sales_ListOrderDetails(IN Mode INT, IN CustomerID INT, IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1),
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    DECLARE vOffset INT DEFAULT (GREATEST(COALESCE(CurPage, 1), 1) - 1) * PageSize;
    DROP TEMPORARY TABLE IF EXISTS tmpItems;
    CREATE TEMPORARY TABLE tmpItems AS
    SELECT v.QuoteID AS SOID, v.QuoteNumber AS SONumber, v.QDate AS SODate, l.LineID, l.ItemDescription, l.Quantity, v.CurrencyID,
        l.DisplayPrice, l.DisplayAmount, l.BackOrdered AS Backordered, l.Canceled, COALESCE(q.Picked, 0) AS Picketed, l.Shipped
    FROM einfo_Sales_Documents v
        JOIN einfo_Sales_DocumentLines l ON l.IsQuote = 0 AND l.DocumentID = v.QuoteID
        LEFT JOIN (SELECT s.SOID, s.ItemID, SUM(s.Quantity) AS Picked FROM SOQOrderDetails s GROUP BY s.SOID, s.ItemID) q
            ON q.SOID = l.DocumentID AND q.ItemID = l.ItemID
    WHERE v.IsQuote = 0 AND (v.CustomerID = CustomerID OR (IsMasterMode = 1 AND v.MasterCustomerID = CustomerID))
        AND (COALESCE(OrderTypes, '') = '' OR FIND_IN_SET(v.SOTypeID, REPLACE(OrderTypes, ' ', '')) > 0)
        AND CASE Mode
            WHEN 1 THEN v.IsOpen = 1 AND l.Quantity - l.Canceled - l.Shipped - l.BackOrdered > 0 AND q.SOID IS NULL
            WHEN 2 THEN v.IsOpen = 1 AND l.Quantity - l.Canceled - l.Shipped - l.BackOrdered > 0 AND q.SOID IS NOT NULL
            WHEN 3 THEN l.Shipped > 0 AND v.QDate >= DATE_SUB(NOW(), INTERVAL 30 DAY)
            WHEN 4 THEN v.IsOpen = 1 AND l.BackOrdered > 0
            ELSE l.Canceled > 0 AND v.QDate >= DATE_SUB(NOW(), INTERVAL 30 DAY) END;
    SELECT COUNT(*) INTO TotalCount FROM tmpItems;
    SELECT * FROM tmpItems t ORDER BY t.SODate DESC, t.SOID DESC, t.LineID LIMIT vOffset, PageSize;
    DROP TEMPORARY TABLE tmpItems;
END //

CREATE PROCEDURE einfo_Sales_GetOrderDetailList_All_Paging(IN CustomerID INT, IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1),
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    CALL einfo_Sales_ListOrderDetails(1, CustomerID, OrderTypes, IsMasterMode, CurPage, PageSize, TotalCount);
END //

CREATE PROCEDURE einfo_Sales_GetOrderDetailList_Picked_Paging(IN CustomerID INT, IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1),
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    CALL einfo_Sales_ListOrderDetails(2, CustomerID, OrderTypes, IsMasterMode, CurPage, PageSize, TotalCount);
END //

CREATE PROCEDURE einfo_Sales_GetOrderDetailList_Shipped30_Paging(IN CustomerID INT, IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1),
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    CALL einfo_Sales_ListOrderDetails(3, CustomerID, OrderTypes, IsMasterMode, CurPage, PageSize, TotalCount);
END //

CREATE PROCEDURE einfo_Sales_GetOrderDetailList_BackOrdered_Paging(IN CustomerID INT, IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1),
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    CALL einfo_Sales_ListOrderDetails(4, CustomerID, OrderTypes, IsMasterMode, CurPage, PageSize, TotalCount);
END //

CREATE PROCEDURE einfo_Sales_GetOrderDetailList_Canceled30_Paging(IN CustomerID INT, IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1),
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    CALL einfo_Sales_ListOrderDetails(5, CustomerID, OrderTypes, IsMasterMode, CurPage, PageSize, TotalCount);
END //

-- A shipment, with its order's bill-to customer and ship-to.
CREATE PROCEDURE einfo_Sales_GetShipmentDetails(IN ShipmentID INT)
BEGIN
    SELECT o.SONumber, b.CustomerName, s.ShipmentNumber, COALESCE(s.Description, '') AS Description, s.ShipDate, s.EstDeliveryDate,
        s.DeliveryDate, c.CustomerName AS ShipToName, COALESCE(s.ShipMethod, '') AS ShipMethod, s.Freight, s.FreightCost, s.Weight, o.CurrencyID
    FROM SOShipments s
        JOIN SOOrders o ON o.SOID = s.SOID
        JOIN ARCustomers c ON c.CustomerID = o.CustomerID
        JOIN ARCustomers b ON b.CustomerID = COALESCE(c.BillToID, c.CustomerID)
    WHERE s.ShipmentID = ShipmentID;
END //

CREATE PROCEDURE einfo_Sales_GetShipmentItems(IN ShipmentID INT)
BEGIN
    SELECT i.Item AS ItemName, COALESCE(d.Description, i.Description, '') AS ShipmentDescription, IF(i.Stocked = 1, 'Yes', 'No') AS IsStocked,
        COALESCE(d.SerialNumber, '') AS SerialNumber, d.Shipped AS ShippedCount, d.Fulfilled AS FulfilledCount, d.Reversed AS ReversedCount
    FROM SOShipmentDetails d JOIN ICItems i ON i.ItemID = d.ItemID
    WHERE d.ShipmentID = ShipmentID
    ORDER BY d.ShipmentDetailID;
END //

CREATE PROCEDURE einfo_Sales_GetShipmentPackageList(IN ShipmentID INT)
BEGIN
    SELECT p.ShipmentPackageID, COALESCE(p.ShipmentURL, '') AS ShipmentURL, p.PackageNumber, COALESCE(p.TrackingNumber, '') AS TrackingNumber,
        p.PackageDate, p.DeliveryDate, p.Weight
    FROM SOShipmentPackages p
    WHERE p.ShipmentID = ShipmentID
    ORDER BY p.PackageNumber;
END //

-- The customer's bill-to.
CREATE PROCEDURE einfo_Sales_GetCustomerBillingInfo(IN CustomerID INT)
BEGIN
    SELECT b.CustomerNumber AS BillCustomerNumber, b.CustomerName AS BillTo, COALESCE(b.Address, '') AS BillAddress,
        COALESCE(b.City, '') AS BillCity, COALESCE(b.State, '') AS BillState, COALESCE(b.Zip, '') AS BillZip
    FROM ARCustomers c JOIN ARCustomers b ON b.CustomerID = COALESCE(c.BillToID, c.CustomerID)
    WHERE c.CustomerID = CustomerID;
END //

-- The currency the customer's bill-to is billed in.
CREATE PROCEDURE einfo_Profile_GetBillToCurrencyData(IN CustomerID INT)
BEGIN
    SELECT k.CurrencyID, k.Currency, k.Symbol, k.ExchangeRate, k.MinorUnits
    FROM ARCustomers c
        JOIN ARCustomers b ON b.CustomerID = COALESCE(c.BillToID, c.CustomerID)
        JOIN Currencies k ON k.CurrencyID = b.CurrencyID
    WHERE c.CustomerID = CustomerID;
END //

CREATE PROCEDURE einfo_Sales_GetItemCategories()
BEGIN
    SELECT g.CategoryID, g.Description FROM ICCategories g ORDER BY g.Description;
END //

-- The customer's price of the item for the quantity, in its bill-to's currency: its bill-to's
-- price, else the price for all, from the largest MinQuantity not above the quantity, else the
-- item's price. An unknown item keeps CalculatedPrice.
CREATE PROCEDURE einfo_Sales_RecalcPrice(IN ItemID INT, IN Quantity INT, IN CustomerID INT, INOUT CalculatedPrice DECIMAL(19,4))
BEGIN
    DECLARE vBillToID INT;
    DECLARE vRate DECIMAL(19,6) DEFAULT 1;
    SELECT COALESCE(c.BillToID, c.CustomerID), COALESCE(k.ExchangeRate, 1) INTO vBillToID, vRate
    FROM ARCustomers c
        JOIN ARCustomers b ON b.CustomerID = COALESCE(c.BillToID, c.CustomerID)
        LEFT JOIN Currencies k ON k.CurrencyID = b.CurrencyID
    WHERE c.CustomerID = CustomerID;
    SELECT COALESCE((SELECT p.Price FROM ICItemPrices p
                     WHERE p.ItemID = i.ItemID AND (p.CustomerID = vBillToID OR p.CustomerID IS NULL) AND p.MinQuantity <= Quantity
                     ORDER BY p.CustomerID IS NULL, p.MinQuantity DESC LIMIT 1), i.Price) * vRate
    INTO CalculatedPrice
    FROM ICItems i WHERE i.ItemID = ItemID;
END //

DELIMITER ;
