-- Public API sign-in: the company's users (passwords as salted SHA-256 hashes, see
-- DG.Common.DGProtectedData), the secured objects and each user's rights on them, and the
-- database version client programs must match.
CREATE TABLE CoUsers (
    UserID VARCHAR(50) NOT NULL PRIMARY KEY,
    UserName VARCHAR(100) NULL,
    PasswordSalt VARCHAR(50) NULL,
    PasswordHash VARCHAR(100) NULL,
    RequireLoginPasswordChange TINYINT(1) NOT NULL DEFAULT 0,
    PasswordExpirationDate DATETIME NULL
);

CREATE TABLE CoSecuredObjects (
    SecuredObjectID VARCHAR(50) NOT NULL PRIMARY KEY,
    Description VARCHAR(100) NOT NULL
);
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES
    ('ICPhysInv', 'Physical Inventory'), ('POOrders', 'Purchase Orders'), ('POReceipts', 'Purchase Order Receipts'),
    ('SOOrders', 'Sales Orders'), ('SOShipments', 'Sales Order Shipments'), ('ICBins', 'Bins'),
    ('ICTransferOrders', 'Transfer Orders'), ('ICTransfers', 'Transfers');

-- Rights: a mask of 1 view, 2 create, 4 edit, 8 delete.
CREATE TABLE CoUserRights (
    UserID VARCHAR(50) NOT NULL,
    SecuredObjectID VARCHAR(50) NOT NULL,
    Rights INT NOT NULL,
    PRIMARY KEY (UserID, SecuredObjectID)
);

CREATE TABLE CoDatabaseVersion (
    Version VARCHAR(20) NOT NULL
);
INSERT INTO CoDatabaseVersion (Version) VALUES ('8.1.0');

DELIMITER //
CREATE PROCEDURE Co_GetRights(IN vs_UserID VARCHAR(50), IN vs_CompanyID VARCHAR(50),
                              IN vs_SecuredObjectID VARCHAR(50), OUT ri_Rights INT)
BEGIN
    SET ri_Rights = IFNULL((SELECT Rights FROM CoUserRights
                            WHERE UserID = vs_UserID AND SecuredObjectID = vs_SecuredObjectID), 0);
END //
DELIMITER ;
