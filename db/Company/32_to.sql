-- Transfer orders and the handheld's transfers: the orders and their lines, the scan queue
-- (ICQTransfers with the bins picked from and put into; AdHocID 1 marks a user's transfer
-- outside any order), the posted transfers, and the procedures behind WS_BCTO.

ALTER TABLE ICBins ADD COLUMN IF NOT EXISTS Description VARCHAR(128) NULL;

CREATE TABLE ICTransferOrders (
    TOID INT NOT NULL PRIMARY KEY,
    TONumber VARCHAR(32) NOT NULL,
    Date DATETIME NULL,
    Description VARCHAR(255) NULL
);

-- A line moves Quantity of an item from SourceWarehouseID to WarehouseID (BinID: its default
-- bin there); what is left is Quantity less Canceled, Picketed and Transfered.
CREATE TABLE ICTransferOrderDetails (
    TODetailID INT AUTO_INCREMENT PRIMARY KEY,
    TOID INT NOT NULL,
    ItemID INT NOT NULL,
    SourceWarehouseID INT NOT NULL,
    WarehouseID INT NOT NULL,
    BinID INT NULL,
    Quantity DECIMAL(19,4) NOT NULL DEFAULT 0,
    Canceled DECIMAL(19,4) NOT NULL DEFAULT 0,
    Picketed DECIMAL(19,4) NOT NULL DEFAULT 0,
    Transfered DECIMAL(19,4) NOT NULL DEFAULT 0
);

CREATE TABLE ICQTransfers (
    QTransferID INT AUTO_INCREMENT PRIMARY KEY,
    TOID INT NULL,
    AdHocID INT NOT NULL DEFAULT 0,
    UserID VARCHAR(50) NULL
);

CREATE TABLE ICQTransferSources (
    ICQTransferSourceID INT AUTO_INCREMENT PRIMARY KEY,
    QTransferID INT NOT NULL,
    ItemID INT NOT NULL,
    WarehouseID INT NOT NULL,
    BinID INT NOT NULL,
    SerialNumber VARCHAR(64) NOT NULL DEFAULT '',
    Quantity INT NOT NULL
);

CREATE TABLE ICQTransferDestinations (
    ICQTransferDestinationID INT AUTO_INCREMENT PRIMARY KEY,
    QTransferID INT NOT NULL,
    ItemID INT NOT NULL,
    WarehouseID INT NOT NULL,
    BinID INT NOT NULL,
    SerialNumber VARCHAR(64) NOT NULL DEFAULT '',
    Quantity INT NOT NULL
);

-- Posted transfers, of an order (TOID) or ad hoc.
CREATE TABLE ICTransfers (
    TransferID INT AUTO_INCREMENT PRIMARY KEY,
    TOID INT NULL,
    Description VARCHAR(255) NULL,
    UserID VARCHAR(50) NULL,
    TransferDate DATETIME NOT NULL
);

DELIMITER //

-- Pick mode: the first item (by order line) with quantity left to pick from a source warehouse,
-- with the bin there holding most of it. Put-away mode: ItemID -2 when nothing picked is left
-- to put away, -1 with the warehouse and bin when every open line goes to the same one, else
-- the first item picked and not put away with its line's destination.
CREATE PROCEDURE WS_BCTOSuggestNext(IN TOID INT, IN PickMode TINYINT(1), IN WarehouseID INT)
BEGIN
    IF PickMode THEN
        SELECT CAST(o.Remaining - IFNULL(p.Qty, 0) AS INT) AS QtyRemaining, i.ItemID, i.Item,
               IFNULL(i.Description, '') AS ItemDesc, w.Warehouse, IFNULL(w.Description, '') AS WarehouseDesc,
               IFNULL(b.Bin, '') AS Bin, IFNULL(b.Description, '') AS BinDesc
        FROM (SELECT d.ItemID, d.SourceWarehouseID, MIN(d.TODetailID) AS FirstLine,
                     SUM(d.Quantity - d.Canceled - d.Picketed - d.Transfered) AS Remaining
              FROM ICTransferOrderDetails d
              WHERE d.TOID = TOID AND (IFNULL(WarehouseID, 0) = 0 OR d.SourceWarehouseID = WarehouseID)
              GROUP BY d.ItemID, d.SourceWarehouseID) o
        LEFT JOIN (SELECT s.ItemID, s.WarehouseID, SUM(s.Quantity) AS Qty
                   FROM ICQTransferSources s INNER JOIN ICQTransfers q ON s.QTransferID = q.QTransferID
                   WHERE q.TOID = TOID GROUP BY s.ItemID, s.WarehouseID) p
               ON p.ItemID = o.ItemID AND p.WarehouseID = o.SourceWarehouseID
        INNER JOIN ICItems i ON i.ItemID = o.ItemID
        INNER JOIN ICWarehouses w ON w.WarehouseID = o.SourceWarehouseID
        LEFT JOIN ICBins b ON b.BinID = (SELECT v.BinID FROM ICInventory v
                                         WHERE v.ItemID = o.ItemID AND v.WarehouseID = o.SourceWarehouseID AND v.Quantity > 0
                                         GROUP BY v.BinID ORDER BY SUM(v.Quantity) DESC LIMIT 1)
        WHERE o.Remaining - IFNULL(p.Qty, 0) > 0
        ORDER BY o.FirstLine
        LIMIT 1;
    ELSEIF NOT EXISTS (SELECT 1 FROM (SELECT s.ItemID, s.Quantity FROM ICQTransferSources s
                                      INNER JOIN ICQTransfers q ON s.QTransferID = q.QTransferID WHERE q.TOID = TOID
                                      UNION ALL
                                      SELECT t.ItemID, -t.Quantity FROM ICQTransferDestinations t
                                      INNER JOIN ICQTransfers q ON t.QTransferID = q.QTransferID WHERE q.TOID = TOID) m
                       GROUP BY m.ItemID HAVING SUM(m.Quantity) > 0) THEN
        SELECT -2 AS ItemID;
    ELSEIF (SELECT COUNT(DISTINCT d.WarehouseID, IFNULL(d.BinID, 0)) = 1 AND MIN(IFNULL(d.BinID, 0)) > 0
            FROM ICTransferOrderDetails d
            WHERE d.TOID = TOID AND d.Quantity - d.Canceled - d.Picketed - d.Transfered > 0
              AND (IFNULL(WarehouseID, 0) = 0 OR d.WarehouseID = WarehouseID)) THEN
        SELECT -1 AS ItemID, w.WarehouseID, w.Warehouse, IFNULL(w.Description, '') AS WarehouseDesc,
               b.BinID, b.Bin, IFNULL(b.Description, '') AS BinDesc
        FROM ICTransferOrderDetails d
        INNER JOIN ICWarehouses w ON w.WarehouseID = d.WarehouseID
        INNER JOIN ICBins b ON b.BinID = d.BinID
        WHERE d.TOID = TOID AND d.Quantity - d.Canceled - d.Picketed - d.Transfered > 0
          AND (IFNULL(WarehouseID, 0) = 0 OR d.WarehouseID = WarehouseID)
        LIMIT 1;
    ELSE
        SELECT i.ItemID, i.Item, IFNULL(i.Description, '') AS ItemDesc, CAST(m.Qty AS INT) AS SuggestedQty,
               w.Warehouse, IFNULL(w.Description, '') AS WarehouseDesc, IFNULL(b.Bin, '') AS Bin,
               IFNULL(b.Description, '') AS BinDesc
        FROM (SELECT x.ItemID, SUM(x.Quantity) AS Qty
              FROM (SELECT s.ItemID, s.Quantity FROM ICQTransferSources s
                    INNER JOIN ICQTransfers q ON s.QTransferID = q.QTransferID WHERE q.TOID = TOID
                    UNION ALL
                    SELECT t.ItemID, -t.Quantity FROM ICQTransferDestinations t
                    INNER JOIN ICQTransfers q ON t.QTransferID = q.QTransferID WHERE q.TOID = TOID) x
              GROUP BY x.ItemID HAVING SUM(x.Quantity) > 0) m
        INNER JOIN ICTransferOrderDetails d ON d.TODetailID = (
            SELECT MIN(f.TODetailID) FROM ICTransferOrderDetails f
            WHERE f.TOID = TOID AND f.ItemID = m.ItemID AND (IFNULL(WarehouseID, 0) = 0 OR f.WarehouseID = WarehouseID))
        INNER JOIN ICItems i ON i.ItemID = m.ItemID
        INNER JOIN ICWarehouses w ON w.WarehouseID = d.WarehouseID
        LEFT JOIN ICBins b ON b.BinID = d.BinID
        ORDER BY d.TODetailID
        LIMIT 1;
    END IF;
END //

-- A pick (PickMode) or put-away scan added to a queue; NewID is the scan's ID.
CREATE PROCEDURE WS_BCTOAddScan(IN vQ INT, IN PickMode TINYINT(1), IN vItemID INT, IN WarehouseID INT, IN BinID INT,
                                IN SerialNumber VARCHAR(64), IN Quantity INT, OUT NewID INT)
BEGIN
    IF PickMode THEN
        INSERT INTO ICQTransferSources (QTransferID, ItemID, WarehouseID, BinID, SerialNumber, Quantity)
        VALUES (vQ, vItemID, WarehouseID, BinID, IFNULL(SerialNumber, ''), Quantity);
    ELSE
        INSERT INTO ICQTransferDestinations (QTransferID, ItemID, WarehouseID, BinID, SerialNumber, Quantity)
        VALUES (vQ, vItemID, WarehouseID, BinID, IFNULL(SerialNumber, ''), Quantity);
    END IF;
    SET NewID = LAST_INSERT_ID();
END //

-- ResultID: the new scan's ID, or -1 when the item is not on the order, -3 when the quantity
-- is more than is left to pick (or, putting away, more than was picked and not put away).
-- GoBack 1 when the item is then fully picked (put away); DoNext tells the handheld.
CREATE PROCEDURE WS_BCTOSaveScan(IN TOID INT, IN PickMode TINYINT(1), IN WarehouseID INT, IN BinID INT,
                                 IN Item VARCHAR(64), IN Quantity INT, IN SerialNumber VARCHAR(64),
                                 OUT ResultID INT, OUT GoBack INT, OUT DoNext VARCHAR(1024))
BEGIN
    DECLARE vItemID INT;
    DECLARE vQ INT;
    DECLARE vOpen INT;
    DECLARE vPicked INT;
    DECLARE vPut INT;
    DECLARE vLeft INT;
    SET GoBack = 0;
    SET vItemID = (SELECT i.ItemID FROM ICItems i WHERE i.Item = Item LIMIT 1);
    SET vOpen = (SELECT CAST(SUM(d.Quantity - d.Canceled - d.Picketed - d.Transfered) AS INT)
                 FROM ICTransferOrderDetails d WHERE d.TOID = TOID AND d.ItemID = vItemID);
    SET vQ = (SELECT q.QTransferID FROM ICQTransfers q WHERE q.TOID = TOID AND q.AdHocID = 0 LIMIT 1);
    SET vPicked = (SELECT IFNULL(SUM(s.Quantity), 0) FROM ICQTransferSources s WHERE s.QTransferID = vQ AND s.ItemID = vItemID);
    SET vPut = (SELECT IFNULL(SUM(t.Quantity), 0) FROM ICQTransferDestinations t WHERE t.QTransferID = vQ AND t.ItemID = vItemID);
    SET vLeft = IF(PickMode, vOpen - vPicked, vPicked - vPut);
    IF vOpen IS NULL THEN
        SET ResultID = -1;
        SET DoNext = CONCAT('Item ', IFNULL(Item, ''), ' is not on this transfer order.');
    ELSEIF Quantity > vLeft THEN
        SET ResultID = -3;
        SET DoNext = CONCAT('Only ', vLeft, IF(PickMode, ' left to pick', ' picked and not put away'), ' for item ', Item, '.');
    ELSE
        IF vQ IS NULL THEN
            INSERT INTO ICQTransfers (TOID, AdHocID) VALUES (TOID, 0);
            SET vQ = LAST_INSERT_ID();
        END IF;
        CALL WS_BCTOAddScan(vQ, PickMode, vItemID, WarehouseID, BinID, SerialNumber, Quantity, ResultID);
        IF Quantity = vLeft THEN
            SET GoBack = 1;
            SET DoNext = CONCAT('Item ', Item, IF(PickMode, ' is picked.', ' is put away.'));
        ELSE
            SET DoNext = CONCAT(vLeft - Quantity, IF(PickMode, ' left to pick', ' left to put away'), ' for item ', Item, '.');
        END IF;
    END IF;
END //

-- ResultID: the new scan's ID, or -1 for an unknown item, -2 for a bin not in the warehouse,
-- -3 for putting away more than the user picked of the item.
CREATE PROCEDURE WS_BCTOAdHocSaveScan(IN UserID VARCHAR(50), IN PickMode TINYINT(1), IN WarehouseID INT, IN BinID INT,
                                      IN Item VARCHAR(64), IN Quantity INT, IN SerialNumber VARCHAR(64), OUT ResultID INT)
BEGIN
    DECLARE vItemID INT;
    DECLARE vQ INT;
    SET vItemID = (SELECT i.ItemID FROM ICItems i WHERE i.Item = Item LIMIT 1);
    SET vQ = (SELECT q.QTransferID FROM ICQTransfers q WHERE q.AdHocID = 1 AND q.UserID = UserID LIMIT 1);
    IF vItemID IS NULL THEN
        SET ResultID = -1;
    ELSEIF NOT EXISTS (SELECT 1 FROM ICBins b WHERE b.BinID = BinID AND b.WarehouseID = WarehouseID) THEN
        SET ResultID = -2;
    ELSEIF NOT PickMode AND Quantity > (SELECT IFNULL(SUM(s.Quantity), 0) FROM ICQTransferSources s WHERE s.QTransferID = vQ AND s.ItemID = vItemID)
                                       - (SELECT IFNULL(SUM(t.Quantity), 0) FROM ICQTransferDestinations t WHERE t.QTransferID = vQ AND t.ItemID = vItemID) THEN
        SET ResultID = -3;
    ELSE
        IF vQ IS NULL THEN
            INSERT INTO ICQTransfers (AdHocID, UserID) VALUES (1, UserID);
            SET vQ = LAST_INSERT_ID();
        END IF;
        CALL WS_BCTOAddScan(vQ, PickMode, vItemID, WarehouseID, BinID, SerialNumber, Quantity, ResultID);
    END IF;
END //

CREATE PROCEDURE WS_BCTOClearScan(IN TOQID INT, IN PickMode TINYINT(1), OUT Result VARCHAR(255))
BEGIN
    IF PickMode THEN
        DELETE FROM ICQTransferSources WHERE ICQTransferSourceID = TOQID;
    ELSE
        DELETE FROM ICQTransferDestinations WHERE ICQTransferDestinationID = TOQID;
    END IF;
    SET Result = IF(ROW_COUNT() > 0, 'Scan cleared.', 'The scan was not found.');
END //

CREATE PROCEDURE WS_BCTOClearAllAdHocScans(IN UserID VARCHAR(50))
BEGIN
    DELETE s FROM ICQTransferSources s INNER JOIN ICQTransfers q ON s.QTransferID = q.QTransferID
    WHERE q.AdHocID = 1 AND q.UserID = UserID;
    DELETE t FROM ICQTransferDestinations t INNER JOIN ICQTransfers q ON t.QTransferID = q.QTransferID
    WHERE q.AdHocID = 1 AND q.UserID = UserID;
    DELETE q FROM ICQTransfers q WHERE q.AdHocID = 1 AND q.UserID = UserID;
END //

-- Moves a queue's stock: out of the bins picked from, into the bins put into (one ICInventory
-- row per item, bin and serial number), then empties the queue.
CREATE PROCEDURE WS_BCTOPostQueue(IN vQ INT)
BEGIN
    INSERT INTO ICInventory (ItemID, WarehouseID, BinID, SerialNumber, Quantity)
    SELECT DISTINCT m.ItemID, m.WarehouseID, m.BinID, NULLIF(m.SerialNumber, ''), 0
    FROM (SELECT s.ItemID, s.WarehouseID, s.BinID, s.SerialNumber FROM ICQTransferSources s WHERE s.QTransferID = vQ
          UNION SELECT t.ItemID, t.WarehouseID, t.BinID, t.SerialNumber FROM ICQTransferDestinations t WHERE t.QTransferID = vQ) m
    WHERE NOT EXISTS (SELECT 1 FROM ICInventory v WHERE v.ItemID = m.ItemID AND v.WarehouseID = m.WarehouseID
                      AND v.BinID = m.BinID AND IFNULL(v.SerialNumber, '') = m.SerialNumber);
    UPDATE ICInventory v
    INNER JOIN (SELECT m.ItemID, m.WarehouseID, m.BinID, m.SerialNumber, SUM(m.Quantity) AS Qty
                FROM (SELECT s.ItemID, s.WarehouseID, s.BinID, s.SerialNumber, -s.Quantity AS Quantity
                      FROM ICQTransferSources s WHERE s.QTransferID = vQ
                      UNION ALL
                      SELECT t.ItemID, t.WarehouseID, t.BinID, t.SerialNumber, t.Quantity
                      FROM ICQTransferDestinations t WHERE t.QTransferID = vQ) m
                GROUP BY m.ItemID, m.WarehouseID, m.BinID, m.SerialNumber) n
        ON v.ItemID = n.ItemID AND v.WarehouseID = n.WarehouseID AND v.BinID = n.BinID AND IFNULL(v.SerialNumber, '') = n.SerialNumber
    SET v.Quantity = v.Quantity + n.Qty;
    DELETE FROM ICQTransferSources WHERE QTransferID = vQ;
    DELETE FROM ICQTransferDestinations WHERE QTransferID = vQ;
    DELETE FROM ICQTransfers WHERE QTransferID = vQ;
END //

-- Posts an order's scans (WS_BCTO has checked them): what was put away counts as transferred on
-- the item's open lines, first line first; the stock moves and the transfer is recorded.
CREATE PROCEDURE WS_BCTOPost(IN TOID INT, IN UserID VARCHAR(50))
BEGIN
    DECLARE vQ INT;
    SET vQ = (SELECT q.QTransferID FROM ICQTransfers q WHERE q.TOID = TOID AND q.AdHocID = 0 LIMIT 1);
    UPDATE ICTransferOrderDetails d
    INNER JOIN (SELECT o.TODetailID, LEAST(o.Remaining, GREATEST(p.Qty - o.Ahead, 0)) AS Moved
                FROM (SELECT x.TODetailID, x.ItemID, x.Quantity - x.Canceled - x.Picketed - x.Transfered AS Remaining,
                             SUM(x.Quantity - x.Canceled - x.Picketed - x.Transfered) OVER (PARTITION BY x.ItemID ORDER BY x.TODetailID)
                             - (x.Quantity - x.Canceled - x.Picketed - x.Transfered) AS Ahead
                      FROM ICTransferOrderDetails x
                      WHERE x.TOID = TOID AND x.Quantity - x.Canceled - x.Picketed - x.Transfered > 0) o
                INNER JOIN (SELECT t.ItemID, SUM(t.Quantity) AS Qty FROM ICQTransferDestinations t
                            WHERE t.QTransferID = vQ GROUP BY t.ItemID) p ON p.ItemID = o.ItemID) m
        ON m.TODetailID = d.TODetailID
    SET d.Transfered = d.Transfered + m.Moved;
    CALL WS_BCTOPostQueue(vQ);
    INSERT INTO ICTransfers (TOID, Description, UserID, TransferDate)
    SELECT t.TOID, t.Description, UserID, NOW() FROM ICTransferOrders t WHERE t.TOID = TOID;
END //

-- Posts the user's ad-hoc scans. ResultID: the posted transfer's ID, 0 when nothing was picked,
-- -1 when what was put away of an item differs from what was picked.
CREATE PROCEDURE WS_BCTOAdHocPost(IN UserID VARCHAR(50), IN Description VARCHAR(255), OUT ResultID INT)
BEGIN
    DECLARE vQ INT;
    SET vQ = (SELECT q.QTransferID FROM ICQTransfers q WHERE q.AdHocID = 1 AND q.UserID = UserID LIMIT 1);
    IF NOT EXISTS (SELECT 1 FROM ICQTransferSources s WHERE s.QTransferID = vQ) THEN
        SET ResultID = 0;
    ELSEIF EXISTS (SELECT 1 FROM (SELECT s.ItemID, s.Quantity FROM ICQTransferSources s WHERE s.QTransferID = vQ
                                  UNION ALL
                                  SELECT t.ItemID, -t.Quantity FROM ICQTransferDestinations t WHERE t.QTransferID = vQ) m
                   GROUP BY m.ItemID HAVING SUM(m.Quantity) <> 0) THEN
        SET ResultID = -1;
    ELSE
        CALL WS_BCTOPostQueue(vQ);
        INSERT INTO ICTransfers (TOID, Description, UserID, TransferDate) VALUES (NULL, Description, UserID, NOW());
        SET ResultID = LAST_INSERT_ID();
    END IF;
END //

DELIMITER ;
