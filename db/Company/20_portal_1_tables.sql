-- Customer portal: customers and their contacts' web logins, rights and sessions, the site's
-- options, and the core of the documents its dashboard counts. Later parts ALTER these.

-- Customers (locations). A location of a master customer names it in MasterCustomerID.
CREATE TABLE ARCustomers (
    CustomerID INT NOT NULL PRIMARY KEY,
    CustomerNumber VARCHAR(32) NOT NULL,
    CustomerName VARCHAR(128) NOT NULL,
    Address VARCHAR(255) NULL,
    City VARCHAR(64) NULL,
    State VARCHAR(32) NULL,
    Zip VARCHAR(16) NULL,
    Country VARCHAR(64) NULL,
    Phone1 VARCHAR(32) NULL,
    Email VARCHAR(255) NULL,
    MasterCustomerID INT NULL,
    CurrencyID INT NOT NULL DEFAULT 1,
    CreditLimit DECIMAL(19,4) NOT NULL DEFAULT -1,  -- -1: no limit
    OnHold TINYINT(1) NOT NULL DEFAULT 0,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    WebCustomLink VARCHAR(255) NULL,
    WebCustomLinkDisplayName VARCHAR(128) NULL
);

-- Contacts. WebPass is the web login's password hash ("salt:hash"); NULL: no web login.
CREATE TABLE CMContacts (
    ContactID INT NOT NULL PRIMARY KEY,
    ContactNumber VARCHAR(32) NULL,
    FirstName VARCHAR(64) NULL,
    LastName VARCHAR(64) NULL,
    PrefFullName VARCHAR(130) NULL,
    Email VARCHAR(255) NULL,
    Phone1 VARCHAR(32) NULL,
    Address VARCHAR(255) NULL,
    City VARCHAR(64) NULL,
    State VARCHAR(32) NULL,
    Zip VARCHAR(16) NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    WebPass VARCHAR(128) NULL,
    WebPassPrior VARCHAR(128) NULL,
    WebPassExpired TINYINT(1) NOT NULL DEFAULT 0,  -- a temporary password, to change at sign-in
    WebPassChanged DATETIME NULL,
    WebLoginFailures INT NOT NULL DEFAULT 0,
    IsSignupContact TINYINT(1) NOT NULL DEFAULT 0,
    SignupNotes TEXT NULL,
    Created DATETIME NULL,
    KEY IX_CMContacts_Email (Email)
);

-- A contact's link to a customer, with the contact's web rights there (WebFeatures bits).
CREATE TABLE ARCustomerContact (
    CustomerID INT NOT NULL,
    ContactID INT NOT NULL,
    WebFeatures INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CustomerID, ContactID),
    KEY IX_ARCustomerContact_Contact (ContactID)
);

-- The web rights; FeatureID is the bit (Globals.Environment.Constants.enmRightsFeatures).
CREATE TABLE WebFeatures (
    FeatureID INT NOT NULL PRIMARY KEY,
    Description VARCHAR(64) NOT NULL
);
INSERT INTO WebFeatures (FeatureID, Description) VALUES
    (1, 'Equipment'), (2, 'Service Calls'), (4, 'Sales Orders'), (8, 'Meter Entry'), (16, 'Account History'),
    (32, 'Service History'), (64, 'Order By Category'), (128, 'User Management'), (256, 'Propagate To Locations');

-- The web features a customer has.
CREATE TABLE WebARCustomerFeatures (
    CustomerID INT NOT NULL PRIMARY KEY,
    Features INT NOT NULL DEFAULT 0
);

-- Logins of the former version: a customer's password (in that version's encoding). Upgraded
-- logins keep their row with Features 0.
CREATE TABLE WebARCustomersUsers (
    CustomerID INT NOT NULL,
    Password VARCHAR(128) NOT NULL,
    Features INT NOT NULL DEFAULT 0,
    Email VARCHAR(255) NULL,
    FirstName VARCHAR(64) NULL,
    LastName VARCHAR(64) NULL,
    PRIMARY KEY (CustomerID, Password)
);

-- e-info sessions (einfo.DBSession) and their values.
CREATE TABLE WebSessions (
    SessionID VARCHAR(32) NOT NULL PRIMARY KEY,
    UserID VARCHAR(32) NULL,
    HostAddress VARCHAR(64) NULL,
    Started DATETIME NOT NULL
);
CREATE TABLE WebSessionValues (
    SessionID VARCHAR(32) NOT NULL,
    Name VARCHAR(64) NOT NULL,
    Value TEXT NULL,
    PRIMARY KEY (SessionID, Name)
);

-- The site's options (Globals.Configuration).
CREATE TABLE WebOptions (
    OptionName VARCHAR(100) NOT NULL PRIMARY KEY,
    OptionValue TEXT NULL
);

-- The last ID handed out per table and column (Co_GetCounter).
CREATE TABLE IF NOT EXISTS CoCounters (
    TableName VARCHAR(128) NOT NULL,
    ColumnName VARCHAR(128) NOT NULL,
    Counter INT NOT NULL,
    PRIMARY KEY (TableName, ColumnName)
);

CREATE TABLE Currencies (
    CurrencyID INT NOT NULL PRIMARY KEY,
    Currency VARCHAR(16) NOT NULL,
    Symbol VARCHAR(8) NOT NULL,
    ExchangeRate DECIMAL(19,6) NOT NULL DEFAULT 1,
    MinorUnits INT NOT NULL DEFAULT 2,
    IsHomeCurrency TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO Currencies (CurrencyID, Currency, Symbol, ExchangeRate, MinorUnits, IsHomeCurrency) VALUES (1, 'USD', '$', 1, 2, 1);

-- Documents the dashboard counts.
CREATE TABLE ARInvoices (
    InvoiceID INT NOT NULL PRIMARY KEY,
    InvoiceNumber VARCHAR(32) NOT NULL,
    CustomerID INT NOT NULL,
    InvoiceDate DATETIME NOT NULL,
    DueDate DATETIME NULL,
    InvoiceTotal DECIMAL(19,4) NOT NULL DEFAULT 0,
    Balance DECIMAL(19,4) NOT NULL DEFAULT 0,
    CurrencyID INT NOT NULL DEFAULT 1,
    KEY IX_ARInvoices_Customer (CustomerID)
);

CREATE TABLE ARCustomerPaymentMethods (
    PaymentMethodID INT NOT NULL PRIMARY KEY,
    CustomerID INT NOT NULL,
    Description VARCHAR(128) NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1
);

-- Equipment at a customer; on contract when ContractID is set.
CREATE TABLE SCEquipments (
    EquipmentID INT NOT NULL PRIMARY KEY,
    EquipmentNumber VARCHAR(32) NOT NULL,
    SerialNumber VARCHAR(64) NULL,
    CustomerID INT NOT NULL,
    LocationID INT NULL,
    ContractID INT NULL,
    IsMetered TINYINT(1) NOT NULL DEFAULT 0,
    NextMeterReadDate DATETIME NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    KEY IX_SCEquipments_Customer (CustomerID)
);

-- Requests to move equipment; Status O open, C closed.
CREATE TABLE SCEquipmentMoveOrders (
    MoveOrderID INT NOT NULL PRIMARY KEY,
    EquipmentID INT NOT NULL,
    CustomerID INT NOT NULL,
    RequestDate DATETIME NOT NULL,
    Status CHAR(1) NOT NULL DEFAULT 'O'
);

-- Service calls; Status P pending, S scheduled, D dispatched, H on hold, C/CMP/OKB cleared,
-- I invoiced, X canceled.
CREATE TABLE SCServiceCalls (
    CallID INT NOT NULL PRIMARY KEY,
    CallNumber VARCHAR(32) NOT NULL,
    CustomerID INT NOT NULL,
    EquipmentID INT NULL,
    Status VARCHAR(4) NOT NULL DEFAULT 'P',
    CallOpenDate DATETIME NOT NULL,
    CallCloseDate DATETIME NULL,
    KEY IX_SCServiceCalls_Customer (CustomerID)
);

-- Messages to contacts on service calls (all the customer's contacts when ContactID is NULL).
CREATE TABLE WebNotifications (
    NotificationID INT NOT NULL PRIMARY KEY,
    CallID INT NOT NULL,
    ContactID INT NULL,
    Message TEXT NULL,
    Created DATETIME NOT NULL,
    ReadDate DATETIME NULL
);
