-- GCDataV2: the tables the Libs library reads and writes (T-SQL), then the rows it expects.
-- Run it in a new, empty database (for example through DbBase.Execute after CREATE DATABASE).

CREATE TABLE [Store] (
    [StoreId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreName] VARCHAR(100) NOT NULL
);

CREATE TABLE [Station] (
    [StationId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StationCode] VARCHAR(255) NULL,
    [InstallCode] VARCHAR(50) NULL,
    [StoreId] INT NULL
);

-- TryInsertDevice writes this table by position: keep the column order.
CREATE TABLE [Device] (
    [DeviceId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SerialNumber] VARCHAR(100) NOT NULL,
    [DeviceType] INT NOT NULL,
    [DeviceIP] VARCHAR(50) NULL,
    [DeviceUser] VARCHAR(50) NULL,
    [DevicePassword] VARCHAR(50) NULL,
    [DeviceName] VARCHAR(100) NULL,
    [DevicePort] INT NULL,
    [Active] BIT NOT NULL DEFAULT 1
);

CREATE TABLE [PosType] (
    [TypeId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] VARCHAR(100) NOT NULL
);

CREATE TABLE [POS] (
    [PosId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] VARCHAR(100) NULL,
    [Channel] INT NOT NULL DEFAULT 0,
    [PosNo] INT NOT NULL,
    [ExternalPosId] INT NULL,
    [DeviceId] INT NULL,
    [PosType] INT NULL,
    [StationId] INT NULL,
    [StationCode] VARCHAR(255) NULL,
    [TimeBefore] INT NOT NULL DEFAULT 10,
    [TimeAfter] INT NOT NULL DEFAULT 10,
    [VideoResolution] INT NOT NULL DEFAULT 0,
    [VideoFrequency] INT NOT NULL DEFAULT 0,
    [IsActive] BIT NOT NULL DEFAULT 1,
    [IsProcessing] BIT NOT NULL DEFAULT 0,
    [SkippedFrames] INT NOT NULL DEFAULT 0,
    [MoveRange] INT NOT NULL DEFAULT 0,
    [HandRadius] INT NOT NULL DEFAULT 0,
    [ClearanceRadius] INT NOT NULL DEFAULT 0,
    [MustDrawLines] BIT NOT NULL DEFAULT 0,
    [MustDrawLocatedPoints] BIT NOT NULL DEFAULT 0,
    [MustDrawTracking] BIT NOT NULL DEFAULT 0,
    [GrabbingLine] VARCHAR(200) NULL,
    [CountingLine] VARCHAR(200) NULL,
    [AreaPolygon] VARCHAR(500) NULL,
    [MaxTrackPointCount] INT NOT NULL DEFAULT 0,
    [MinimumAlertInterval] INT NOT NULL DEFAULT 0,
    [DetailInnerRadius] INT NOT NULL DEFAULT 0,
    [DetailOuterRadius] INT NOT NULL DEFAULT 0,
    [MinimumDistance] INT NOT NULL DEFAULT 0,
    [MinPointQuality] INT NOT NULL DEFAULT 0,
    [MustSaveAllImages] BIT NOT NULL DEFAULT 0,
    [RegistryMovementTimeout] INT NOT NULL DEFAULT 0,
    [MovementRegistryTimeout] INT NOT NULL DEFAULT 0,
    [RegistryMovementTimeoutWeight] INT NOT NULL DEFAULT 0,
    [MaxFramesToDiscardPoint] INT NOT NULL DEFAULT 0,
    [MovementWithoutTicketTimeout] INT NOT NULL DEFAULT 0,
    [ShouldVerifyBeforePayments] BIT NOT NULL DEFAULT 0,
    [ShouldVerifyBeforeClose] BIT NOT NULL DEFAULT 0
);

CREATE TABLE [Filter] (
    [FilterId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FilterName] VARCHAR(100) NOT NULL,
    [IsActive] BIT NOT NULL DEFAULT 1,
    [LastMarkedDate] DATETIME NOT NULL,
    [FilterType] INT NOT NULL DEFAULT 0,
    [Priority] INT NOT NULL DEFAULT 5,
    [MinimumTime] INT NULL,
    [MaximumTime] INT NULL,
    [ItemTime] INT NULL,
    [Comment] VARCHAR(500) NULL,
    [OperatorName] VARCHAR(100) NULL,
    [OperatorCode] VARCHAR(50) NULL,
    [CustomerName] VARCHAR(100) NULL,
    [CustomerCode] VARCHAR(50) NULL,
    [SupervisorName] VARCHAR(100) NULL,
    [SupervisorCode] VARCHAR(50) NULL,
    [MinimumPaymentValue] DECIMAL(18,2) NULL,
    [MaximumPaymentValue] DECIMAL(18,2) NULL,
    [PaymentNameList] VARCHAR(500) NULL,
    [MinimumItemRepetition] INT NULL,
    [MaximumItemRepetition] INT NULL,
    [TypedRegistries] BIT NULL,
    [FractionatedItems] BIT NULL,
    [DiffReason] VARCHAR(200) NULL,
    [PossibleItemWithoutOpenedTicket] BIT NOT NULL DEFAULT 0,
    [PossibleItemNotRegistered] BIT NOT NULL DEFAULT 0,
    [OnlyCanceledItems] BIT NOT NULL DEFAULT 0,
    [OnlyDiffTickets] BIT NOT NULL DEFAULT 0,
    [OnlyCanceledTickets] BIT NOT NULL DEFAULT 0,
    [OnlyDemagnetize] BIT NOT NULL DEFAULT 0,
    [OnlyReturnedPayments] BIT NOT NULL DEFAULT 0,
    [OnlyDiffItems] BIT NOT NULL DEFAULT 0,
    [OnlyPriceQueries] BIT NOT NULL DEFAULT 0,
    [OnlyNonStandardItems] BIT NOT NULL DEFAULT 0
);

CREATE TABLE [FilterPos] (
    [FilterId] INT NOT NULL,
    [PosId] INT NOT NULL
);

CREATE TABLE [FilterProduct] (
    [FilterId] INT NOT NULL,
    [ProductCode] VARCHAR(50) NULL,
    [ProductName] VARCHAR(100) NULL,
    [Contained] BIT NOT NULL DEFAULT 1
);

CREATE TABLE [FilterEvent] (
    [FilterId] INT NOT NULL,
    [EventId] INT NOT NULL
);

CREATE TABLE [Event] (
    [EventId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PosId] INT NOT NULL,
    [Start] DATETIME NOT NULL,
    [EventType] INT NOT NULL,
    [OperatorId] INT NULL,
    [SupervisorId] INT NULL,
    [CustomerId] INT NULL,
    [Code] INT NULL,
    [EvaluationId] INT NOT NULL DEFAULT 0,
    [ExternalEventId] INT NULL
);

CREATE TABLE [Detail] (
    [DetailId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EventId] INT NOT NULL,
    [DetailType] INT NOT NULL,
    [When] DATETIME NOT NULL,
    [Seq] INT NULL,
    [ProductId] VARCHAR(50) NULL,
    [Name] VARCHAR(100) NULL,
    [Quant] DECIMAL(18,3) NULL,
    [Value] DECIMAL(18,2) NULL,
    [Description] VARCHAR(300) NULL,
    [ExtraId] INT NULL,
    [SupervisorId] INT NULL,
    [IsUnit] BIT NULL,
    [IsScanned] BIT NULL,
    [MustIgnore] BIT NULL
);

CREATE TABLE [Video] (
    [VideoID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EventId] INT NOT NULL,
    [VideoStart] DATETIME NOT NULL,
    [VideoEnd] DATETIME NOT NULL,
    [FilePath] VARCHAR(500) NOT NULL
);

CREATE TABLE [JobPosition] (
    [PositionId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] VARCHAR(100) NOT NULL
);

CREATE TABLE [Operator] (
    [OperatorId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] VARCHAR(100) NOT NULL,
    [Code] VARCHAR(50) NULL,
    [StoreId] INT NULL,
    [Gender] INT NULL,
    [MaritalStatus] INT NULL,
    [AgeRange] INT NULL,
    [ChildrenNumber] INT NULL,
    [StartDate] DATETIME NULL,
    [AdmissionDate] DATETIME NULL,
    [Position] INT NULL
);

CREATE TABLE [Customer] (
    [CustomerId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] VARCHAR(100) NOT NULL,
    [Code] VARCHAR(50) NULL
);

CREATE TABLE [Supervisor] (
    [SupervisorId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] VARCHAR(100) NOT NULL,
    [Code] VARCHAR(50) NULL
);

CREATE TABLE [Configuration] (
    [LastValidatedVersion] INT NOT NULL DEFAULT 0,
    [DatabaseVersion] DATETIME NOT NULL
);

CREATE TABLE [Evaluation] (
    [EvaluationId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] VARCHAR(100) NOT NULL,
    [LifeTime] INT NOT NULL DEFAULT 0,
    [IsActive] BIT NOT NULL DEFAULT 1
);

-- The evaluations of FixedDatabaseIDs: PendingEvaluationId (-1) and NotClassifiedEvaluationId (0).
SET IDENTITY_INSERT [Evaluation] ON;
INSERT INTO [Evaluation] ([EvaluationId], [Name], [LifeTime], [IsActive]) VALUES (-1, 'Pendente', 0, 1);
INSERT INTO [Evaluation] ([EvaluationId], [Name], [LifeTime], [IsActive]) VALUES (0, 'Não classificado', 0, 1);
SET IDENTITY_INSERT [Evaluation] OFF;

INSERT INTO [Configuration] ([LastValidatedVersion], [DatabaseVersion]) VALUES (0, CONVERT(datetime, '2016-03-01 00:00:00', 120));
