-- Sales order shipping from handhelds: orders, their lines and the warehouse/bin each line ships
-- from, and the scans saved against an order before it ships. Orders with StatusID 2 or 3 are
-- closed. Kit items (ICItems.MfgType 'SK') are not picked; their components are.

CREATE TABLE IF NOT EXISTS ARCustomers (
    CustomerID INT NOT NULL PRIMARY KEY,
    CustomerNumber VARCHAR(32) NOT NULL,
    CustomerName VARCHAR(128) NOT NULL
);

CREATE TABLE IF NOT EXISTS SOOrders (
    SOID INT NOT NULL PRIMARY KEY,
    SONumber VARCHAR(32) NOT NULL,
    CustomerID INT NOT NULL,
    StatusID INT NOT NULL DEFAULT 1,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Date DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS SOOrderDetails (
    DetailID INT NOT NULL PRIMARY KEY,
    SOID INT NOT NULL,
    ItemID INT NOT NULL,
    Quantity DECIMAL(19,4) NOT NULL DEFAULT 0,
    Canceled DECIMAL(19,4) NOT NULL DEFAULT 0,
    Shipped DECIMAL(19,4) NOT NULL DEFAULT 0,
    BackOrdered DECIMAL(19,4) NOT NULL DEFAULT 0
);

-- Where each line ships from (BinID NULL: a warehouse without bins).
CREATE TABLE SOOrderDetailBins (
    SOID INT NOT NULL,
    DetailID INT NOT NULL,
    WarehouseID INT NOT NULL,
    BinID INT NULL,
    SerialNumber VARCHAR(64) NOT NULL DEFAULT '',
    Quantity DECIMAL(19,4) NOT NULL DEFAULT 0,
    Canceled DECIMAL(19,4) NOT NULL DEFAULT 0,
    Shipped DECIMAL(19,4) NOT NULL DEFAULT 0
);

-- Scans saved from the handheld, one row per scan.
CREATE TABLE SOQOrderDetails (
    SOQID INT AUTO_INCREMENT PRIMARY KEY,
    SOID INT NOT NULL,
    ItemID INT NOT NULL,
    WarehouseID INT NOT NULL,
    BinID INT NOT NULL,
    Quantity INT NOT NULL,
    SerialNumber VARCHAR(64) NULL
);

-- What is left to scan of each item of an order: the lines' remaining quantity less the scans.
CREATE VIEW WS_BCSOOutstanding AS
SELECT od.SOID, od.ItemID, i.Item,
       CAST(SUM(od.Quantity - od.Canceled - od.Shipped - od.BackOrdered) AS SIGNED)
       - IFNULL((SELECT SUM(q.Quantity) FROM SOQOrderDetails q WHERE q.SOID = od.SOID AND q.ItemID = od.ItemID), 0) AS Outstanding
FROM SOOrderDetails od INNER JOIN ICItems i ON od.ItemID = i.ItemID AND i.MfgType <> 'SK'
GROUP BY od.SOID, od.ItemID, i.Item;

DELIMITER //
-- The next pick: the first location (by warehouse, bin, item) holding an item with something left
-- to scan, and how many to take there.
CREATE PROCEDURE WS_BCSOSuggestNext(IN SOID INT, OUT SOComplete TINYINT(1), OUT DoNext VARCHAR(1024))
BEGIN
    SET DoNext = (SELECT CONCAT('Pick ', LEAST(o.Outstanding, CAST(odb.Quantity - odb.Canceled - odb.Shipped - od.BackOrdered AS SIGNED)),
                                ' of ', o.Item, ' from warehouse ', w.Warehouse, IFNULL(CONCAT(', bin ', b.Bin), ''), '.')
                  FROM SOOrderDetails od
                  INNER JOIN SOOrderDetailBins odb ON od.SOID = odb.SOID AND od.DetailID = odb.DetailID
                  INNER JOIN WS_BCSOOutstanding o ON od.SOID = o.SOID AND od.ItemID = o.ItemID
                  INNER JOIN ICWarehouses w ON odb.WarehouseID = w.WarehouseID
                  LEFT JOIN ICBins b ON odb.BinID = b.BinID
                  WHERE od.SOID = SOID AND o.Outstanding > 0
                    AND odb.Quantity - odb.Canceled - odb.Shipped - od.BackOrdered > 0
                  ORDER BY w.Warehouse, b.Bin, o.Item LIMIT 1);
    SET SOComplete = DoNext IS NULL;
    IF SOComplete THEN
        SET DoNext = 'All items on this order have been scanned.';
    END IF;
END //

-- The next item to pick from one warehouse and bin; none: Item '' and Quantity 0.
CREATE PROCEDURE WS_BCSOSuggestNextItem(IN SOID INT, IN WarehouseID INT, IN BinID INT, OUT Quantity INT, OUT Item VARCHAR(255))
BEGIN
    SET Quantity = 0, Item = '';
    SELECT LEAST(o.Outstanding, CAST(odb.Quantity - odb.Canceled - odb.Shipped - od.BackOrdered AS SIGNED)), o.Item
    INTO Quantity, Item
    FROM SOOrderDetails od
    INNER JOIN SOOrderDetailBins odb ON od.SOID = odb.SOID AND od.DetailID = odb.DetailID
    INNER JOIN WS_BCSOOutstanding o ON od.SOID = o.SOID AND od.ItemID = o.ItemID
    WHERE od.SOID = SOID AND odb.WarehouseID = WarehouseID AND IFNULL(odb.BinID, 0) = IFNULL(BinID, 0) AND o.Outstanding > 0
      AND odb.Quantity - odb.Canceled - odb.Shipped - od.BackOrdered > 0
    ORDER BY o.Item LIMIT 1;
END //

-- Saves a scan of an item on the order. ResultID 1: saved, GoBack 0 and DoNext the next pick;
-- -1: the item is not on the order, -2: more than is left to scan; both with GoBack 1 (scan the
-- item again) and DoNext saying why.
CREATE PROCEDURE WS_BCSOSaveScan(IN SOID INT, IN WarehouseID INT, IN BinID INT, IN Item VARCHAR(64), IN Quantity INT,
                                 IN SerialNumber VARCHAR(64), OUT ResultID INT, OUT GoBack INT, OUT DoNext VARCHAR(1024))
BEGIN
    DECLARE vItemID INT;
    DECLARE vLeft INT;
    DECLARE vComplete TINYINT(1);
    SELECT o.ItemID, o.Outstanding INTO vItemID, vLeft FROM WS_BCSOOutstanding o WHERE o.SOID = SOID AND o.Item = Item;
    IF vItemID IS NULL THEN
        SET ResultID = -1, GoBack = 1, DoNext = CONCAT('Item ', IFNULL(Item, ''), ' is not on this order.');
    ELSEIF Quantity > vLeft THEN
        SET ResultID = -2, GoBack = 1, DoNext = CONCAT('Only ', GREATEST(vLeft, 0), ' of ', Item, ' left to scan.');
    ELSE
        INSERT INTO SOQOrderDetails (SOID, ItemID, WarehouseID, BinID, Quantity, SerialNumber)
        VALUES (SOID, vItemID, WarehouseID, BinID, Quantity, SerialNumber);
        CALL WS_BCSOSuggestNext(SOID, vComplete, DoNext);
        SET ResultID = 1, GoBack = 0;
    END IF;
END //
DELIMITER ;
