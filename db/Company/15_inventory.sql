-- Inventory core shared by the public API's areas: branches, warehouses and bins, items, vendors,
-- stock by bin, and the registry of settings. Each area adds the columns it needs in its own file
-- (ALTER TABLE … ADD COLUMN IF NOT EXISTS).

CREATE TABLE GLBranches (
    BranchID INT NOT NULL PRIMARY KEY,
    Branch VARCHAR(32) NOT NULL,
    Description VARCHAR(128) NULL,
    DefaultWarehouseID INT NULL
);

CREATE TABLE ICWarehouses (
    WarehouseID INT NOT NULL PRIMARY KEY,
    Warehouse VARCHAR(32) NOT NULL,
    Description VARCHAR(128) NULL,
    BranchID INT NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ICBins (
    BinID INT NOT NULL PRIMARY KEY,
    Bin VARCHAR(32) NOT NULL,
    WarehouseID INT NOT NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1
);

-- MfgType 'SK' is a kit (its components are received and shipped, not the kit itself).
CREATE TABLE ICItems (
    ItemID INT NOT NULL PRIMARY KEY,
    Item VARCHAR(64) NOT NULL,
    Description VARCHAR(255) NULL,
    MfgType VARCHAR(4) NOT NULL DEFAULT 'P',
    Serialized TINYINT(1) NOT NULL DEFAULT 0,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    OnHandQty INT NOT NULL DEFAULT 0
);

CREATE TABLE APVendors (
    VendorID INT NOT NULL PRIMARY KEY,
    VendorNumber VARCHAR(32) NOT NULL,
    VendorName VARCHAR(128) NOT NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1
);

-- Stock on hand by bin (and serial number for serialized items).
CREATE TABLE ICInventory (
    InventoryID INT AUTO_INCREMENT PRIMARY KEY,
    ItemID INT NOT NULL,
    WarehouseID INT NOT NULL,
    BinID INT NOT NULL,
    SerialNumber VARCHAR(64) NULL,
    Quantity INT NOT NULL DEFAULT 0
);

CREATE TABLE CoRegValues (
    Name VARCHAR(64) NOT NULL PRIMARY KEY,
    Value VARCHAR(255) NULL
);
