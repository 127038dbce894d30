-- The gpsTrainer database: the tables and columns DataLayer reads and writes. The replication
-- stand-in (stubs/SqlServerCe) creates the device database and its local publisher from this file.
-- Declared types give the CLR types DataLayer casts to: int -> Int32, integer -> Int64,
-- float -> Double, bit -> Boolean, uniqueidentifier -> Guid, datetime -> DateTime. No foreign keys:
-- waypoints and positions are written before their course or race.
CREATE TABLE Users (
	Login nvarchar(32) COLLATE NOCASE PRIMARY KEY,
	FirstName nvarchar(50),
	LastName nvarchar(50),
	Street nvarchar(100),
	City nvarchar(50),
	State nchar(2),
	Email nvarchar(100),
	Password nchar(16),
	Sex nchar(1),
	BirthDate datetime,
	RacingCategory int,
	IsActive bit
);
CREATE TABLE RacingCategories (
	CatKey int PRIMARY KEY,
	CatValue nvarchar(50),
	Sex nchar(1)
);
CREATE TABLE ActivityCodes (
	ActKey int PRIMARY KEY,
	ActValue nvarchar(50)
);
CREATE TABLE Course (
	CourseId uniqueidentifier PRIMARY KEY,
	Name nvarchar(128),
	DistanceKM float,
	Comments nvarchar(256),
	AltitudeGainKM float,
	AltitudeLossKM float,
	ActivityCode int,
	Login nvarchar(32) COLLATE NOCASE,
	Publish bit,
	Laps int,
	WaypointsVerified bit
);
CREATE TABLE Race (
	RaceId uniqueidentifier PRIMARY KEY,
	CourseId uniqueidentifier,
	ElapsedTimeTicks integer,
	Comments nvarchar(256),
	GoalTimeTicks integer,
	StartTime datetime,
	FinishTime datetime,
	DistanceKM float,
	AltitudeGainKM float,
	AltitudeLossKM float,
	TargetRaceId uniqueidentifier,
	Login nvarchar(32) COLLATE NOCASE,
	Publish bit
);
CREATE TABLE Waypoint (
	CourseId uniqueidentifier,
	Timestamp datetime,
	Longitude float,
	Latitude float,
	AltitudeKM float,
	Heading float,
	ElapsedDistanceKM float,
	WaypointType int
);
CREATE TABLE Position (
	RaceID uniqueidentifier,
	Timestamp datetime,
	Latitude float,
	Longitude float
);
CREATE TABLE DownloadCourse (
	Login nvarchar(32) COLLATE NOCASE,
	CourseId uniqueidentifier,
	PRIMARY KEY (Login, CourseId)
);
CREATE TABLE DownloadRace (
	Login nvarchar(32) COLLATE NOCASE,
	RaceId uniqueidentifier,
	PRIMARY KEY (Login, RaceId)
);
CREATE INDEX WaypointCourse ON Waypoint (CourseId, Timestamp);
CREATE INDEX PositionRace ON Position (RaceID, Timestamp);
