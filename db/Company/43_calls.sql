-- Customer portal, service calls: the service call lists and search, one call with its problems,
-- repairs, labor and materials, calls added and edited on the web and from the mobile pages, and
-- the messages on a call. Parameters shadow columns of the same name, so columns are written with
-- their table's alias.

-- LocationID: the customer (location) where the call is made, NULL: its customer; CallEstDate is
-- shown to the customer when ShowEstDate is 1; the caller as the caller gave it; the user fields
-- with the labels they were entered under.
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS LocationID INT NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS CallTypeID INT NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS CallEstDate DATETIME NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS ShowEstDate INT NOT NULL DEFAULT 0;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS CallerContactID INT NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS CallerName VARCHAR(128) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS CallerPhone VARCHAR(32) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS CallerEmail VARCHAR(255) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS PONumber VARCHAR(64) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS Remarks VARCHAR(255) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS UserField1Label VARCHAR(64) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS UserField1Value VARCHAR(255) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS UserField2Label VARCHAR(64) NULL;
ALTER TABLE SCServiceCalls ADD COLUMN IF NOT EXISTS UserField2Value VARCHAR(255) NULL;

-- The file attached to a message, kept in the NotificationAttachmentPath folder.
ALTER TABLE WebNotifications ADD COLUMN IF NOT EXISTS Attachment VARCHAR(255) NULL;

CREATE TABLE SCCallTypes (
    CallTypeID INT NOT NULL PRIMARY KEY,
    CallType VARCHAR(32) NOT NULL
);

-- The problems found on a call and the repairs made, by code.
CREATE TABLE SCProblemCodes (
    ProblemCodeID INT NOT NULL PRIMARY KEY,
    ProblemCode VARCHAR(32) NOT NULL,
    Description VARCHAR(255) NULL
);
CREATE TABLE SCServiceCallProblems (
    CallID INT NOT NULL,
    ProblemCodeID INT NOT NULL,
    PRIMARY KEY (CallID, ProblemCodeID)
);
CREATE TABLE SCRepairCodes (
    RepairCodeID INT NOT NULL PRIMARY KEY,
    RepairCode VARCHAR(32) NOT NULL,
    Description VARCHAR(255) NULL
);
CREATE TABLE SCServiceCallRepairs (
    CallID INT NOT NULL,
    RepairCodeID INT NOT NULL,
    PRIMARY KEY (CallID, RepairCodeID)
);

-- The technicians' visits on a call, and the items used.
CREATE TABLE SCServiceCallLabor (
    LaborID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CallID INT NOT NULL,
    ArrivalDate DATETIME NULL,
    Technician VARCHAR(128) NULL,
    Activity VARCHAR(128) NULL,
    Remarks TEXT NULL,
    KEY IX_SCServiceCallLabor_Call (CallID)
);
CREATE TABLE SCServiceCallMaterials (
    MaterialID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CallID INT NOT NULL,
    ItemID INT NOT NULL,
    Quantity DECIMAL(19,4) NOT NULL DEFAULT 0,
    Description VARCHAR(255) NULL,
    KEY IX_SCServiceCallMaterials_Call (CallID)
);

-- Service calls as the portal shows them: the location's address, the equipment (Model: its
-- item, NULL when it has none) or the item (Item) the call is on, and the caller as one text
-- ("name -- phone -- e-mail"); MasterCustomerID is the customer's master.
CREATE VIEW vWebServiceCalls AS
SELECT s.CallID, s.CallNumber, s.CustomerID, c.MasterCustomerID, COALESCE(s.LocationID, s.CustomerID) AS LocationID, s.EquipmentID, s.ItemID,
    COALESCE(e.EquipmentNumber, '') AS EquipmentNumber, si.Item, ei.Item AS Model, COALESCE(ei.Description, si.Description, '') AS ItemDescription,
    COALESCE(e.SerialNumber, '') AS SerialNumber, s.Status, COALESCE(t.CallType, '') AS CallType, COALESCE(s.Description, '') AS Description,
    s.CallOpenDate, s.CallCloseDate, s.ShowEstDate, s.CallEstDate, s.CallerContactID, s.CallerName, s.CallerPhone, s.CallerEmail,
    CONCAT_WS(' -- ', NULLIF(s.CallerName, ''), NULLIF(s.CallerPhone, ''), NULLIF(s.CallerEmail, '')) AS Caller, s.PONumber, s.Remarks,
    l.CustomerNumber, l.CustomerName, l.Address, l.City, l.State, l.Zip, l.Country,
    s.UserField1Label, s.UserField1Value, s.UserField2Label, s.UserField2Value
FROM SCServiceCalls s
    JOIN ARCustomers c ON c.CustomerID = s.CustomerID
    JOIN ARCustomers l ON l.CustomerID = COALESCE(s.LocationID, s.CustomerID)
    LEFT JOIN SCEquipments e ON e.EquipmentID = s.EquipmentID
    LEFT JOIN ICItems ei ON ei.ItemID = e.ItemID
    LEFT JOIN ICItems si ON si.ItemID = s.ItemID
    LEFT JOIN SCCallTypes t ON t.CallTypeID = s.CallTypeID;

DELIMITER //

-- A page of the customer's service calls (with IsMasterMode, also its locations'), the latest
-- first, then their count (TotalCount): the calls of the statuses of StatusFilter ('P','S',… as the
-- lists build it) whose number, equipment, item, serial number, model, description, caller or PO
-- number is like SearchText (written '%text%' with its quotes; '': all).
CREATE PROCEDURE Web_CustomerServiceDetail_Paging(IN CustomerID INT, IN IsMasterMode TINYINT(1), IN StatusFilter VARCHAR(64), IN SearchText VARCHAR(255),
    IN CurPage INT, IN PageSize INT)
BEGIN
    DECLARE vLike VARCHAR(255) DEFAULT TRIM(BOTH '''' FROM COALESCE(SearchText, ''));
    DECLARE vOffset INT DEFAULT (CurPage - 1) * PageSize;
    DECLARE vTotal INT;
    DROP TEMPORARY TABLE IF EXISTS tmpCalls;
    CREATE TEMPORARY TABLE tmpCalls AS
    SELECT v.* FROM vWebServiceCalls v
    WHERE (v.CustomerID = CustomerID OR (IsMasterMode = 1 AND v.MasterCustomerID = CustomerID))
        AND FIND_IN_SET(CONCAT('''', v.Status, ''''), StatusFilter) > 0
        AND (vLike = '' OR v.CallNumber LIKE vLike OR v.EquipmentNumber LIKE vLike OR v.Item LIKE vLike OR v.SerialNumber LIKE vLike
            OR v.Model LIKE vLike OR v.Description LIKE vLike OR v.Caller LIKE vLike OR v.PONumber LIKE vLike);
    SELECT COUNT(*) INTO vTotal FROM tmpCalls;
    SELECT * FROM tmpCalls ORDER BY CallOpenDate DESC, CallID DESC LIMIT vOffset, PageSize;
    SELECT vTotal AS TotalCount;
    DROP TEMPORARY TABLE tmpCalls;
END //

-- All of them (the search of the service calls).
CREATE PROCEDURE Web_CustomerServiceDetail(IN CustomerID INT, IN IsMasterMode TINYINT(1), IN StatusFilter VARCHAR(64), IN SearchText VARCHAR(255))
BEGIN
    CALL Web_CustomerServiceDetail_Paging(CustomerID, IsMasterMode, StatusFilter, SearchText, 1, 2147483647);
END //

DELIMITER ;
