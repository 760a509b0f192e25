-- Test fixtures loaded into the company database by ./run.sh test (after db/).
CREATE TABLE DbTestRows (ID INT PRIMARY KEY, Name VARCHAR(50));

-- Shaped like the program's paged lists: rows, a summary, and an output count.
DELIMITER //
CREATE PROCEDURE DbTest_List(IN Prefix VARCHAR(10), OUT TotalCount INT)
BEGIN
    SELECT ID, Name FROM DbTestRows WHERE Name LIKE CONCAT(Prefix, '%') ORDER BY ID;
    SELECT CAST(COUNT(*) AS INT) AS Total FROM DbTestRows;
    SELECT COUNT(*) INTO TotalCount FROM DbTestRows WHERE Name LIKE CONCAT(Prefix, '%');
END //

-- An output decimal with four places.
CREATE PROCEDURE DbTest_Third(IN Amount DECIMAL(19,4), OUT Third DECIMAL(19,4))
BEGIN
    SET Third = Amount / 3;
END //
DELIMITER ;
