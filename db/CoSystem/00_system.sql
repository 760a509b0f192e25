-- System database: the companies and the site's licence key.
CREATE TABLE CoCompanies (
    CompanyID VARCHAR(50) NOT NULL PRIMARY KEY,
    CompanyName VARCHAR(100) NULL,
    DBName VARCHAR(128) NOT NULL
);
INSERT INTO CoCompanies (CompanyID, CompanyName, DBName) VALUES ('DGCompany', 'DG Company', 'DGCompany');

-- The installed licence key (none ships: each site installs its own).
CREATE TABLE LMKeys (
    KeyID INT AUTO_INCREMENT PRIMARY KEY,
    LicenseKey TEXT NOT NULL
);
