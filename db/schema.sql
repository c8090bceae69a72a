-- MariaDB 10.11 schema of the CRM: every crm* table and column the code in src/ reads or writes,
-- the instance table crmInstances, and the first data (instance 0 and the first administrator).
-- Run once against a new server: mariadb -uroot < db/schema.sql
--
-- Types follow what the code casts the values to:
--   ids are signed INT (read with (int) / as int?); flags are BOOLEAN (TINYINT(1), read as bool);
--   enum columns (LeadStatus, CommentType, Type) are INT; long text is LONGTEXT; binary data LONGBLOB.
-- Columns that no INSERT names but the code casts to bool/int are NOT NULL with a default.
-- No foreign keys: several delete paths in the code leave child rows behind (custom values on
-- DeleteProject, attachments on comment deletes, task comments on user delete).

SET NAMES utf8mb4;

CREATE DATABASE zendebex CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE USER 'crm'@'127.0.0.1' IDENTIFIED BY 'crm';
CREATE USER 'crm'@'localhost' IDENTIFIED BY 'crm';
GRANT ALL PRIVILEGES ON zendebex.* TO 'crm'@'127.0.0.1';
GRANT ALL PRIVILEGES ON zendebex.* TO 'crm'@'localhost';

USE zendebex;

SET default_storage_engine = InnoDB;

-- Instances (NorviNix.Instance). Instance 0 is the self-hosted installation.
CREATE TABLE crmInstances (
	InstanceID     INT NOT NULL,
	Name           VARCHAR(100) NOT NULL,
	CustomDomain   VARCHAR(255) NULL,
	CustomerID     INT NOT NULL DEFAULT 0,
	IsTrial        BOOLEAN NOT NULL DEFAULT 1,
	ExpirationDate DATETIME NOT NULL,
	PRIMARY KEY (InstanceID),
	KEY IX_crmInstances_Name (Name),
	KEY IX_crmInstances_CustomDomain (CustomDomain)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- One row per instance. Settings.cs inserts only InstanceID and AutoLoginSharedSecret and then casts
-- the other flag/number columns with (bool)/(int), so those are NOT NULL with defaults.
CREATE TABLE crmSettings (
	InstanceID                           INT NOT NULL,
	FromAddress                          VARCHAR(255) NULL,
	SMTPServer                           VARCHAR(255) NULL,
	SMTPAuthRequired                     BOOLEAN NOT NULL DEFAULT 0,
	SMTPUserName                         VARCHAR(255) NULL,
	SMTPPassword                         VARCHAR(255) NULL,
	SMTPPort                             INT NOT NULL DEFAULT 25,
	SMTPUseSSL                           BOOLEAN NOT NULL DEFAULT 0,
	AllowUserRegistration                BOOLEAN NOT NULL DEFAULT 0,
	Lang                                 VARCHAR(50) NULL,         -- culture name; NULL/"" = invariant
	MaxAttachSize                        INT NOT NULL DEFAULT 2048, -- KB (Attachments.cs multiplies by 1024)
	LogoImage                            LONGBLOB NULL,            -- NULL = default logo
	HeaderBGColor                        VARCHAR(20) NULL,         -- blank -> "000000" in code
	MenuBarBGColor                       VARCHAR(20) NULL,         -- blank -> "FF7700"
	UseDefaultSmtp                       BOOLEAN NOT NULL DEFAULT 0,
	ServerTimeOffset                     INT NOT NULL DEFAULT 0,   -- hours
	MenuBarTabColor                      VARCHAR(20) NULL,         -- blank -> "D5783A"
	MailCheckerEnabled                   BOOLEAN NOT NULL DEFAULT 0,
	MailCheckerInterval                  INT NOT NULL DEFAULT 0,   -- seconds; 0 -> 600 in code
	MailCheckerPOPServer                 VARCHAR(255) NULL,
	MailCheckerPOPPort                   INT NOT NULL DEFAULT 110,
	MailCheckerPOPLogin                  VARCHAR(255) NULL,
	MailCheckerPOPPassword               VARCHAR(255) NULL,
	MailCheckerUseSSL                    BOOLEAN NOT NULL DEFAULT 0,
	ShowTagListAsMenu                    BOOLEAN NOT NULL DEFAULT 0,
	AutoLoginSharedSecret                VARCHAR(100) NULL,
	Title                                VARCHAR(255) NULL,
	MailCheckerIsImap                    BOOLEAN NOT NULL DEFAULT 0,
	ReplyToAddress                       VARCHAR(255) NULL,
	HDRootUrl                            VARCHAR(500) NULL,
	HDSharedKey                          VARCHAR(255) NULL,
	ShowEntitiesToSubscribersOnly        BOOLEAN NOT NULL DEFAULT 0,
	MailCheckerAllowUnregisteredContacts BOOLEAN NOT NULL DEFAULT 0,
	PRIMARY KEY (InstanceID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmUsers (
	UserID          INT NOT NULL AUTO_INCREMENT,
	InstanceID      INT NOT NULL,
	UserName        VARCHAR(255) NOT NULL,
	Email           VARCHAR(255) NULL,
	Password        VARCHAR(255) NULL,        -- lowercase hex MD5 (CryptoUtils.MD5Hash)
	FirstName       VARCHAR(255) NULL,
	LastName        VARCHAR(255) NULL,
	Phone           VARCHAR(100) NULL,
	Location        VARCHAR(255) NULL,
	Notes           LONGTEXT NULL,
	EmailSignature  LONGTEXT NULL,
	IsAdministrator BOOLEAN NOT NULL DEFAULT 0,
	Disabled        BOOLEAN NOT NULL DEFAULT 0,
	LastSeen        DATETIME NULL,
	IPAddress       VARCHAR(50) NULL,
	PRIMARY KEY (UserID),
	KEY IX_crmUsers_Instance_UserName (InstanceID, UserName),
	KEY IX_crmUsers_Instance_Email (InstanceID, Email)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- One row per user (deleted and re-inserted with every column).
CREATE TABLE crmUserGridColumns (
	UserID                        INT NOT NULL,
	ShowEmailColumn               BOOLEAN NOT NULL DEFAULT 0,
	ShowPhoneColumn               BOOLEAN NOT NULL DEFAULT 0,
	ShowFaxColumn                 BOOLEAN NOT NULL DEFAULT 0,
	ShowAddressColumn             BOOLEAN NOT NULL DEFAULT 0,
	ShowCityColumn                BOOLEAN NOT NULL DEFAULT 0,
	ShowStateColumn               BOOLEAN NOT NULL DEFAULT 0,
	ShowCountryColumn             BOOLEAN NOT NULL DEFAULT 0,
	ShowLastNoteColumn            BOOLEAN NOT NULL DEFAULT 1,
	ShowAssigneeColumn            BOOLEAN NOT NULL DEFAULT 1,
	CustomFieldsToShowInContacts  VARCHAR(4000) NULL,   -- FieldIDs joined with ';'
	CustomFieldsToShowInCompanies VARCHAR(4000) NULL,
	PRIMARY KEY (UserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmCompanies (
	CompanyID        INT NOT NULL AUTO_INCREMENT,
	InstanceID       INT NOT NULL,
	Name             VARCHAR(255) NOT NULL,
	Email            VARCHAR(255) NULL,
	Website          VARCHAR(500) NULL,
	Phone            VARCHAR(100) NULL,
	MobilePhone      VARCHAR(100) NULL,
	Fax              VARCHAR(100) NULL,
	Address1         VARCHAR(255) NULL,
	Address2         VARCHAR(255) NULL,
	City             VARCHAR(255) NULL,
	StateRegion      VARCHAR(255) NULL,
	Country          VARCHAR(255) NULL,
	PostalCode       VARCHAR(50) NULL,
	Comments         LONGTEXT NULL,
	AssignedToUserID INT NULL,
	LatestCommentID  INT NULL,
	PRIMARY KEY (CompanyID),
	KEY IX_crmCompanies_Instance_Name (InstanceID, Name),
	KEY IX_crmCompanies_Email (Email),
	KEY IX_crmCompanies_AssignedTo (AssignedToUserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- Contacts and leads (IsLead=1). LeadStatus is not in the INSERT and is unboxed as (LeadStatus)int:
-- default 0 = LeadStatus.None.
CREATE TABLE crmContacts (
	ContactID        INT NOT NULL AUTO_INCREMENT,
	InstanceID       INT NOT NULL,
	CompanyID        INT NULL,
	FirstName        VARCHAR(255) NULL,
	LastName         VARCHAR(255) NULL,
	Title            VARCHAR(255) NULL,
	Email            VARCHAR(255) NULL,
	Phone            VARCHAR(100) NULL,
	MobilePhone      VARCHAR(100) NULL,
	Fax              VARCHAR(100) NULL,
	Address1         VARCHAR(255) NULL,
	Address2         VARCHAR(255) NULL,
	City             VARCHAR(255) NULL,
	StateRegion      VARCHAR(255) NULL,
	Country          VARCHAR(255) NULL,
	PostalCode       VARCHAR(50) NULL,
	Comments         LONGTEXT NULL,
	IsLead           BOOLEAN NOT NULL DEFAULT 0,
	LeadStatus       INT NOT NULL DEFAULT 0,
	AssignedToUserID INT NULL,
	LatestCommentID  INT NULL,
	PRIMARY KEY (ContactID),
	KEY IX_crmContacts_Instance_IsLead (InstanceID, IsLead),
	KEY IX_crmContacts_Company (CompanyID),
	KEY IX_crmContacts_Email (Email),
	KEY IX_crmContacts_AssignedTo (AssignedToUserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmProjects (
	ProjectID        INT NOT NULL AUTO_INCREMENT,
	InstanceID       INT NOT NULL,
	Name             VARCHAR(255) NOT NULL,
	Value            DECIMAL(19,4) NULL,       -- money; read as decimal
	ValueCurrency    VARCHAR(10) NULL,         -- ISO 4217 code
	IsClosed         BOOLEAN NOT NULL DEFAULT 0,
	AssignedToUserID INT NULL,
	LatestCommentID  INT NULL,
	PRIMARY KEY (ProjectID),
	KEY IX_crmProjects_Instance_Name (InstanceID, Name),
	KEY IX_crmProjects_AssignedTo (AssignedToUserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- Notes, system entries and e-mails for companies, contacts and projects.
CREATE TABLE crmComments (
	CommentID   INT NOT NULL AUTO_INCREMENT,
	InstanceID  INT NOT NULL,
	CompanyID   INT NULL,
	ContactID   INT NULL,
	ProjectID   INT NULL,
	UserID      INT NULL,
	Body        LONGTEXT NULL,
	CommentType INT NOT NULL,                  -- CommentType enum
	CommentDate DATETIME NOT NULL,
	PRIMARY KEY (CommentID),
	KEY IX_crmComments_Instance (InstanceID),
	KEY IX_crmComments_Company (CompanyID),
	KEY IX_crmComments_Contact (ContactID),
	KEY IX_crmComments_Project (ProjectID),
	KEY IX_crmComments_User (UserID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmFileAttachments (
	FileID         INT NOT NULL AUTO_INCREMENT,
	CommentID      INT NOT NULL,
	FileName       VARCHAR(500) NOT NULL,
	FileData       LONGBLOB NULL,              -- NULL for Google Drive links
	GoogleDriveUrl VARCHAR(2000) NULL,
	PRIMARY KEY (FileID),
	KEY IX_crmFileAttachments_Comment (CommentID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmTags (
	TagID      INT NOT NULL AUTO_INCREMENT,
	InstanceID INT NOT NULL,
	Name       VARCHAR(255) NOT NULL,
	PRIMARY KEY (TagID),
	KEY IX_crmTags_Instance_Name (InstanceID, Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmCompanyTags (
	TagID     INT NOT NULL,
	CompanyID INT NOT NULL,
	PRIMARY KEY (TagID, CompanyID),
	KEY IX_crmCompanyTags_Company (CompanyID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmContactTags (
	TagID     INT NOT NULL,
	ContactID INT NOT NULL,
	PRIMARY KEY (TagID, ContactID),
	KEY IX_crmContactTags_Contact (ContactID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmProjectTags (
	TagID     INT NOT NULL,
	ProjectID INT NOT NULL,
	PRIMARY KEY (TagID, ProjectID),
	KEY IX_crmProjectTags_Project (ProjectID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- At most one image per company / contact (deleted, then inserted).
CREATE TABLE crmCompanyImages (
	CompanyID     INT NOT NULL,
	ImageFileName VARCHAR(500) NOT NULL,
	ImageFileData LONGBLOB NOT NULL,
	PRIMARY KEY (CompanyID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmContactImages (
	ContactID     INT NOT NULL,
	ImageFileName VARCHAR(500) NOT NULL,
	ImageFileData LONGBLOB NOT NULL,
	PRIMARY KEY (ContactID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- Recently viewed items (5 per user). Rows are inserted without ViewDate; milliseconds are kept,
-- as in SQL Server's datetime, so deleting the oldest row by its ViewDate removes that one row.
CREATE TABLE crmCompanyViewHistory (
	UserID    INT NOT NULL,
	CompanyID INT NOT NULL,
	ViewDate  DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
	KEY IX_crmCompanyViewHistory_User (UserID, CompanyID),
	KEY IX_crmCompanyViewHistory_Company (CompanyID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmContactViewHistory (
	UserID    INT NOT NULL,
	ContactID INT NOT NULL,
	ViewDate  DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
	KEY IX_crmContactViewHistory_User (UserID, ContactID),
	KEY IX_crmContactViewHistory_Contact (ContactID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmProjectViewHistory (
	UserID    INT NOT NULL,
	ProjectID INT NOT NULL,
	ViewDate  DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
	KEY IX_crmProjectViewHistory_User (UserID, ProjectID),
	KEY IX_crmProjectViewHistory_Project (ProjectID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmCompanySubscribers (
	UserID    INT NOT NULL,
	CompanyID INT NOT NULL,
	PRIMARY KEY (UserID, CompanyID),
	KEY IX_crmCompanySubscribers_Company (CompanyID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmContactSubscribers (
	UserID    INT NOT NULL,
	ContactID INT NOT NULL,
	PRIMARY KEY (UserID, ContactID),
	KEY IX_crmContactSubscribers_Contact (ContactID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmProjectSubscribers (
	UserID    INT NOT NULL,
	ProjectID INT NOT NULL,
	PRIMARY KEY (UserID, ProjectID),
	KEY IX_crmProjectSubscribers_Project (ProjectID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmProjectCompanies (
	ProjectID INT NOT NULL,
	CompanyID INT NOT NULL,
	PRIMARY KEY (ProjectID, CompanyID),
	KEY IX_crmProjectCompanies_Company (CompanyID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmProjectContacts (
	ProjectID INT NOT NULL,
	ContactID INT NOT NULL,
	PRIMARY KEY (ProjectID, ContactID),
	KEY IX_crmProjectContacts_Contact (ContactID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmCustomFields (
	FieldID          INT NOT NULL AUTO_INCREMENT,
	InstanceID       INT NOT NULL,
	FieldName        VARCHAR(255) NOT NULL,
	Type             INT NOT NULL,             -- CustomFieldType
	Mandatory        BOOLEAN NOT NULL DEFAULT 0,
	OrderByNumber    INT NOT NULL DEFAULT 0,
	UsedForCompanies BOOLEAN NOT NULL DEFAULT 0,
	UsedForContacts  BOOLEAN NOT NULL DEFAULT 0,
	UsedForProjects  BOOLEAN NOT NULL DEFAULT 0,
	PRIMARY KEY (FieldID),
	KEY IX_crmCustomFields_Instance (InstanceID, OrderByNumber)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmCustomFieldOptions (
	OptionID    INT NOT NULL AUTO_INCREMENT,
	FieldID     INT NOT NULL,
	OptionValue VARCHAR(255) NOT NULL,
	PRIMARY KEY (OptionID),
	KEY IX_crmCustomFieldOptions_Field (FieldID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- Value holds text, an OptionID as text, or a date as text (the queries CAST it to int / datetime).
CREATE TABLE crmCustomFieldCompanyValues (
	CompanyID INT NOT NULL,
	FieldID   INT NOT NULL,
	Value     LONGTEXT NULL,
	PRIMARY KEY (CompanyID, FieldID),
	KEY IX_crmCustomFieldCompanyValues_Field (FieldID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmCustomFieldContactValues (
	ContactID INT NOT NULL,
	FieldID   INT NOT NULL,
	Value     LONGTEXT NULL,
	PRIMARY KEY (ContactID, FieldID),
	KEY IX_crmCustomFieldContactValues_Field (FieldID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmCustomFieldProjectValues (
	ProjectID INT NOT NULL,
	FieldID   INT NOT NULL,
	Value     LONGTEXT NULL,
	PRIMARY KEY (ProjectID, FieldID),
	KEY IX_crmCustomFieldProjectValues_Field (FieldID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- Tasks (BusinessLayer/Tasks.cs). UserID is the creator.
CREATE TABLE crmTasks (
	TaskID           INT NOT NULL AUTO_INCREMENT,
	InstanceID       INT NOT NULL DEFAULT 0,
	UserID           INT NULL,
	AssignedToUserID INT NULL,
	CompanyID        INT NULL,
	ContactID        INT NULL,
	ProjectID        INT NULL,
	TaskText         LONGTEXT NULL,
	DueDate          DATETIME NULL,
	IsCompleted      BOOLEAN NOT NULL DEFAULT 0,
	SendReminder     BOOLEAN NOT NULL DEFAULT 0,
	ReminderSent     BOOLEAN NOT NULL DEFAULT 0,
	CreationDate     DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
	PRIMARY KEY (TaskID),
	KEY IX_crmTasks_Instance (InstanceID),
	KEY IX_crmTasks_User (UserID),
	KEY IX_crmTasks_AssignedTo (AssignedToUserID),
	KEY IX_crmTasks_Company (CompanyID),
	KEY IX_crmTasks_Contact (ContactID),
	KEY IX_crmTasks_Project (ProjectID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE crmTaskComments (
	CommentID INT NOT NULL AUTO_INCREMENT,
	TaskID    INT NOT NULL,
	UserID    INT NULL,
	Body      LONGTEXT NULL,
	Date      DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
	PRIMARY KEY (CommentID),
	KEY IX_crmTaskComments_Task (TaskID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- First data.
-- Instance 0: a trial that expires 30 days after this row is made. Its crmSettings row is created
-- by Settings.cs on first use (it adds one for every instance id that has none).
INSERT INTO crmInstances (InstanceID, Name, CustomDomain, CustomerID, IsTrial, ExpirationDate)
VALUES (0, 'default', NULL, 0, 1, NOW() + INTERVAL 30 DAY);

-- The first administrator: admin / admin. The password is stored as User.AddNewUser stores it,
-- CryptoUtils.MD5Hash(password): lowercase hex MD5 of the UTF-8 bytes.
INSERT INTO crmUsers (UserName, Email, Password, FirstName, LastName, Phone, Location, InstanceID, Notes, IsAdministrator, Disabled)
VALUES ('admin', 'admin@localhost', '21232f297a57a5a743894a0e4a801fc3', '', '', '', '', 0, '', 1, 0);  -- MD5('admin')
