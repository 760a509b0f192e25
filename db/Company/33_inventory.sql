-- Physical inventory: lists of stock to count in a branch, their lines (item, warehouse, bin and
-- serial number) with the counts posted against them; items' units, vendors and manufacturer's
-- numbers, by which an item is also found.

ALTER TABLE GLBranches ADD COLUMN IF NOT EXISTS BranchName VARCHAR(128) NULL;
ALTER TABLE ICItems ADD COLUMN IF NOT EXISTS BarCode VARCHAR(64) NULL;
ALTER TABLE ICItems ADD COLUMN IF NOT EXISTS UMID INT NULL;

CREATE TABLE IF NOT EXISTS ICUnits (
    ID INT NOT NULL PRIMARY KEY,
    TextID VARCHAR(16) NOT NULL
);

-- Preferred marks the vendor whose manufacturer's number is shown with the item.
CREATE TABLE IF NOT EXISTS ICItemVendors (
    ItemID INT NOT NULL,
    VendorID INT NOT NULL,
    MfgNumber VARCHAR(64) NULL,
    Preferred TINYINT(1) NOT NULL DEFAULT 0,
    PRIMARY KEY (ItemID, VendorID)
);

-- Further manufacturer's (interchange) numbers of an item.
CREATE TABLE IF NOT EXISTS ICItemVendorMfgNumbers (
    ItemID INT NOT NULL,
    MfgNumber VARCHAR(64) NOT NULL,
    PRIMARY KEY (ItemID, MfgNumber)
);

CREATE TABLE IF NOT EXISTS ICAdjustmentCodes (
    AdjustmentCodeID INT NOT NULL PRIMARY KEY,
    AdjustmentCode VARCHAR(32) NOT NULL
);

CREATE TABLE ICPhysicalInventoryListStatuses (
    StatusID INT NOT NULL PRIMARY KEY,
    Status VARCHAR(32) NOT NULL
);
INSERT INTO ICPhysicalInventoryListStatuses (StatusID, Status) VALUES (1, 'Open'), (2, 'Posted');

CREATE TABLE ICPhysicalInventoryLists (
    PhysicalInventoryListID INT NOT NULL PRIMARY KEY,
    PhysicalInventoryNo VARCHAR(32) NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    BranchID INT NOT NULL,
    StatusID INT NOT NULL DEFAULT 1,
    AdjustmentCodeID INT NOT NULL,
    CreateDate DATETIME NOT NULL
);

-- One line to count; serialized items have one line per serial number, other items ''.
CREATE TABLE ICPhysicalInventoryListDetails (
    PhysicalInventoryListDetailID INT AUTO_INCREMENT PRIMARY KEY,
    PhysicalInventoryListID INT NOT NULL,
    ItemID INT NOT NULL,
    WarehouseID INT NOT NULL,
    BinID INT NOT NULL,
    SerialNumber VARCHAR(64) NOT NULL DEFAULT '',
    QuantityCounted DECIMAL(19,4) NULL,
    CountedBy VARCHAR(50) NULL,
    CountDate DATETIME NULL
);

DELIMITER //
-- The lines of one list, or only one item's lines when Item is not empty.
CREATE PROCEDURE IC_GetPhysicalInventory(IN PhysicalInventoryListID INT, IN Item VARCHAR(64))
BEGIN
    SELECT w.Warehouse AS WarehouseNumber, b.Bin AS BinNumber, i.Item, i.Serialized, d.SerialNumber, u.TextID AS UnitTextID
    FROM ICPhysicalInventoryListDetails d
    INNER JOIN ICItems i ON i.ItemID = d.ItemID
    INNER JOIN ICUnits u ON u.ID = i.UMID
    INNER JOIN ICWarehouses w ON w.WarehouseID = d.WarehouseID
    INNER JOIN ICBins b ON b.BinID = d.BinID
    WHERE d.PhysicalInventoryListID = PhysicalInventoryListID AND (IFNULL(Item, '') = '' OR i.Item = Item)
    ORDER BY w.Warehouse, b.Bin, i.Item, d.SerialNumber;
END //

-- Saves the quantity counted on a line of an open list, adding the line when the item (or serial
-- number) was found where the list has none; an unknown list, item, warehouse or bin is an error.
CREATE PROCEDURE WS_ICPhysicalInventoryListDetail_Save(IN vs_PhysicalInventoryNo VARCHAR(32), IN vs_Item VARCHAR(64),
    IN vs_Warehouse VARCHAR(32), IN vs_Bin VARCHAR(32), IN vs_User VARCHAR(50), IN vd_QuantityCounted DECIMAL(19,4),
    IN vs_SerialNumber VARCHAR(64), OUT rb_Successful TINYINT(1), OUT rs_ErrorMsg VARCHAR(255))
BEGIN
    DECLARE vListID, vItemID, vWarehouseID, vBinID INT;
    SET vListID = (SELECT p.PhysicalInventoryListID FROM ICPhysicalInventoryLists p
                   INNER JOIN ICPhysicalInventoryListStatuses s ON s.StatusID = p.StatusID
                   WHERE p.PhysicalInventoryNo = vs_PhysicalInventoryNo AND s.Status = 'Open');
    SET vItemID = (SELECT ItemID FROM ICItems WHERE Item = vs_Item);
    SET vWarehouseID = (SELECT WarehouseID FROM ICWarehouses WHERE Warehouse = vs_Warehouse);
    SET vBinID = (SELECT BinID FROM ICBins WHERE Bin = vs_Bin AND WarehouseID = vWarehouseID);
    SET rb_Successful = 0;
    IF vListID IS NULL THEN
        SET rs_ErrorMsg = CONCAT('Physical inventory list ', vs_PhysicalInventoryNo, ' is not open.');
    ELSEIF vItemID IS NULL THEN
        SET rs_ErrorMsg = CONCAT('Item ', vs_Item, ' not found.');
    ELSEIF vWarehouseID IS NULL THEN
        SET rs_ErrorMsg = CONCAT('Warehouse ', vs_Warehouse, ' not found.');
    ELSEIF vBinID IS NULL THEN
        SET rs_ErrorMsg = CONCAT('Bin ', vs_Bin, ' not found in warehouse ', vs_Warehouse, '.');
    END IF;
    IF rs_ErrorMsg IS NOT NULL THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = rs_ErrorMsg;
    END IF;

    UPDATE ICPhysicalInventoryListDetails SET QuantityCounted = vd_QuantityCounted, CountedBy = vs_User, CountDate = NOW()
    WHERE PhysicalInventoryListID = vListID AND ItemID = vItemID AND WarehouseID = vWarehouseID AND BinID = vBinID
      AND SerialNumber = IFNULL(vs_SerialNumber, '');
    IF ROW_COUNT() = 0 THEN
        INSERT INTO ICPhysicalInventoryListDetails (PhysicalInventoryListID, ItemID, WarehouseID, BinID, SerialNumber,
            QuantityCounted, CountedBy, CountDate)
        VALUES (vListID, vItemID, vWarehouseID, vBinID, IFNULL(vs_SerialNumber, ''), vd_QuantityCounted, vs_User, NOW());
    END IF;
    SET rb_Successful = 1;
    SET rs_ErrorMsg = '';
END //

-- Items with this number, bar code or manufacturer's number, by item number.
CREATE PROCEDURE WS_SCResolvePartNumber(IN TechnicianID INT, IN PartNumber VARCHAR(64))
BEGIN
    SELECT DISTINCT i.ItemID, i.Item
    FROM ICItems i
    LEFT JOIN ICItemVendors iv ON iv.ItemID = i.ItemID
    LEFT JOIN ICItemVendorMfgNumbers ivh ON ivh.ItemID = i.ItemID
    WHERE i.Item = PartNumber OR i.BarCode = PartNumber OR iv.MfgNumber = PartNumber OR ivh.MfgNumber = PartNumber
    ORDER BY i.Item;
END //
DELIMITER ;
