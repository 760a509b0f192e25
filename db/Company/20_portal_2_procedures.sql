-- Customer portal procedures. Parameters shadow columns of the same name, so columns are
-- always written with their table's alias. Counts go through INT variables (and computed IDs
-- and rights through INT columns of temporary tables) so that they come back as INT.
DELIMITER //

-- The next ID for the table's column: past both the last one handed out and the table's MAX.
CREATE PROCEDURE IF NOT EXISTS Co_GetCounter(IN vs_TableName VARCHAR(128), IN vs_ColumnName VARCHAR(128), OUT ri_Counter INT)
BEGIN
    SET @sql = CONCAT('SELECT COALESCE(MAX(', vs_ColumnName, '), 0) INTO @maxID FROM ', vs_TableName);
    PREPARE stmt FROM @sql;
    EXECUTE stmt;
    DEALLOCATE PREPARE stmt;
    INSERT INTO CoCounters (TableName, ColumnName, Counter) VALUES (vs_TableName, vs_ColumnName, @maxID + 1)
        ON DUPLICATE KEY UPDATE Counter = GREATEST(Counter, @maxID) + 1;
    SELECT k.Counter INTO ri_Counter FROM CoCounters k WHERE k.TableName = vs_TableName AND k.ColumnName = vs_ColumnName;
END //

-- A currency; NULL or 0: the home currency.
CREATE PROCEDURE einfo_Profile_GetCurrencyData(IN CurrencyID INT)
BEGIN
    SELECT c.CurrencyID, c.Currency, c.Symbol, c.ExchangeRate, c.MinorUnits
    FROM Currencies c
    WHERE (COALESCE(CurrencyID, 0) = 0 AND c.IsHomeCurrency = 1) OR c.CurrencyID = CurrencyID;
END //

-- The session customer's profile (the sign-in contact's dashboard heading).
CREATE PROCEDURE einfo_Profile_Info(IN CustomerID INT, IN ContactID INT)
BEGIN
    SELECT c.CustomerNumber, c.CustomerName, COALESCE(c.Address, '') AS Address, COALESCE(c.City, '') AS City,
        COALESCE(c.State, '') AS State, COALESCE(c.Zip, '') AS Zip, COALESCE(c.Country, '') AS Country,
        c.WebCustomLink, c.WebCustomLinkDisplayName
    FROM ARCustomers c
    WHERE c.CustomerID = CustomerID;
END //

-- The contact's locations; a master customer also gives a row for all its locations, with the
-- negative CustomerID.
CREATE PROCEDURE einfo_Contact_Location_List(IN ContactID INT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmpLocations;
    CREATE TEMPORARY TABLE tmpLocations (CustomerID INT, CustomerName VARCHAR(128), Display VARCHAR(512), CustomerNumber VARCHAR(32), WebFeatures INT);
    INSERT INTO tmpLocations
    SELECT c.CustomerID, c.CustomerName, CONCAT(c.CustomerName, ' - ', COALESCE(c.Address, ''), ', ', COALESCE(c.City, ''), ', ', COALESCE(c.State, '')),
        c.CustomerNumber, cc.WebFeatures
    FROM ARCustomerContact cc JOIN ARCustomers c ON c.CustomerID = cc.CustomerID
    WHERE cc.ContactID = ContactID AND c.Active = 1;
    INSERT INTO tmpLocations
    SELECT -c.CustomerID, c.CustomerName, CONCAT(c.CustomerName, ' - all locations'), c.CustomerNumber, cc.WebFeatures
    FROM ARCustomerContact cc JOIN ARCustomers c ON c.CustomerID = cc.CustomerID
    WHERE cc.ContactID = ContactID AND c.Active = 1
        AND EXISTS (SELECT 1 FROM ARCustomers l WHERE l.MasterCustomerID = c.CustomerID);
    SELECT t.CustomerID, t.CustomerName, t.Display, t.CustomerNumber, t.WebFeatures FROM tmpLocations t ORDER BY t.CustomerName, t.CustomerID;
    DROP TEMPORARY TABLE tmpLocations;
END //

-- Equipment at the contact's locations, found by the location (SearchMode 1: name, number,
-- address, city or zip), the serial number (2) or the equipment number (3), with the
-- contact's rights at the location.
CREATE PROCEDURE einfo_Service_FindLocation(IN ContactID INT, IN SearchMode INT, IN SearchText VARCHAR(255))
BEGIN
    DECLARE vLike VARCHAR(257) DEFAULT CONCAT('%', COALESCE(SearchText, ''), '%');
    DROP TEMPORARY TABLE IF EXISTS tmpFound;
    CREATE TEMPORARY TABLE tmpFound (WebFeatures INT, CustomerID INT, CustomerName VARCHAR(128), Display VARCHAR(512), CustomerNumber VARCHAR(32),
        EquipmentID INT, EquipLocation INT, EquipmentNumber VARCHAR(32), IsMetered TINYINT(1));
    INSERT INTO tmpFound
    SELECT cc.WebFeatures & COALESCE(cf.Features, 0), c.CustomerID, c.CustomerName,
        CONCAT(c.CustomerName, ' - ', COALESCE(c.Address, ''), ', ', COALESCE(c.City, ''), ', ', COALESCE(c.State, '')),
        c.CustomerNumber, e.EquipmentID, e.LocationID, e.EquipmentNumber, e.IsMetered
    FROM ARCustomerContact cc
        JOIN ARCustomers c ON c.CustomerID = cc.CustomerID
        LEFT JOIN WebARCustomerFeatures cf ON cf.CustomerID = c.CustomerID
        JOIN SCEquipments e ON e.CustomerID = c.CustomerID AND e.Active = 1
    WHERE cc.ContactID = ContactID AND c.Active = 1
        AND ((SearchMode = 1 AND (c.CustomerName LIKE vLike OR c.CustomerNumber LIKE vLike OR c.Address LIKE vLike OR c.City LIKE vLike OR c.Zip LIKE vLike))
            OR (SearchMode = 2 AND e.SerialNumber LIKE vLike)
            OR (SearchMode = 3 AND e.EquipmentNumber LIKE vLike));
    SELECT * FROM tmpFound f ORDER BY f.CustomerName, f.EquipmentNumber;
    DROP TEMPORARY TABLE tmpFound;
END //

CREATE PROCEDURE einfo_Service_FindLocationByLocationElements(IN ContactID INT, IN Location VARCHAR(255))
BEGIN
    CALL einfo_Service_FindLocation(ContactID, 1, Location);
END //

CREATE PROCEDURE einfo_Service_FindLocationBySerialNumber(IN ContactID INT, IN SerialNumber VARCHAR(255))
BEGIN
    CALL einfo_Service_FindLocation(ContactID, 2, SerialNumber);
END //

CREATE PROCEDURE einfo_Service_FindLocationByEquipmentNumber(IN ContactID INT, IN EquipNumber VARCHAR(255))
BEGIN
    CALL einfo_Service_FindLocation(ContactID, 3, EquipNumber);
END //

-- Dashboard: the account card.
CREATE PROCEDURE Web_CustomerAcctSummary(IN CustomerID INT)
BEGIN
    DECLARE vBalance DECIMAL(19,4);
    DECLARE vInvoices30, vInvoiceHistory INT;
    SELECT COALESCE(SUM(i.Balance), 0), SUM(CASE WHEN i.InvoiceDate >= DATE_SUB(NOW(), INTERVAL 30 DAY) THEN 1 ELSE 0 END), COUNT(*)
    INTO vBalance, vInvoices30, vInvoiceHistory
    FROM ARInvoices i WHERE i.CustomerID = CustomerID;
    SELECT c.CurrencyID, vBalance AS CurrentBalance, c.CreditLimit, c.OnHold AS AccountStat,
        COALESCE(vInvoices30, 0) AS Invoices30, vInvoiceHistory AS InvoiceHistory
    FROM ARCustomers c WHERE c.CustomerID = CustomerID;
END //

-- Whether the customer has an invoice with a balance that no payment is scheduled for.
CREATE PROCEDURE Web_ARUnscheduledInvoiceExists(IN CustomerID INT, OUT `Exists` TINYINT(1))
BEGIN
    SET `Exists` = EXISTS (SELECT 1 FROM ARInvoices i WHERE i.CustomerID = CustomerID AND i.Balance > 0
        AND NOT EXISTS (SELECT 1 FROM WebPaymentInvoices pi WHERE pi.InvoiceID = i.InvoiceID));
END //

-- Dashboard: the meters card (Mode 1); metered equipment of the customer or, with MasterID, of
-- all the master's locations, and those due for a reading. The meter pages: Mode 2 lists that
-- equipment (vWebEquipment, 42_service.sql) by number or serial number, one row per meter read
-- (not virtual), Mode 3 only the equipment due.
CREATE PROCEDURE Web_GetMeterInfo(IN CustomerID INT, IN MasterID INT, IN Mode INT, IN SearchText VARCHAR(255))
BEGIN
    DECLARE vDue, vAll INT;
    DECLARE vLike VARCHAR(257) DEFAULT CONCAT('%', COALESCE(SearchText, ''), '%');
    IF Mode = 1 THEN
    SELECT SUM(CASE WHEN e.NextMeterReadDate <= NOW() THEN 1 ELSE 0 END), COUNT(*) INTO vDue, vAll
    FROM SCEquipments e JOIN ARCustomers c ON c.CustomerID = e.CustomerID
    WHERE e.Active = 1 AND e.IsMetered = 1
        AND (e.CustomerID = CustomerID OR (COALESCE(MasterID, 0) > 0 AND c.MasterCustomerID = MasterID));
    SELECT COALESCE(vDue, 0) AS MetersDue, vAll AS MetersAll;
    ELSE
        SELECT v.*, m.MeterID, m.MeterType, m.LastDisplay, m.LastReadingDate
        FROM vWebEquipment v JOIN MTMeters m ON m.EquipmentID = v.EquipmentID AND m.Active = 1 AND m.IsVirtual = 0
        WHERE v.Active = 1 AND v.IsMetered = 1 AND (Mode = 2 OR v.NextMeterReadDate <= NOW())
            AND (v.CustomerID = CustomerID OR (COALESCE(MasterID, 0) > 0 AND v.MasterCustomerID = MasterID))
            AND (v.EquipmentNumber LIKE vLike OR v.SerialNumber LIKE vLike)
        ORDER BY v.EquipmentNumber, v.EquipmentID, m.MeterID;
    END IF;
END //

-- Dashboard: the equipment card.
CREATE PROCEDURE Web_CustomerEquipmentSummary(IN CustomerID INT, IN MasterID INT)
BEGIN
    DECLARE vTotal, vOnContract, vOffContract INT;
    SELECT COUNT(*), COUNT(e.ContractID), COUNT(*) - COUNT(e.ContractID) INTO vTotal, vOnContract, vOffContract
    FROM SCEquipments e JOIN ARCustomers c ON c.CustomerID = e.CustomerID
    WHERE e.Active = 1 AND (e.CustomerID = CustomerID OR (COALESCE(MasterID, 0) > 0 AND c.MasterCustomerID = MasterID));
    SELECT vTotal AS Total, vOnContract AS OnContract, vOffContract AS OffContract;
END //

-- Dashboard: the sales orders card, over the orders of 31_so.sql (StatusID 2 and 3 closed): lines
-- still to ship (New, or Picked once scanned), shipped on orders of the last 30 days, back-ordered
-- and canceled; open orders, orders of the last 30 days and all orders. SOOrders has no order type
-- yet, so OrderTypes is not applied.
CREATE PROCEDURE Web_CustomerOrderSummary(IN CustomerID INT, IN OrderTypes VARCHAR(255), IN IsMasterMode TINYINT(1))
BEGIN
    DECLARE vNew, vPicked, vShipped, vBackordered, vCanceled, vNewOrders, vOrdersLast30, vOrdersHistory INT;
    DROP TEMPORARY TABLE IF EXISTS tmpOrders;
    CREATE TEMPORARY TABLE tmpOrders (SOID INT PRIMARY KEY, OrderDate DATETIME, IsOpen TINYINT(1));
    INSERT INTO tmpOrders
    SELECT o.SOID, o.Date, o.StatusID NOT IN (2, 3) FROM SOOrders o JOIN ARCustomers c ON c.CustomerID = o.CustomerID
    WHERE o.CustomerID = CustomerID OR (IsMasterMode = 1 AND c.MasterCustomerID = CustomerID);
    SELECT SUM(t.IsOpen = 1 AND d.Quantity - d.Canceled - d.Shipped - d.BackOrdered > 0 AND q.SOID IS NULL),
        SUM(t.IsOpen = 1 AND d.Quantity - d.Canceled - d.Shipped - d.BackOrdered > 0 AND q.SOID IS NOT NULL),
        SUM(d.Shipped > 0 AND t.OrderDate >= DATE_SUB(NOW(), INTERVAL 30 DAY)), SUM(t.IsOpen = 1 AND d.BackOrdered > 0), SUM(d.Canceled > 0)
    INTO vNew, vPicked, vShipped, vBackordered, vCanceled
    FROM tmpOrders t JOIN SOOrderDetails d ON d.SOID = t.SOID
        LEFT JOIN (SELECT DISTINCT s.SOID, s.ItemID FROM SOQOrderDetails s) q ON q.SOID = d.SOID AND q.ItemID = d.ItemID;
    SELECT SUM(t.IsOpen), SUM(t.OrderDate >= DATE_SUB(NOW(), INTERVAL 30 DAY)), COUNT(*)
    INTO vNewOrders, vOrdersLast30, vOrdersHistory
    FROM tmpOrders t;
    DROP TEMPORARY TABLE tmpOrders;
    SELECT COALESCE(vNew, 0) AS `New`, COALESCE(vPicked, 0) AS Picked, COALESCE(vShipped, 0) AS Shipped,
        COALESCE(vBackordered, 0) AS Backordered, COALESCE(vCanceled, 0) AS Canceled, COALESCE(vNewOrders, 0) AS NewOrders,
        COALESCE(vOrdersLast30, 0) AS OrdersLast30, vOrdersHistory AS OrdersHistory;
END //

-- Dashboard: the service calls card. On hold, cleared and invoiced calls count only where
-- shown; cleared, invoiced and the total need the service history right.
CREATE PROCEDURE Web_CustomerServiceSummary(IN CustomerID INT, IN IsMasterMode TINYINT(1), IN ShowOnHold TINYINT(1), IN ShowCleared TINYINT(1),
    IN ShowInvoiced TINYINT(1), IN EnableServiceHistory INT)
BEGIN
    DECLARE vPending, vScheduled, vDispatched, vOnHold, vCleared, vInvoiced, vTotal INT;
    SELECT SUM(s.Status = 'P'), SUM(s.Status = 'S'), SUM(s.Status = 'D'), SUM(s.Status = 'H'),
        SUM(s.Status IN ('C', 'CMP', 'OKB')), SUM(s.Status = 'I'), COUNT(*)
    INTO vPending, vScheduled, vDispatched, vOnHold, vCleared, vInvoiced, vTotal
    FROM SCServiceCalls s JOIN ARCustomers c ON c.CustomerID = s.CustomerID
    WHERE s.CustomerID = CustomerID OR (IsMasterMode = 1 AND c.MasterCustomerID = CustomerID);
    SELECT COALESCE(vPending, 0) AS Pending, COALESCE(vScheduled, 0) AS Scheduled, COALESCE(vDispatched, 0) AS Dispatched,
        CASE WHEN ShowOnHold = 1 THEN COALESCE(vOnHold, 0) ELSE 0 END AS OnHold,
        CASE WHEN ShowCleared = 1 AND EnableServiceHistory = 1 THEN COALESCE(vCleared, 0) ELSE 0 END AS Cleared,
        CASE WHEN ShowInvoiced = 1 AND EnableServiceHistory = 1 THEN COALESCE(vInvoiced, 0) ELSE 0 END AS Invoiced,
        CASE WHEN EnableServiceHistory = 1 THEN vTotal ELSE 0 END AS TotalCalls;
END //

-- Dashboard: open equipment move orders (all of them with ShowAllOrders).
CREATE PROCEDURE einfo_AssetMngmt_GetEquipmentMove_Count(IN CustomerID INT, IN ShowAllOrders TINYINT(1))
BEGIN
    DECLARE vRows INT;
    SELECT COUNT(*) INTO vRows FROM SCEquipmentMoveOrders m
    WHERE m.CustomerID = CustomerID AND (ShowAllOrders = 1 OR m.Status = 'O');
    SELECT vRows AS `Rows`;
END //

-- Dashboard: unread messages to the user on the customer's service calls of the listed
-- statuses (CallStatusIncludes reads like 'P','S','D').
CREATE PROCEDURE einfo_Notification_GetUnreadMsgCount(IN CustomerID INT, IN UserID INT, IN IsMasterMode TINYINT(1), IN CallStatusIncludes VARCHAR(255))
BEGIN
    DECLARE vUnread INT;
    SELECT COUNT(*) INTO vUnread
    FROM WebNotifications n JOIN SCServiceCalls s ON s.CallID = n.CallID JOIN ARCustomers c ON c.CustomerID = s.CustomerID
    WHERE n.ReadDate IS NULL AND (n.ContactID IS NULL OR n.ContactID = UserID)
        AND (s.CustomerID = CustomerID OR (IsMasterMode = 1 AND c.MasterCustomerID = CustomerID))
        AND FIND_IN_SET(CONCAT('''', s.Status, ''''), CallStatusIncludes) > 0;
    SELECT vUnread AS UnreadMessages;
END //

CREATE PROCEDURE einfo_Customer_PaymentMethodsCount(IN CustomerID INT)
BEGIN
    DECLARE vCount INT;
    SELECT COUNT(*) INTO vCount FROM ARCustomerPaymentMethods p WHERE p.CustomerID = CustomerID AND p.Active = 1;
    SELECT vCount AS `Count`;
END //

-- The contacts a contact manages: those linked to a customer where the manager has the User
-- Management right (128). ContactIdToVerify > 0 counts that contact only.
CREATE PROCEDURE einfo_Users_GetManageableContactsCount(IN ParentContactID INT, IN ContactIdToVerify INT)
BEGIN
    DECLARE vCount INT;
    SELECT COUNT(DISTINCT cc.ContactID) INTO vCount
    FROM ARCustomerContact m JOIN ARCustomerContact cc ON cc.CustomerID = m.CustomerID
    WHERE m.ContactID = ParentContactID AND (m.WebFeatures & 128) > 0 AND cc.ContactID <> ParentContactID
        AND (COALESCE(ContactIdToVerify, 0) = 0 OR cc.ContactID = ContactIdToVerify);
    SELECT vCount AS `Count`;
END //

CREATE PROCEDURE einfo_Users_GetManageableContacts(IN ParentContactID INT, IN IncludeInactive TINYINT(1))
BEGIN
    SELECT k.ContactID, COALESCE(k.FirstName, '') AS FirstName, COALESCE(k.LastName, '') AS LastName, COALESCE(k.Email, '') AS Email,
        COALESCE(k.Phone1, '') AS Phone1, COALESCE(k.Address, '') AS Address, COALESCE(k.City, '') AS City, COALESCE(k.State, '') AS State,
        COALESCE(k.Zip, '') AS Zip, COALESCE(k.ContactNumber, '') AS ContactNumber
    FROM CMContacts k
    WHERE k.ContactID <> ParentContactID AND (IncludeInactive = 1 OR k.Active = 1)
        AND k.ContactID IN (SELECT cc.ContactID FROM ARCustomerContact m JOIN ARCustomerContact cc ON cc.CustomerID = m.CustomerID
            WHERE m.ContactID = ParentContactID AND (m.WebFeatures & 128) > 0)
    ORDER BY k.LastName, k.FirstName, k.ContactID;
END //

-- QueryType 0: the customers the manager manages, Linked where the contact is linked;
-- QueryType 1: the customers the contact is linked to.
CREATE PROCEDURE einfo_Users_GetLinkedCustomers(IN ParentContactID INT, IN ContactID INT, IN QueryType INT)
BEGIN
    SELECT c.CustomerID, CASE WHEN l.ContactID IS NULL THEN 0 ELSE 1 END AS Linked,
        CONCAT(c.CustomerName, ' (', c.CustomerNumber, ')') AS CustomerInfo,
        CONCAT(COALESCE(c.Address, ''), ', ', COALESCE(c.City, ''), ', ', COALESCE(c.State, ''), ' ', COALESCE(c.Zip, '')) AS CustomerAddress
    FROM ARCustomers c
        LEFT JOIN ARCustomerContact m ON m.CustomerID = c.CustomerID AND m.ContactID = ParentContactID
        LEFT JOIN ARCustomerContact l ON l.CustomerID = c.CustomerID AND l.ContactID = ContactID
    WHERE (QueryType = 0 AND (m.WebFeatures & 128) > 0) OR (QueryType = 1 AND l.ContactID IS NOT NULL)
    ORDER BY c.CustomerName, c.CustomerID;
END //

-- The contact's rights at each customer the manager manages: 1 granted, 0 not, NULL when the
-- customer lacks the feature.
CREATE PROCEDURE einfo_Users_GetLinkedCustomersAccess(IN ParentContactID INT, IN ContactID INT)
BEGIN
    SELECT c.CustomerID,
        CASE WHEN (cf.Features & 1) = 0 THEN NULL WHEN (l.WebFeatures & 1) > 0 THEN 1 ELSE 0 END AS Equipment,
        CASE WHEN (cf.Features & 2) = 0 THEN NULL WHEN (l.WebFeatures & 2) > 0 THEN 1 ELSE 0 END AS ServiceCalls,
        CASE WHEN (cf.Features & 4) = 0 THEN NULL WHEN (l.WebFeatures & 4) > 0 THEN 1 ELSE 0 END AS SalesOrders,
        CASE WHEN (cf.Features & 8) = 0 THEN NULL WHEN (l.WebFeatures & 8) > 0 THEN 1 ELSE 0 END AS MeterEntry,
        CASE WHEN (cf.Features & 16) = 0 THEN NULL WHEN (l.WebFeatures & 16) > 0 THEN 1 ELSE 0 END AS AccountHistory,
        CASE WHEN (cf.Features & 32) = 0 THEN NULL WHEN (l.WebFeatures & 32) > 0 THEN 1 ELSE 0 END AS ServiceHistory,
        CASE WHEN (cf.Features & 64) = 0 THEN NULL WHEN (l.WebFeatures & 64) > 0 THEN 1 ELSE 0 END AS OrderByCategory,
        CASE WHEN (cf.Features & 128) = 0 THEN NULL WHEN (l.WebFeatures & 128) > 0 THEN 1 ELSE 0 END AS UserManagement,
        CASE WHEN (cf.Features & 256) = 0 THEN NULL WHEN (l.WebFeatures & 256) > 0 THEN 1 ELSE 0 END AS PropagateToLocations
    FROM ARCustomerContact m
        JOIN ARCustomers c ON c.CustomerID = m.CustomerID
        JOIN WebARCustomerFeatures cf ON cf.CustomerID = c.CustomerID
        LEFT JOIN ARCustomerContact l ON l.CustomerID = c.CustomerID AND l.ContactID = ContactID
    WHERE m.ContactID = ParentContactID AND (m.WebFeatures & 128) > 0;
END //

-- Sign-up: the customer of the number, or else the customers of the name.
CREATE PROCEDURE einfo_SignUp_LoadCustomerByName(IN CustomerName VARCHAR(128), IN CustomerNumber VARCHAR(32))
BEGIN
    SELECT c.CustomerID, c.CustomerName, c.CustomerNumber, c.Address, c.City, c.State, c.Zip
    FROM ARCustomers c
    WHERE c.Active = 1 AND ((COALESCE(CustomerNumber, '') <> '' AND c.CustomerNumber = CustomerNumber)
        OR (COALESCE(CustomerNumber, '') = '' AND c.CustomerName = CustomerName))
    ORDER BY c.CustomerID;
END //

-- The active contacts linked to the customer.
CREATE PROCEDURE einfo_Contact_GetContactsForCustomer(IN CustomerID INT)
BEGIN
    SELECT k.ContactID, COALESCE(k.FirstName, '') AS FirstName, COALESCE(k.LastName, '') AS LastName, COALESCE(k.Email, '') AS Email,
        COALESCE(k.Phone1, '') AS Phone1, COALESCE(k.Address, '') AS Address, COALESCE(k.City, '') AS City, COALESCE(k.State, '') AS State,
        COALESCE(k.Zip, '') AS Zip, COALESCE(k.ContactNumber, '') AS ContactNumber, COALESCE(k.PrefFullName, '') AS PrefFullName
    FROM ARCustomerContact cc JOIN CMContacts k ON k.ContactID = cc.ContactID
    WHERE cc.CustomerID = CustomerID AND k.Active = 1
    ORDER BY k.LastName, k.FirstName;
END //

-- The customers an order of the customer may ship to: itself and, for a master, its locations.
CREATE PROCEDURE einfo_Sales_GetShipToPickList(IN CustomerID INT)
BEGIN
    SELECT c.CustomerID AS ShipToID
    FROM ARCustomers c
    WHERE c.Active = 1 AND (c.CustomerID = CustomerID OR c.MasterCustomerID = CustomerID)
    ORDER BY c.CustomerName;
END //

DELIMITER ;
