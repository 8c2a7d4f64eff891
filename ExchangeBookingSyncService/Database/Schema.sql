-- The booking database as the service uses it: every table and column its SQL reads or writes.
-- Plain T-SQL for SQL Server and for its stand-in (stubs/SqlServer).

CREATE TABLE [configuration] (
    [fieldname] nvarchar(100) NOT NULL PRIMARY KEY,
    [fieldvalue] nvarchar(max) NULL,
    [description] nvarchar(255) NULL
);

CREATE TABLE [SchemaInfo] (
    [Version] int NOT NULL PRIMARY KEY
);

INSERT INTO [SchemaInfo] ([Version]) VALUES (134);

-- Times are UTC.
CREATE TABLE [reservation] (
    [reservation_id] int NOT NULL PRIMARY KEY,
    [outlook_entry_id] nvarchar(512) NULL,
    [TemporaryAppointmentId] nvarchar(512) NULL,
    [outlook_org_start_date] datetime NULL,
    [owner_user_id] int NOT NULL,
    [start_time] datetime NOT NULL,
    [end_time] datetime NOT NULL,
    [name] nvarchar(255) NULL,
    [is_private] bit NOT NULL DEFAULT 0,
    [deleted] bit NOT NULL DEFAULT 0,
    [ExchangeOrganizerSmtpAddress] nvarchar(320) NULL
);

CREATE TABLE [reservationparticipant] (
    [reservation_id] int NOT NULL,
    [participant_id] int NOT NULL,
    PRIMARY KEY ([reservation_id], [participant_id])
);

-- is_outlook_participant is an int: the code compares it with 1.
CREATE TABLE [participant] (
    [participant_id] int NOT NULL PRIMARY KEY,
    [email] nvarchar(320) NOT NULL,
    [exchange_mail] nvarchar(320) NULL,
    [is_outlook_participant] int NOT NULL DEFAULT 0
);

-- One row per Exchange resource mailbox.
CREATE TABLE [resource] (
    [ExchangeEmailAddress] nvarchar(320) NOT NULL PRIMARY KEY
);

CREATE TABLE [ExchangeAppointmentId] (
    [EwsId] varchar(512) NOT NULL PRIMARY KEY,
    [CleanGlobalObjectId] varchar(512) NULL,
    [OriginalOccurrenceStartTime] datetime2 NULL,
    [MailboxSmtpAddress] nvarchar(320) NULL,
    [IsDeleted] bit NOT NULL DEFAULT 0
);

CREATE INDEX [IX_ExchangeAppointmentId_CleanGlobalObjectId] ON [ExchangeAppointmentId] ([CleanGlobalObjectId]);

CREATE TABLE [UserCalendarMonitor] (
    [PrimarySmtpAddress] nvarchar(320) NOT NULL PRIMARY KEY,
    [SyncState] nvarchar(max) NULL,
    [SyncStateRecordedAt] datetime NULL,
    [ErrorStateReason] nvarchar(max) NULL,
    [ErrorStateFirstRecordedAt] datetime NULL,
    [LastCalendarActivityRecordedAt] datetime NULL,
    [SubscriptionId] nvarchar(512) NULL,
    [SubscriptionGroup] nvarchar(255) NULL
);

-- The EWS service accounts (EwsConfiguration.LoadFromDatabase); Version is an ExchangeVersion name.
CREATE TABLE [EwsServiceAccount] (
    [Id] int NOT NULL PRIMARY KEY,
    [Url] nvarchar(512) NULL,
    [Version] nvarchar(50) NULL,
    [UseOAuth] bit NOT NULL DEFAULT 0,
    [UserName] nvarchar(255) NULL,
    [Password] nvarchar(255) NULL,
    [Domain] nvarchar(255) NULL,
    [ClientId] nvarchar(255) NULL,
    [TenantId] nvarchar(255) NULL,
    [Certificate] varbinary(max) NULL,
    [CertificatePassword] nvarchar(255) NULL
);
