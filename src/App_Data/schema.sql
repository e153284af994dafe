-- Schema of the tables that the project's own SQL names (scheduler jobs, the information table, the
-- metadata catalog and its merge procedure), in their plainest form for MariaDB, with a few seed rows.
-- Load it into an empty database:  mariadb -u root privato < schema.sql

CREATE TABLE BIZAGIINFO (
    infoKey   VARCHAR(100) NOT NULL PRIMARY KEY,
    infoValue VARCHAR(4000) NULL
);

CREATE TABLE JOBTYPE (
    idJobType   INT NOT NULL PRIMARY KEY,
    jobTypeName VARCHAR(50) NOT NULL
);

CREATE TABLE JOB (
    idJob           INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    jobName         VARCHAR(50) NOT NULL,
    jobDescription  VARCHAR(100) NULL,
    jobType         INT NOT NULL,
    jobCreationDate DATETIME NULL,
    jobEnabled      BOOLEAN NOT NULL DEFAULT 1,
    idCreatorUser   INT NULL,
    jobNextRunTime  DATETIME NULL,
    idCase          INT NULL,
    idWorkItem      BIGINT NULL,
    DELETED         BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE JOBLOG (
    idJobLog         INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    idJob            INT NOT NULL,
    jobExecutionDate DATETIME NOT NULL,
    jobLogResult     VARCHAR(400) NULL
);

CREATE TABLE BABIZAGICATALOG (
    guidObject         VARCHAR(36) NOT NULL PRIMARY KEY,
    guidObjectParent   VARCHAR(36) NULL,
    objName            VARCHAR(255) NULL,
    objType            BIGINT NULL,
    objTypeName        VARCHAR(100) NULL,
    deployOnParent     INT NULL,
    modifiedDate       DATETIME NULL,
    modifiedByUser     VARCHAR(255) NULL,
    mtdVersion         INT NULL,
    objContent         LONGBLOB NULL,
    objContentResolved LONGBLOB NULL,
    rootObject         VARCHAR(36) NULL,
    changesetId        INT NULL,
    deleted            INT NOT NULL DEFAULT 0,
    contentFormat      INT NULL
);

CREATE TABLE BACATALOGREFERENCE (
    rootObject       VARCHAR(36) NULL,
    guidPointer      VARCHAR(36) NOT NULL,
    guidObjectRef    VARCHAR(36) NOT NULL,
    guidObjectTarget VARCHAR(36) NOT NULL,
    deleted          INT NOT NULL DEFAULT 0,
    PRIMARY KEY (guidObjectRef, guidPointer, guidObjectTarget)
);

CREATE TABLE BATAGVALUE (
    rootObject   VARCHAR(36) NULL,
    tagType      VARCHAR(36) NULL,
    tagName      VARCHAR(255) NOT NULL,
    taggedObject VARCHAR(36) NOT NULL,
    value        VARCHAR(4000) NULL,
    deleted      INT NOT NULL DEFAULT 0,
    PRIMARY KEY (taggedObject, tagName)
);

CREATE TABLE BALOCALIZATION (
    idObject   VARCHAR(36) NOT NULL,
    uri        VARCHAR(255) NOT NULL,
    objContent LONGTEXT NULL,
    PRIMARY KEY (idObject, uri)
);

CREATE TABLE BACATALOGINDEXEDOBJECTS (
    rootObject VARCHAR(36) NULL,
    name       VARCHAR(255) NOT NULL,
    sourceGuid VARCHAR(36) NOT NULL,
    targetGuid VARCHAR(36) NOT NULL,
    deleted    INT NOT NULL DEFAULT 0,
    PRIMARY KEY (name, sourceGuid, targetGuid)
);

-- Merges a deployment package into the catalog. The data provider hands the package's tables over as
-- temporary tables (ObjectCatalog, ObjectReferences, ObjectTags, ObjectLocalization, ObjectIndexObj);
-- rows marked deleted = 1 are removed, the others inserted or replaced.
DELIMITER //
CREATE PROCEDURE spBA_SQL_PrirenorCatalogMerge()
BEGIN
    DELETE c FROM BABIZAGICATALOG c JOIN ObjectCatalog o ON o.guidObject = c.guidObject WHERE o.deleted = 1;
    INSERT INTO BABIZAGICATALOG (guidObject, guidObjectParent, objName, objType, objTypeName, deployOnParent,
        modifiedDate, modifiedByUser, mtdVersion, objContent, objContentResolved, rootObject, changesetId, deleted, contentFormat)
    SELECT guidObject, guidObjectParent, objName, objType, objTypeName, deployOnParent, modifiedDate, modifiedByUser,
        mtdVersion, objContent, objContentResolved, rootObject, changesetId, 0, contentFormat
    FROM ObjectCatalog WHERE COALESCE(deleted, 0) <> 1
    ON DUPLICATE KEY UPDATE guidObjectParent = VALUES(guidObjectParent), objName = VALUES(objName), objType = VALUES(objType),
        objTypeName = VALUES(objTypeName), deployOnParent = VALUES(deployOnParent), modifiedDate = VALUES(modifiedDate),
        modifiedByUser = VALUES(modifiedByUser), mtdVersion = VALUES(mtdVersion), objContent = VALUES(objContent),
        objContentResolved = VALUES(objContentResolved), rootObject = VALUES(rootObject), changesetId = VALUES(changesetId),
        deleted = 0, contentFormat = VALUES(contentFormat);

    DELETE r FROM BACATALOGREFERENCE r JOIN ObjectReferences o
        ON o.guidObjectRef = r.guidObjectRef AND o.guidPointer = r.guidPointer AND o.guidObjectTarget = r.guidObjectTarget
        WHERE o.deleted = 1;
    INSERT INTO BACATALOGREFERENCE (rootObject, guidPointer, guidObjectRef, guidObjectTarget, deleted)
    SELECT rootObject, guidPointer, guidObjectRef, guidObjectTarget, 0 FROM ObjectReferences WHERE COALESCE(deleted, 0) <> 1
    ON DUPLICATE KEY UPDATE rootObject = VALUES(rootObject), deleted = 0;

    DELETE t FROM BATAGVALUE t JOIN ObjectTags o ON o.taggedObject = t.taggedObject AND o.tagName = t.tagName WHERE o.deleted = 1;
    INSERT INTO BATAGVALUE (rootObject, tagType, tagName, taggedObject, value, deleted)
    SELECT rootObject, tagType, tagName, taggedObject, value, 0 FROM ObjectTags WHERE COALESCE(deleted, 0) <> 1
    ON DUPLICATE KEY UPDATE rootObject = VALUES(rootObject), tagType = VALUES(tagType), value = VALUES(value), deleted = 0;

    INSERT INTO BALOCALIZATION (idObject, uri, objContent)
    SELECT idObject, uri, objContent FROM ObjectLocalization
    ON DUPLICATE KEY UPDATE objContent = VALUES(objContent);

    DELETE i FROM BACATALOGINDEXEDOBJECTS i JOIN ObjectIndexObj o
        ON o.name = i.name AND o.sourceGuid = i.sourceGuid AND o.targetGuid = i.targetGuid WHERE o.deleted = 1;
    INSERT INTO BACATALOGINDEXEDOBJECTS (rootObject, name, sourceGuid, targetGuid, deleted)
    SELECT rootObject, name, sourceGuid, targetGuid, 0 FROM ObjectIndexObj WHERE COALESCE(deleted, 0) <> 1
    ON DUPLICATE KEY UPDATE rootObject = VALUES(rootObject), deleted = 0;
END //
DELIMITER ;

-- Seed rows.
INSERT INTO BIZAGIINFO (infoKey, infoValue) VALUES
    ('Environment', 'Development'),
    ('CurrentEnvironment', 'Development'),
    ('PrirenorEnvironmentType', 'Development'),
    ('ProjectName', 'PrivaTo'),
    ('VersionClass', '11.2.5'),
    ('CreationDate', '2026-01-15 10:00:00'),
    ('CreationBy', 'admin'),
    ('InternalId', '7c9e6679-7425-40de-944b-e07fc1f90ae7'),
    ('AvoidProjectVersionUpgrade', 'false'),
    ('LastUpdateDateAndTime', '2026-11-01 08:00:00'),
    ('CustomXml', ''),
    ('MaintenanceMode', '0'),
    ('DualReleaseEnabled', 'false'),
    ('PrirenorMetadataVersion', '1');

INSERT INTO JOBTYPE (idJobType, jobTypeName) VALUES
    (1, 'Timer'),
    (2, 'AsynchronousActivity'),
    (3, 'Replication'),
    (4, 'Notification'),
    (5, 'Custom');

INSERT INTO JOB (idJob, jobName, jobDescription, jobType, jobCreationDate, jobEnabled, idCreatorUser, jobNextRunTime, idCase, idWorkItem, DELETED) VALUES
    (1, 'ApproveReminder', 'Reminds the approver of case 101', 1, '2026-11-02 09:05:00', 1, 2, '2099-01-01 08:00:00', 101, 1002, 0),
    (2, 'ShipTimer', 'Ship timer of case 102', 1, '2026-11-20 15:31:00', 1, 1, NULL, 102, 1003, 0),
    (3, 'SyncCountries', 'Replicates the Country parameter entity', 3, '2026-10-01 00:00:00', 0, 1, '2099-06-01 02:00:00', NULL, NULL, 0),
    (4, 'OldNotification', 'Deleted notification job', 4, '2026-09-01 00:00:00', 1, 1, '2099-01-01 00:00:00', NULL, NULL, 1);

INSERT INTO JOBLOG (idJob, jobExecutionDate, jobLogResult) VALUES
    (2, '2026-11-21 15:31:00', 'Executed'),
    (3, '2026-11-30 02:00:00', 'Executed');

INSERT INTO BABIZAGICATALOG (guidObject, guidObjectParent, objName, objType, objTypeName, deployOnParent, modifiedDate,
    modifiedByUser, mtdVersion, objContent, rootObject, changesetId, deleted, contentFormat) VALUES
    ('e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01', NULL, 'PurchaseOrder', 1, 'Entity', 0, '2026-11-01 08:00:00', 'admin', 1,
     CAST(CONVERT('{"name":"PurchaseOrder","displayName":"Purchase order"}' USING utf16le) AS BINARY),
     'e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01', 1, 0, 0),
    ('e1e2e3e4-0002-4a1b-8c2d-3e4f5a6b7c02', NULL, 'Country', 1, 'Entity', 0, '2026-11-01 08:00:00', 'admin', 1,
     CAST(CONVERT('{"name":"Country","displayName":"Country"}' USING utf16le) AS BINARY),
     'e1e2e3e4-0002-4a1b-8c2d-3e4f5a6b7c02', 1, 0, 0);

INSERT INTO BACATALOGREFERENCE (rootObject, guidPointer, guidObjectRef, guidObjectTarget, deleted) VALUES
    ('e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01', 'b0000001-0001-4a1b-8c2d-3e4f5a6b7c01', 'e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01', 'e1e2e3e4-0002-4a1b-8c2d-3e4f5a6b7c02', 0);
