-- Customer portal, account: invoices and their lines, receipts, the payments customers make on
-- the portal, their payment methods, and invoices queued to be e-mailed; the procedures of
-- AccountController, Models/CustomerAccounts.cs and einfo.Customer. Parameters shadow columns
-- of the same name, so columns are always written with their table's alias; values the callers
-- read as INT come from INT columns (of temporary tables where they are computed).

-- TransactionType: 'Invoice', 'Credit Memo', ...; DocQInvoiceType: the document form the
-- document queue prints the invoice with.
ALTER TABLE ARInvoices
    ADD COLUMN IF NOT EXISTS PONumber VARCHAR(64) NULL,
    ADD COLUMN IF NOT EXISTS TransactionType VARCHAR(32) NOT NULL DEFAULT 'Invoice',
    ADD COLUMN IF NOT EXISTS DocQInvoiceType INT NOT NULL DEFAULT 1;

CREATE TABLE ARInvoiceDetails (
    InvoiceDetailID INT NOT NULL PRIMARY KEY,
    InvoiceID INT NOT NULL,
    ItemNumber VARCHAR(64) NULL,
    Description VARCHAR(255) NULL,
    Quantity DECIMAL(19,4) NOT NULL DEFAULT 0,
    Price DECIMAL(19,4) NOT NULL DEFAULT 0,
    Amount DECIMAL(19,4) NOT NULL DEFAULT 0,
    KEY IX_ARInvoiceDetails_Invoice (InvoiceID)
);

-- Posted payments. Method: a PaymentType code (1 check, 2 credit card, 3 EFT, 4 cash, 5 other);
-- Unapplied: the part not yet applied to invoices.
CREATE TABLE ARReceipts (
    ReceiptID INT NOT NULL PRIMARY KEY,
    ReceiptNumber VARCHAR(32) NOT NULL,
    CustomerID INT NOT NULL,
    ReceiptDate DATETIME NOT NULL,
    Method VARCHAR(8) NOT NULL DEFAULT '1',
    ReceiptAmount DECIMAL(19,4) NOT NULL DEFAULT 0,
    Unapplied DECIMAL(19,4) NOT NULL DEFAULT 0,
    KEY IX_ARReceipts_Customer (CustomerID)
);

-- Payment methods. AccountTypeID: 1 Visa, 2 MasterCard, 3 American Express, 4 Discover, 5 another
-- card, 6 checking, 7 savings account. A card's AccountNumber is its masked number and
-- PaymentAccountID the card vault's token for it. Inactive: deleted, or a card used once.
ALTER TABLE ARCustomerPaymentMethods
    ADD COLUMN IF NOT EXISTS AccountTypeID INT NOT NULL DEFAULT 1,
    ADD COLUMN IF NOT EXISTS Nickname VARCHAR(64) NULL,
    ADD COLUMN IF NOT EXISTS NameOnAccount VARCHAR(128) NULL,
    ADD COLUMN IF NOT EXISTS Address VARCHAR(255) NULL,
    ADD COLUMN IF NOT EXISTS City VARCHAR(64) NULL,
    ADD COLUMN IF NOT EXISTS State VARCHAR(32) NULL,
    ADD COLUMN IF NOT EXISTS Zip VARCHAR(16) NULL,
    ADD COLUMN IF NOT EXISTS Phone VARCHAR(32) NULL,
    ADD COLUMN IF NOT EXISTS AccountNumber VARCHAR(32) NULL,
    ADD COLUMN IF NOT EXISTS RoutingNumber VARCHAR(32) NULL,
    ADD COLUMN IF NOT EXISTS ExpiresOn DATETIME NULL,
    ADD COLUMN IF NOT EXISTS PaymentAccountID VARCHAR(64) NULL,
    ADD COLUMN IF NOT EXISTS VaultProviderID INT NULL;

-- Payments made on the portal: Scheduled 1 until charged on PaymentDate; a one-time card
-- payment is charged at once (TransactionNumber is the vault's).
CREATE TABLE WebPayments (
    PaymentID INT NOT NULL PRIMARY KEY,
    CustomerID INT NOT NULL,
    ContactID INT NULL,
    PaymentMethodID INT NOT NULL,
    PaymentDate DATETIME NOT NULL,
    Amount DECIMAL(19,4) NOT NULL DEFAULT 0,
    Scheduled INT NOT NULL DEFAULT 1,
    TransactionNumber VARCHAR(64) NULL,
    Created DATETIME NOT NULL,
    KEY IX_WebPayments_Customer (CustomerID)
);
CREATE TABLE WebPaymentInvoices (
    PaymentID INT NOT NULL,
    InvoiceID INT NOT NULL,
    Amount DECIMAL(19,4) NOT NULL DEFAULT 0,
    PRIMARY KEY (PaymentID, InvoiceID),
    KEY IX_WebPaymentInvoices_Invoice (InvoiceID)
);

-- Documents queued for the document queue service, which prints each with its form and e-mails
-- it; Sent is set when it has.
CREATE TABLE DocQueue (
    DocQueueID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DocTypeID INT NOT NULL,
    DocumentID INT NOT NULL,
    DocumentNumber VARCHAR(32) NULL,
    CustomerID INT NOT NULL,
    EmailAddress VARCHAR(255) NOT NULL,
    Queued DATETIME NOT NULL,
    Sent DATETIME NULL
);

-- Invoices with their latest portal payment.
CREATE VIEW WebInvoiceList AS
SELECT i.CustomerID, i.InvoiceID, i.InvoiceNumber, i.TransactionType, i.DocQInvoiceType, COALESCE(i.PONumber, '') AS PONumber, i.InvoiceDate,
    i.DueDate, i.InvoiceTotal, i.Balance AS Due, p.PaymentID, p.PaymentDate, p.Scheduled
FROM ARInvoices i
LEFT JOIN WebPayments p ON p.PaymentID = (SELECT MAX(pi.PaymentID) FROM WebPaymentInvoices pi WHERE pi.InvoiceID = i.InvoiceID);

DELIMITER //

-- Invoice lists: all the customer's invoices, or those of the last 30 days; newest first.
CREATE PROCEDURE einfo_Account_GetInvoiceList_Paging(IN CustomerID INT, IN AllInvoices TINYINT(1), IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    DECLARE vOffset, vSize INT;
    SET vSize = PageSize, vOffset = (CurPage - 1) * PageSize;
    SELECT COUNT(*) INTO TotalCount FROM WebInvoiceList v
    WHERE v.CustomerID = CustomerID AND (AllInvoices = 1 OR v.InvoiceDate >= CURDATE() - INTERVAL 30 DAY);
    SELECT v.* FROM WebInvoiceList v
    WHERE v.CustomerID = CustomerID AND (AllInvoices = 1 OR v.InvoiceDate >= CURDATE() - INTERVAL 30 DAY)
    ORDER BY v.InvoiceDate DESC, v.InvoiceID DESC LIMIT vOffset, vSize;
END //

-- Invoices whose number or PO number is LIKE the search text.
CREATE PROCEDURE einfo_Account_GetInvoiceList_Find(IN CustomerID INT, IN SearchText VARCHAR(255))
BEGIN
    SELECT v.* FROM WebInvoiceList v
    WHERE v.CustomerID = CustomerID AND (v.InvoiceNumber LIKE SearchText OR v.PONumber LIKE SearchText)
    ORDER BY v.InvoiceDate DESC, v.InvoiceID DESC;
END //

-- Queues the customer's invoice to be e-mailed with its form.
CREATE PROCEDURE einfo_Account_InvoiceSendEmail(IN DocQInvoiceTypeID INT, IN InvoiceID INT, IN CustomerID INT, IN InvoiceNumber VARCHAR(255), IN EmailAddress VARCHAR(255))
BEGIN
    INSERT INTO DocQueue (DocTypeID, DocumentID, DocumentNumber, CustomerID, EmailAddress, Queued)
    SELECT DocQInvoiceTypeID, i.InvoiceID, InvoiceNumber, i.CustomerID, EmailAddress, NOW()
    FROM ARInvoices i WHERE i.InvoiceID = InvoiceID AND i.CustomerID = CustomerID;
END //

-- The customer's invoices among the comma-separated IDs, by due date (PageSize 0: all).
CREATE PROCEDURE einfo_Account_GetInvoiceDetails_Paging(IN CustomerID INT, IN InvoiceIDs TEXT, IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    DECLARE vOffset, vSize INT;
    SET vSize = IF(PageSize > 0, PageSize, 2147483647), vOffset = IF(PageSize > 0, (CurPage - 1) * PageSize, 0);
    SELECT COUNT(*) INTO TotalCount FROM ARInvoices i
    WHERE i.CustomerID = CustomerID AND FIND_IN_SET(i.InvoiceID, REPLACE(InvoiceIDs, ' ', '')) > 0;
    SELECT i.InvoiceID, i.InvoiceNumber, i.DueDate, i.Balance AS Due FROM ARInvoices i
    WHERE i.CustomerID = CustomerID AND FIND_IN_SET(i.InvoiceID, REPLACE(InvoiceIDs, ' ', '')) > 0
    ORDER BY i.DueDate, i.InvoiceID LIMIT vOffset, vSize;
END //

-- A payment of the customer's invoices among the IDs (their balances, or the Amount charged)
-- with one of its methods: scheduled, or charged when TransactionNumber is given. PaymentID 0:
-- the method or no invoice is the customer's.
CREATE PROCEDURE einfo_Account_SchedulePayment(IN CustomerID INT, IN ContactID INT, IN PaymentMethodID INT, IN InvoiceIDs TEXT, IN PaymentDate DATETIME,
    IN TransactionNumber VARCHAR(64), IN Amount DECIMAL(19,4), OUT PaymentID INT)
BEGIN
    DECLARE vID INT;
    SET PaymentID = 0;
    IF EXISTS (SELECT 1 FROM ARCustomerPaymentMethods m WHERE m.PaymentMethodID = PaymentMethodID AND m.CustomerID = CustomerID
               AND (m.Active = 1 OR TransactionNumber IS NOT NULL))
       AND EXISTS (SELECT 1 FROM ARInvoices i WHERE i.CustomerID = CustomerID AND FIND_IN_SET(i.InvoiceID, REPLACE(InvoiceIDs, ' ', '')) > 0) THEN
        CALL Co_GetCounter('WebPayments', 'PaymentID', vID);
        INSERT INTO WebPaymentInvoices (PaymentID, InvoiceID, Amount)
        SELECT vID, i.InvoiceID, i.Balance FROM ARInvoices i WHERE i.CustomerID = CustomerID AND FIND_IN_SET(i.InvoiceID, REPLACE(InvoiceIDs, ' ', '')) > 0;
        INSERT INTO WebPayments (PaymentID, CustomerID, ContactID, PaymentMethodID, PaymentDate, Amount, Scheduled, TransactionNumber, Created)
        SELECT vID, CustomerID, ContactID, PaymentMethodID, GREATEST(PaymentDate, CURDATE()), COALESCE(Amount, SUM(pi.Amount)), TransactionNumber IS NULL,
            TransactionNumber, NOW()
        FROM WebPaymentInvoices pi WHERE pi.PaymentID = vID;
        SET PaymentID = vID;
    END IF;
END //

-- Adds a payment method (PaymentMethodID 0) or changes one of the customer's in use (NULL
-- numbers keep the stored ones). NewID: the method's ID, 0 when it is not the customer's.
CREATE PROCEDURE einfo_Account_PaymentMethodSave(IN PaymentMethodID INT, IN CustomerID INT, IN AccountTypeID INT, IN Nickname VARCHAR(64),
    IN NameOnAccount VARCHAR(128), IN Address VARCHAR(255), IN City VARCHAR(64), IN State VARCHAR(32), IN Zip VARCHAR(16), IN Phone VARCHAR(32),
    IN AccountNumber VARCHAR(32), IN RoutingNumber VARCHAR(32), IN ExpiresOn DATETIME, IN PaymentAccountID VARCHAR(64), IN VaultProviderID INT,
    IN Active TINYINT(1), OUT NewID INT)
BEGIN
    SET NewID = 0;
    IF COALESCE(PaymentMethodID, 0) = 0 THEN
        CALL Co_GetCounter('ARCustomerPaymentMethods', 'PaymentMethodID', NewID);
        INSERT INTO ARCustomerPaymentMethods (PaymentMethodID, CustomerID, Description, Active, AccountTypeID, Nickname, NameOnAccount, Address, City, State,
            Zip, Phone, AccountNumber, RoutingNumber, ExpiresOn, PaymentAccountID, VaultProviderID)
        VALUES (NewID, CustomerID, Nickname, Active, AccountTypeID, Nickname, NameOnAccount, Address, City, State,
            Zip, Phone, AccountNumber, RoutingNumber, ExpiresOn, PaymentAccountID, VaultProviderID);
    ELSEIF EXISTS (SELECT 1 FROM ARCustomerPaymentMethods m WHERE m.PaymentMethodID = PaymentMethodID AND m.CustomerID = CustomerID AND m.Active = 1) THEN
        UPDATE ARCustomerPaymentMethods m SET m.AccountTypeID = AccountTypeID, m.Description = Nickname, m.Nickname = Nickname,
            m.NameOnAccount = NameOnAccount, m.Address = Address, m.City = City, m.State = State, m.Zip = Zip, m.Phone = Phone,
            m.AccountNumber = COALESCE(AccountNumber, m.AccountNumber), m.RoutingNumber = COALESCE(RoutingNumber, m.RoutingNumber), m.ExpiresOn = ExpiresOn
        WHERE m.PaymentMethodID = PaymentMethodID;
        SET NewID = PaymentMethodID;
    END IF;
END //

-- Purchases and payments by month, newest first.
CREATE PROCEDURE Web_AccountHistory(IN CustomerID INT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS tmpHistory;
    CREATE TEMPORARY TABLE tmpHistory ([Year] INT, [Month] INT, Purchases DECIMAL(19,4), Payments DECIMAL(19,4));
    INSERT INTO tmpHistory SELECT YEAR(i.InvoiceDate), MONTH(i.InvoiceDate), i.InvoiceTotal, 0 FROM ARInvoices i WHERE i.CustomerID = CustomerID;
    INSERT INTO tmpHistory SELECT YEAR(r.ReceiptDate), MONTH(r.ReceiptDate), 0, r.ReceiptAmount FROM ARReceipts r WHERE r.CustomerID = CustomerID;
    SELECT h.[Year], h.[Month], SUM(h.Purchases) AS Purchases, SUM(h.Payments) AS Payments
    FROM tmpHistory h GROUP BY h.[Year], h.[Month] ORDER BY h.[Year] DESC, h.[Month] DESC;
    DROP TEMPORARY TABLE tmpHistory;
END //

-- The invoices of a month (from Year/Month up to NextYear/NextMonth).
CREATE PROCEDURE einfo_Account_GetAccountHistoryListPurchase_Paging(IN CustomerID INT, IN `Year` INT, IN `Month` INT, IN NextYear INT, IN NextMonth INT,
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    DECLARE vFrom, vTo DATETIME;
    DECLARE vOffset, vSize INT;
    SET vFrom = MAKEDATE(`Year`, 1) + INTERVAL (`Month` - 1) MONTH, vTo = MAKEDATE(NextYear, 1) + INTERVAL (NextMonth - 1) MONTH;
    SET vSize = PageSize, vOffset = (CurPage - 1) * PageSize;
    SELECT COUNT(*) INTO TotalCount FROM WebInvoiceList v WHERE v.CustomerID = CustomerID AND v.InvoiceDate >= vFrom AND v.InvoiceDate < vTo;
    SELECT v.* FROM WebInvoiceList v WHERE v.CustomerID = CustomerID AND v.InvoiceDate >= vFrom AND v.InvoiceDate < vTo
    ORDER BY v.InvoiceDate DESC, v.InvoiceID DESC LIMIT vOffset, vSize;
END //

-- The receipts of a month.
CREATE PROCEDURE einfo_Account_GetAccountHistoryListPay_Paging(IN CustomerID INT, IN `Year` INT, IN `Month` INT, IN NextYear INT, IN NextMonth INT,
    IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    DECLARE vFrom, vTo DATETIME;
    DECLARE vOffset, vSize INT;
    SET vFrom = MAKEDATE(`Year`, 1) + INTERVAL (`Month` - 1) MONTH, vTo = MAKEDATE(NextYear, 1) + INTERVAL (NextMonth - 1) MONTH;
    SET vSize = PageSize, vOffset = (CurPage - 1) * PageSize;
    SELECT COUNT(*) INTO TotalCount FROM ARReceipts r WHERE r.CustomerID = CustomerID AND r.ReceiptDate >= vFrom AND r.ReceiptDate < vTo;
    SELECT r.ReceiptID, r.ReceiptNumber, r.ReceiptDate, r.Method, r.ReceiptAmount
    FROM ARReceipts r WHERE r.CustomerID = CustomerID AND r.ReceiptDate >= vFrom AND r.ReceiptDate < vTo
    ORDER BY r.ReceiptDate DESC, r.ReceiptID DESC LIMIT vOffset, vSize;
END //

-- Aging: the open invoices and unapplied receipts (as credits), aged in days past due. First
-- the totals of the buckets, then one page of the documents, oldest first.
CREATE PROCEDURE Web_ARAging_Paging(IN CustomerID INT, IN CurPage INT, IN PageSize INT, OUT TotalCount INT)
BEGIN
    DECLARE vOffset, vSize INT;
    SET vSize = PageSize, vOffset = (CurPage - 1) * PageSize;
    DROP TEMPORARY TABLE IF EXISTS tmpAging;
    CREATE TEMPORARY TABLE tmpAging (InvoiceID INT, DocQInvoiceType INT, DocNo VARCHAR(32), Type VARCHAR(32), DocDate DATETIME, DocDueDate DATETIME,
        ExtRef VARCHAR(64), Age INT, DocBalance DECIMAL(19,4), PaymentID INT, PaymentDate DATETIME, Scheduled INT);
    INSERT INTO tmpAging
    SELECT v.InvoiceID, v.DocQInvoiceType, v.InvoiceNumber, v.TransactionType, v.InvoiceDate, v.DueDate, v.PONumber,
        DATEDIFF(CURDATE(), COALESCE(v.DueDate, v.InvoiceDate)), v.Due, v.PaymentID, v.PaymentDate, v.Scheduled
    FROM WebInvoiceList v WHERE v.CustomerID = CustomerID AND v.Due <> 0;
    INSERT INTO tmpAging
    SELECT 0, 0, r.ReceiptNumber, 'Receipt', r.ReceiptDate, r.ReceiptDate, '', DATEDIFF(CURDATE(), r.ReceiptDate), -r.Unapplied, NULL, NULL, NULL
    FROM ARReceipts r WHERE r.CustomerID = CustomerID AND r.Unapplied <> 0;
    SELECT COUNT(*) INTO TotalCount FROM tmpAging;
    SELECT SUM(CASE WHEN a.Age < 1 THEN a.DocBalance ELSE 0 END) AS AgeCurrent,
        SUM(CASE WHEN a.Age BETWEEN 1 AND 30 THEN a.DocBalance ELSE 0 END) AS Age1to30,
        SUM(CASE WHEN a.Age BETWEEN 31 AND 60 THEN a.DocBalance ELSE 0 END) AS Age31to60,
        SUM(CASE WHEN a.Age BETWEEN 61 AND 90 THEN a.DocBalance ELSE 0 END) AS Age61to90,
        SUM(CASE WHEN a.Age > 90 THEN a.DocBalance ELSE 0 END) AS AgeOver90
    FROM tmpAging a;
    SELECT a.* FROM tmpAging a ORDER BY a.DocDate, a.DocNo LIMIT vOffset, vSize;
    DROP TEMPORARY TABLE tmpAging;
END //

DELIMITER ;
