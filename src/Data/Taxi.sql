-- Schema of the "Taxi" (stored procedures) and "Tracking" (plain tables) layouts that
-- SqlTimezoneProvider and InstalledOptionsDAO read. No data rows: tests add their own.

-- Taxi layout: time zones and their daylight-saving periods, read through procedures.
CREATE TABLE T_TaxiTimezones
(
    TimezoneID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(50) NOT NULL,
    [Offset] INT NOT NULL
)
GO

CREATE TABLE T_TaxiTimezoneDaylightSaving
(
    TimezoneID INT NOT NULL,
    StartDate DATETIME NOT NULL,
    EndDate DATETIME NOT NULL,
    [Offset] INT NOT NULL
)
GO

CREATE PROCEDURE usp_TimezonesRetrieveAll
AS
SELECT TimezoneID, Name, [Offset]
FROM T_TaxiTimezones
ORDER BY TimezoneID
GO

CREATE PROCEDURE usp_TimezoneDaylightSavingGet
AS
SELECT TimezoneID, StartDate, EndDate, [Offset]
FROM T_TaxiTimezoneDaylightSaving
ORDER BY TimezoneID, StartDate
GO

-- Installed options: a row means the option is installed; OptionSettings is its settings XML
-- fragment, or NULL.
CREATE TABLE T_InstalledOptions
(
    OptionID INT NOT NULL PRIMARY KEY,
    OptionSettings NTEXT NULL
)
GO

CREATE PROCEDURE usp_InstalledOptionsRetrieve
    @OptionID INT
AS
SELECT OptionID
FROM T_InstalledOptions
WHERE OptionID = @OptionID
GO

CREATE PROCEDURE usp_InstalledOptionsSettingsGet
    @OptionID INT
AS
SELECT OptionSettings
FROM T_InstalledOptions
WHERE OptionID = @OptionID
GO

-- Tracking layout: read with SELECT * FROM T_Timezones and SELECT * FROM T_TimezoneDaylightSaving.
CREATE TABLE T_Timezones
(
    ID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(50) NOT NULL,
    [Offset] INT NOT NULL
)
GO

CREATE TABLE T_TimezoneDaylightSaving
(
    TimezoneID INT NOT NULL,
    StartDS DATETIME NOT NULL,
    EndDS DATETIME NOT NULL,
    [Offset] INT NOT NULL
)
GO
