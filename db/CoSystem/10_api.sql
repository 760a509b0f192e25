-- Public API: records checked out (locked) by users of the desktop program. A checkout holds a
-- record (Module, RecordID) under a licence lease; the lock lasts while the lease has not expired.
CREATE TABLE LMLS (
    LeaseID INT AUTO_INCREMENT PRIMARY KEY,
    UserID VARCHAR(50) NOT NULL,
    CompanyID VARCHAR(50) NOT NULL,
    ExpireTime DATETIME NOT NULL
);

CREATE TABLE CoCheckOuts (
    CheckOutID INT AUTO_INCREMENT PRIMARY KEY,
    LeaseID INT NOT NULL,
    Module INT NOT NULL,
    RecordID INT NOT NULL,
    CreateDate DATETIME NOT NULL
);
