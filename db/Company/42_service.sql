-- Customer portal, service: the equipment pages (lists, the mix, one piece with its primary
-- note), QR code labels, equipment move orders and meter entry. Parameters shadow columns of the
-- same name, so columns are written with their table's alias.

-- The master customer under the name the QR labels' query reads it by.
ALTER TABLE ARCustomers ADD COLUMN IF NOT EXISTS LocationID INT AS (MasterCustomerID) VIRTUAL;
-- The company's own customer: its equipment are the company's assets, which keep primary notes.
ALTER TABLE ARCustomers ADD COLUMN IF NOT EXISTS IsCompanyCustomer TINYINT(1) NOT NULL DEFAULT 0;

-- ItemID: the model (ICItems); LocationName: where at its location the equipment stands;
-- MeterReadInterval: months from one meter reading to the next one due.
ALTER TABLE SCEquipments ADD COLUMN IF NOT EXISTS ItemID INT NULL;
ALTER TABLE SCEquipments ADD COLUMN IF NOT EXISTS LocationName VARCHAR(128) NULL;
ALTER TABLE SCEquipments ADD COLUMN IF NOT EXISTS ContactID INT NULL;
ALTER TABLE SCEquipments ADD COLUMN IF NOT EXISTS MeterReadInterval INT NOT NULL DEFAULT 1;

ALTER TABLE SCEquipmentMoveOrders ADD COLUMN IF NOT EXISTS ToLocationID INT NULL;
ALTER TABLE SCEquipmentMoveOrders ADD COLUMN IF NOT EXISTS ContactID INT NULL;
ALTER TABLE SCEquipmentMoveOrders ADD COLUMN IF NOT EXISTS RequestorName VARCHAR(130) NULL;
ALTER TABLE SCEquipmentMoveOrders ADD COLUMN IF NOT EXISTS Remarks TEXT NULL;

-- A call is made on a piece of equipment or, without one, on an item.
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS ItemID INT NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS Description VARCHAR(255) NULL;

-- Notes on equipment; one of an equipment's notes may be its primary note.
CREATE TABLE SCEquipmentNotes (
    NoteID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EquipmentID INT NOT NULL,
    Note TEXT NULL,
    IsPrimary TINYINT(1) NOT NULL DEFAULT 0,
    CreatorID VARCHAR(32) NULL,
    CreateDate DATETIME NULL,
    UpdatorID VARCHAR(32) NULL,
    LastUpdate DATETIME NULL,
    KEY IX_SCEquipmentNotes_Equipment (EquipmentID)
);

-- An equipment's meters. A virtual meter reads the sum of the equipment's other meters. The
-- display wraps to 0 at RolloverValue (0: never); MaxDailyUsage (0: no check) bounds the usage a
-- day the sanity check lets through. Last*: the last valid reading.
CREATE TABLE MTMeters (
    MeterID INT NOT NULL PRIMARY KEY,
    EquipmentID INT NOT NULL,
    MeterType VARCHAR(64) NOT NULL,
    IsVirtual TINYINT(1) NOT NULL DEFAULT 0,
    RolloverValue DECIMAL(19,4) NOT NULL DEFAULT 0,
    MaxDailyUsage DECIMAL(19,4) NOT NULL DEFAULT 0,
    LastDisplay DECIMAL(19,6) NULL,
    LastActual DECIMAL(19,6) NULL,
    LastReadingDate DATETIME NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    KEY IX_MTMeters_Equipment (EquipmentID)
);

-- The readings of an equipment's meters taken together; MeterSourceID 3 entered on the web, 9
-- entered on the web and to be reviewed.
CREATE TABLE MTMeterReadingGroups (
    MeterReadingGroupID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EquipmentID INT NOT NULL,
    MeterSourceID INT NOT NULL,
    ReadingDate DATETIME NOT NULL,
    OverrideBillingDate DATETIME NULL,
    ReferenceID INT NULL,
    Reference VARCHAR(64) NULL,
    SubReference VARCHAR(64) NULL,
    TransactionTypeID INT NULL,
    IsValid TINYINT(1) NOT NULL DEFAULT 1,
    UsedByWarranty TINYINT(1) NOT NULL DEFAULT 0,
    UpdatorID VARCHAR(32) NULL,
    LastUpdate DATETIME NULL,
    KEY IX_MTMeterReadingGroups_Equipment (EquipmentID)
);

-- Actual: the meter's running total (NULL for a reading that does not stand).
CREATE TABLE MTMeterReadings (
    MeterReadingID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    MeterReadingGroupID INT NOT NULL,
    MeterID INT NOT NULL,
    Display DECIMAL(19,6) NOT NULL,
    Actual DECIMAL(19,6) NULL,
    Credits INT NULL,
    Remarks VARCHAR(255) NULL,
    IsValidForBilling TINYINT(1) NOT NULL DEFAULT 1,
    IsEstimate TINYINT(1) NOT NULL DEFAULT 0,
    IsRollOver TINYINT(1) NOT NULL DEFAULT 0,
    IsValid TINYINT(1) NOT NULL DEFAULT 1,
    UpdatorID VARCHAR(32) NULL,
    LastUpdate DATETIME NULL,
    KEY IX_MTMeterReadings_Group (MeterReadingGroupID),
    KEY IX_MTMeterReadings_Meter (MeterID)
);

-- The e-Agent's meter requests: the access code of the link it sends opens the customer's meter
-- entry as the contact.
CREATE TABLE WebMeterRequests (
    AccessCode VARCHAR(64) NOT NULL PRIMARY KEY,
    CustomerID INT NOT NULL,
    ContactID INT NOT NULL,
    Created DATETIME NULL
);

-- Equipment as the portal shows it: its model, its contact, and where it is (CalcLocationID: its
-- location, else its customer); MasterCustomerID is its customer's master.
CREATE VIEW vWebEquipment AS
SELECT e.EquipmentID, COALESCE(e.ItemID, 0) AS ItemID, e.CustomerID, COALESCE(e.LocationID, e.CustomerID) AS CalcLocationID,
    e.EquipmentNumber, COALESCE(e.SerialNumber, '') AS SerialNumber, COALESCE(i.Item, '') AS Model, COALESCE(i.Description, '') AS Description,
    l.CustomerNumber, l.CustomerName, COALESCE(e.LocationName, '') AS LocationName, COALESCE(l.Address, '') AS Address,
    COALESCE(l.City, '') AS City, COALESCE(l.State, '') AS State, COALESCE(l.Zip, '') AS Zip,
    COALESCE(NULLIF(k.PrefFullName, ''), CONCAT(k.FirstName, ' ', k.LastName), '') AS Contact, COALESCE(k.Email, '') AS Email,
    COALESCE(k.Phone1, '') AS ContactPhone, e.IsMetered, e.ContractID IS NOT NULL AS OnContract, e.NextMeterReadDate,
    COALESCE(n.Note, '') AS PrimaryNote, e.Active, c.MasterCustomerID
FROM SCEquipments e
    JOIN ARCustomers c ON c.CustomerID = e.CustomerID
    JOIN ARCustomers l ON l.CustomerID = COALESCE(e.LocationID, e.CustomerID)
    LEFT JOIN ICItems i ON i.ItemID = e.ItemID
    LEFT JOIN CMContacts k ON k.ContactID = e.ContactID
    LEFT JOIN SCEquipmentNotes n ON n.EquipmentID = e.EquipmentID AND n.IsPrimary = 1;

-- The items of the customers' service calls made without a piece of equipment, as rows of the
-- same form (EquipmentID 0).
CREATE VIEW vWebServiceItems AS
SELECT DISTINCT 0 AS EquipmentID, i.ItemID, c.CustomerID, c.CustomerID AS CalcLocationID, '' AS EquipmentNumber, '' AS SerialNumber,
    i.Item AS Model, COALESCE(i.Description, '') AS Description, c.CustomerNumber, c.CustomerName, '' AS LocationName,
    COALESCE(c.Address, '') AS Address, COALESCE(c.City, '') AS City, COALESCE(c.State, '') AS State, COALESCE(c.Zip, '') AS Zip,
    '' AS Contact, '' AS Email, '' AS ContactPhone, 0 AS IsMetered, 0 AS OnContract, CAST(NULL AS DATETIME) AS NextMeterReadDate, '' AS PrimaryNote,
    1 AS Active, c.MasterCustomerID
FROM SCServiceCalls s
    JOIN ICItems i ON i.ItemID = s.ItemID
    JOIN ARCustomers c ON c.CustomerID = s.CustomerID
WHERE COALESCE(s.EquipmentID, 0) = 0;

DELIMITER //

-- The customer's equipment (with MasterID, that of all the master's locations) by list mode: 0 all,
-- 1 on contract, 2 off contract, 3 search, 4 the mix, which adds equipment no longer active. The
-- search text matches the number, serial number, model, description or location; IncludeItems
-- adds the items of vWebServiceItems.
CREATE PROCEDURE Web_CustomerEquipment(IN CustomerID INT, IN MasterID INT, IN Mode INT, IN SearchText VARCHAR(255), IN IncludeItems TINYINT(1))
BEGIN
    DECLARE vLike VARCHAR(257) DEFAULT CONCAT('%', COALESCE(SearchText, ''), '%');
    SELECT v.* FROM (SELECT * FROM vWebEquipment UNION ALL SELECT * FROM vWebServiceItems WHERE IncludeItems = 1) v
    WHERE (v.CustomerID = CustomerID OR (COALESCE(MasterID, 0) > 0 AND v.MasterCustomerID = MasterID))
        AND (v.Active = 1 OR Mode = 4)
        AND (Mode NOT IN (1, 2) OR v.OnContract = (Mode = 1))
        AND (v.EquipmentNumber LIKE vLike OR v.SerialNumber LIKE vLike OR v.Model LIKE vLike OR v.Description LIKE vLike OR v.LocationName LIKE vLike)
    ORDER BY v.EquipmentNumber, v.Model;
END //

-- An equipment's meter readings, the latest first: all with GetFullHistory, else the ten latest.
CREATE PROCEDURE einfo_Service_GetMeterHistory(IN EquipmentID INT, IN GetFullHistory TINYINT(1))
BEGIN
    DECLARE vTop INT DEFAULT CASE WHEN GetFullHistory = 1 THEN 2147483647 ELSE 10 END;
    SELECT r.MeterID, m.MeterType, g.ReadingDate, r.Display, r.Actual, r.IsRollOver
    FROM MTMeterReadings r
        JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID
        JOIN MTMeters m ON m.MeterID = r.MeterID
    WHERE g.EquipmentID = EquipmentID
    ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC
    LIMIT vTop;
END //

-- An equipment's service calls, the latest first: all with GetFullHistory, else the ten latest.
CREATE PROCEDURE einfo_Service_GetServiceHistory(IN EquipmentID INT, IN GetFullHistory TINYINT(1))
BEGIN
    DECLARE vTop INT DEFAULT CASE WHEN GetFullHistory = 1 THEN 2147483647 ELSE 10 END;
    SELECT s.CallID, s.CallNumber, s.Status, s.CallOpenDate, s.CallCloseDate, COALESCE(s.Description, '') AS Description
    FROM SCServiceCalls s
    WHERE s.EquipmentID = EquipmentID
    ORDER BY s.CallOpenDate DESC, s.CallID DESC
    LIMIT vTop;
END //

-- Sets the primary note of the equipment of the number.
CREATE PROCEDURE einfo_AssetMngmt_SetPrimaryNote(IN equipmentNumber VARCHAR(32), IN primaryNote TEXT, IN creatorId VARCHAR(32), IN updatorId VARCHAR(32))
BEGIN
    DECLARE vEquipmentID INT;
    SELECT e.EquipmentID INTO vEquipmentID FROM SCEquipments e WHERE e.EquipmentNumber = equipmentNumber LIMIT 1;
    IF EXISTS (SELECT 1 FROM SCEquipmentNotes n WHERE n.EquipmentID = vEquipmentID AND n.IsPrimary = 1) THEN
        UPDATE SCEquipmentNotes n SET n.Note = primaryNote, n.UpdatorID = updatorId, n.LastUpdate = NOW()
        WHERE n.EquipmentID = vEquipmentID AND n.IsPrimary = 1;
    ELSEIF vEquipmentID IS NOT NULL THEN
        INSERT INTO SCEquipmentNotes (EquipmentID, Note, IsPrimary, CreatorID, CreateDate, UpdatorID, LastUpdate)
        VALUES (vEquipmentID, primaryNote, 1, creatorId, NOW(), updatorId, NOW());
    END IF;
END //

-- The customer's equipment move orders, the latest first: the open ones, or all with ShowAllOrders.
CREATE PROCEDURE einfo_AssetMngmt_GetEquipmentMove(IN CustomerID INT, IN ShowAllOrders TINYINT(1))
BEGIN
    SELECT m.MoveOrderID, m.EquipmentID, e.EquipmentNumber, m.RequestDate, m.Status, m.ToLocationID, COALESCE(l.CustomerName, '') AS ToLocation,
        COALESCE(m.RequestorName, '') AS RequestorName, COALESCE(m.Remarks, '') AS Remarks
    FROM SCEquipmentMoveOrders m
        JOIN SCEquipments e ON e.EquipmentID = m.EquipmentID
        LEFT JOIN ARCustomers l ON l.CustomerID = m.ToLocationID
    WHERE m.CustomerID = CustomerID AND (ShowAllOrders = 1 OR m.Status = 'O')
    ORDER BY m.RequestDate DESC, m.MoveOrderID DESC;
END //

CREATE PROCEDURE MT_MeterReadingGroups_Insert(OUT vi_MeterReadingGroupID INT, IN vi_EquipmentID INT, IN vi_MeterSourceID INT, IN vd_ReadingDate DATETIME,
    IN vd_OverrideBillingDate DATETIME, IN vi_ReferenceID INT, IN vs_Reference VARCHAR(64), IN vs_SubReference VARCHAR(64), IN vi_TransactionTypeID INT,
    IN vb_IsValid TINYINT(1), IN vb_UsedByWarranty TINYINT(1), IN vs_UpdatorID VARCHAR(32))
BEGIN
    INSERT INTO MTMeterReadingGroups (EquipmentID, MeterSourceID, ReadingDate, OverrideBillingDate, ReferenceID, Reference, SubReference,
        TransactionTypeID, IsValid, UsedByWarranty, UpdatorID, LastUpdate)
    VALUES (vi_EquipmentID, vi_MeterSourceID, vd_ReadingDate, vd_OverrideBillingDate, vi_ReferenceID, vs_Reference, vs_SubReference,
        vi_TransactionTypeID, COALESCE(vb_IsValid, 1), COALESCE(vb_UsedByWarranty, 0), vs_UpdatorID, NOW());
    SET vi_MeterReadingGroupID = LAST_INSERT_ID();
END //

-- A reading of the group. With PostToMTMeters, a valid one becomes its meter's last reading.
-- Estimates, overrides, resets and the contract meters are not kept here.
CREATE PROCEDURE MT_MeterReadings_Insert(OUT vi_MeterReadingID INT, IN vi_MeterReadingGroupID INT, IN vi_MeterID INT, IN vd_Display DECIMAL(19,6),
    IN vd_Actual DECIMAL(19,6), IN vd_Credits INT, IN vs_Remarks VARCHAR(255), IN vb_IsValidForBilling TINYINT(1), IN vb_IsEstimate TINYINT(1),
    IN vb_IsOverEstimate TINYINT(1), IN vi_OverriddenID INT, IN vb_WasReset TINYINT(1), IN vb_ResetValue INT, IN vb_IsRollOver TINYINT(1),
    IN vb_IsValid TINYINT(1), IN vs_UpdatorID VARCHAR(32), IN vb_PostGeneral TINYINT(1), IN vb_PostToMTMeters TINYINT(1),
    IN vb_PostToSCContractDetailMeters TINYINT(1))
BEGIN
    INSERT INTO MTMeterReadings (MeterReadingGroupID, MeterID, Display, Actual, Credits, Remarks, IsValidForBilling, IsEstimate, IsRollOver, IsValid,
        UpdatorID, LastUpdate)
    VALUES (vi_MeterReadingGroupID, vi_MeterID, vd_Display, vd_Actual, vd_Credits, vs_Remarks, COALESCE(vb_IsValidForBilling, 1),
        COALESCE(vb_IsEstimate, 0), COALESCE(vb_IsRollOver, 0), COALESCE(vb_IsValid, 1), vs_UpdatorID, NOW());
    SET vi_MeterReadingID = LAST_INSERT_ID();
    IF vb_PostToMTMeters = 1 AND COALESCE(vb_IsValid, 1) = 1 THEN
        UPDATE MTMeters m JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = vi_MeterReadingGroupID
        SET m.LastDisplay = vd_Display, m.LastActual = vd_Actual, m.LastReadingDate = g.ReadingDate
        WHERE m.MeterID = vi_MeterID;
    END IF;
END //

-- Posts the group to its equipment: the next meter reading falls due MeterReadInterval months on.
CREATE PROCEDURE MT_MeterReadingGroup_PostToEquipmentHistory(IN vi_EquipmentID INT, IN vi_MeterReadingGroupID INT, IN vd_Date DATETIME,
    IN vs_UserID VARCHAR(32), IN vi_Mode INT)
BEGIN
    UPDATE SCEquipments e SET e.NextMeterReadDate = DATE_ADD(vd_Date, INTERVAL e.MeterReadInterval MONTH)
    WHERE e.EquipmentID = vi_EquipmentID;
END //

-- Adds to the group the readings of its equipment's virtual meters: the sums of the group's
-- readings of the other meters, valid when they all are.
CREATE PROCEDURE MT_CalculateVirtuals(IN vi_MeterReadingGroupID INT, OUT ri_VirtualSeverity INT, OUT rb_VirtualIsValid TINYINT(1),
    OUT rb_VirtualWithinSanityCheck TINYINT(1), OUT ri_VirtualSeverityType INT)
BEGIN
    DECLARE vDisplay, vActual DECIMAL(19,6);
    DECLARE vValid TINYINT(1);
    SELECT SUM(r.Display), SUM(r.Actual), MIN(r.IsValid) INTO vDisplay, vActual, vValid
    FROM MTMeterReadings r JOIN MTMeters m ON m.MeterID = r.MeterID AND m.IsVirtual = 0
    WHERE r.MeterReadingGroupID = vi_MeterReadingGroupID;
    SET vValid = COALESCE(vValid, 1);
    INSERT INTO MTMeterReadings (MeterReadingGroupID, MeterID, Display, Actual, IsValidForBilling, IsValid, UpdatorID, LastUpdate)
    SELECT vi_MeterReadingGroupID, m.MeterID, COALESCE(vDisplay, 0), CASE WHEN vValid = 1 THEN vActual END, vValid, vValid, g.UpdatorID, NOW()
    FROM MTMeterReadingGroups g JOIN MTMeters m ON m.EquipmentID = g.EquipmentID AND m.IsVirtual = 1 AND m.Active = 1
    WHERE g.MeterReadingGroupID = vi_MeterReadingGroupID;
    IF vValid = 1 THEN
        UPDATE MTMeters m JOIN MTMeterReadingGroups g ON g.EquipmentID = m.EquipmentID
        SET m.LastDisplay = COALESCE(vDisplay, 0), m.LastActual = vActual, m.LastReadingDate = g.ReadingDate
        WHERE g.MeterReadingGroupID = vi_MeterReadingGroupID AND m.IsVirtual = 1 AND m.Active = 1;
    END IF;
    SET ri_VirtualSeverity = 0, rb_VirtualIsValid = vValid, rb_VirtualWithinSanityCheck = 1, ri_VirtualSeverityType = 1 - vValid;
END //

DELIMITER ;
