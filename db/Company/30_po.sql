-- Purchase order receiving (public API): purchase orders and their lines, the quantities and
-- serial numbers scanned for a PO before it is posted (POQReceiptDetails), and the receipts a
-- posting saves (DG.EA.BL.CoPOReceipt). Receipt numbers come from Co_GetCounter.

-- Scanned codes may be an item's barcode as well as its item code.
ALTER TABLE ICItems ADD COLUMN IF NOT EXISTS Barcode VARCHAR(64) NULL;

-- StatusID 2 and 3: closed and canceled; BaseTypeID 1: a purchase order.
CREATE TABLE POOrders (
    POID INT NOT NULL PRIMARY KEY,
    PONumber VARCHAR(32) NOT NULL,
    BaseTypeID INT NOT NULL DEFAULT 1,
    StatusID INT NOT NULL DEFAULT 1,
    VendorID INT NOT NULL,
    JobID INT NULL,
    BranchID INT NOT NULL,
    [Date] DATETIME NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT ''
);

-- A kit line (its item's MfgType 'SK') is received through its component lines, which name it
-- in ParentDetailID.
CREATE TABLE POOrderDetails (
    DetailID INT NOT NULL PRIMARY KEY,
    POID INT NOT NULL,
    ParentDetailID INT NULL,
    ItemID INT NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Remarks VARCHAR(255) NOT NULL DEFAULT '',
    Notes TEXT NOT NULL DEFAULT '',
    Quantity INT NOT NULL,
    Canceled INT NOT NULL DEFAULT 0,
    Received INT NOT NULL DEFAULT 0,
    WarehouseID INT NULL,
    BinID INT NULL
);

-- Scans waiting to be posted: a quantity of an item, or one serial number of a serialized item.
CREATE TABLE POQReceiptDetails (
    POQID INT AUTO_INCREMENT PRIMARY KEY,
    POID INT NOT NULL,
    ItemID INT NOT NULL,
    Quantity INT NOT NULL,
    SerialNumber VARCHAR(64) NULL
);

CREATE TABLE POReceipts (
    ReceiptID INT AUTO_INCREMENT PRIMARY KEY,
    ReceiptNumber VARCHAR(32) NOT NULL,
    POID INT NOT NULL,
    DocumentTypeID INT NOT NULL,
    TranTypeID INT NOT NULL,
    VendorID INT NULL,
    JobID INT NULL,
    BranchID INT NULL,
    [Date] DATETIME NOT NULL,
    DatePeriod INT NOT NULL,
    Period INT NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Remarks TEXT NULL,
    CreatorID VARCHAR(50) NULL,
    CreateDate DATETIME NULL,
    UpdatorID VARCHAR(50) NULL,
    LastUpdate DATETIME NULL
);

CREATE TABLE POReceiptDetails (
    ReceiptDetailID INT AUTO_INCREMENT PRIMARY KEY,
    ReceiptID INT NOT NULL,
    PODetailID INT NOT NULL,
    ItemID INT NOT NULL,
    WarehouseID INT NULL,
    BinID INT NULL,
    Quantity INT NOT NULL,
    SerialNumber VARCHAR(64) NULL
);

DELIMITER //
-- Saves one scan of a PO: the item by ItemID, else the item (not a kit) on the PO's lines whose
-- code or barcode is Item. One result set; every row carries ResultID and ResultMsg with an
-- item: ResultID 1 saved (the row is the scan); refused: -1 the item is not on the PO, -2 more
-- than remains to be received, -3 a serialized item needs a serial number, -4 that serial
-- number is already scanned, -5 the code matches several of the PO's items (a row for each).
-- WasParsed: the item was found from the scanned code, not given by ID. A serialized item is
-- scanned one unit per serial number.
CREATE PROCEDURE WS_POSaveReceiptDetail(IN POID INT, IN ItemID INT, IN Item VARCHAR(64), IN Quantity INT,
                                        IN SerialNumber VARCHAR(64))
BEGIN
    DECLARE vItemID INT DEFAULT NULL;
    DECLARE vSerialized TINYINT DEFAULT 0;
    DECLARE vQty INT DEFAULT IFNULL(Quantity, 0);
    DECLARE vSerial VARCHAR(64) DEFAULT IFNULL(SerialNumber, '');
    DECLARE vMatches INT DEFAULT 0;
    DECLARE vRemaining INT DEFAULT 0;
    DECLARE vResultID INT;
    DECLARE vResultMsg VARCHAR(255) DEFAULT '';

    CREATE TEMPORARY TABLE IF NOT EXISTS POScanItems (ItemID INT NOT NULL PRIMARY KEY);
    DELETE FROM POScanItems;
    INSERT INTO POScanItems (ItemID)
        SELECT DISTINCT i.ItemID FROM POOrderDetails d INNER JOIN ICItems i ON d.ItemID = i.ItemID AND i.MfgType <> 'SK'
        WHERE d.POID = POID AND (i.ItemID = ItemID OR (IFNULL(ItemID, 0) <= 0 AND (i.Item = Item OR i.Barcode = Item)));
    SET vMatches = (SELECT COUNT(*) FROM POScanItems);

    IF vMatches = 0 THEN
        SET vResultID = -1;
        SET vResultMsg = CONCAT('Item ', IFNULL(Item, ''), ' is not on this purchase order.');
    ELSEIF vMatches > 1 THEN
        SET vResultID = -5;
        SET vResultMsg = CONCAT('More than one item of this purchase order matches ', Item, '.');
    ELSE
        SELECT s.ItemID, i.Serialized INTO vItemID, vSerialized FROM POScanItems s INNER JOIN ICItems i ON s.ItemID = i.ItemID;
        IF vSerialized = 1 THEN
            SET vQty = 1;
        END IF;
        SET vRemaining = (SELECT IFNULL(SUM(d.Quantity - d.Canceled - d.Received), 0) FROM POOrderDetails d
                          WHERE d.POID = POID AND d.ItemID = vItemID)
                       - (SELECT IFNULL(SUM(q.Quantity), 0) FROM POQReceiptDetails q WHERE q.POID = POID AND q.ItemID = vItemID);
        IF vSerialized = 1 AND vSerial = '' THEN
            SET vResultID = -3;
            SET vResultMsg = 'This item is serialized: scan its serial number.';
        ELSEIF vSerialized = 1 AND EXISTS (SELECT 1 FROM POQReceiptDetails q
                                           WHERE q.POID = POID AND q.ItemID = vItemID AND q.SerialNumber = vSerial) THEN
            SET vResultID = -4;
            SET vResultMsg = CONCAT('Serial number ', vSerial, ' has already been scanned.');
        ELSEIF vQty > vRemaining THEN
            SET vResultID = -2;
            SET vResultMsg = CONCAT('Only ', GREATEST(vRemaining, 0), ' remain to be received.');
        ELSE
            SET vResultID = 1;
            INSERT INTO POQReceiptDetails (POID, ItemID, Quantity, SerialNumber)
                VALUES (POID, vItemID, vQty, IF(vSerialized = 1, vSerial, NULL));
        END IF;
    END IF;

    SELECT vResultID AS ResultID, vResultMsg AS ResultMsg, i.ItemID, i.Item, IFNULL(i.Description, '') AS Description,
           vSerial AS SerialNumber, CAST(IFNULL(ItemID, 0) <= 0 AS INT) AS WasParsed, vQty AS Quantity
    FROM POScanItems s INNER JOIN ICItems i ON s.ItemID = i.ItemID
    UNION ALL
    SELECT vResultID, vResultMsg, 0, IFNULL(Item, ''), '', vSerial, 0, vQty FROM DUAL WHERE vMatches = 0
    ORDER BY 4;
    DROP TEMPORARY TABLE POScanItems;
END //
DELIMITER ;
