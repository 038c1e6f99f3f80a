-- AudioService database (PostgreSQL; reached through the SQL Server stand-in in stubs/SqlServer).
-- One function in schema dbo per stored procedure the programs call, named exactly as called, with
-- arguments named as the programs' SqlParameters without '@'. A function with OUT arguments answers
-- the output parameters; one that RETURNS SETOF refcursor answers one result set per cursor.
-- Re-runnable: tables and types are created when missing, the functions dropped and created again.

CREATE SCHEMA IF NOT EXISTS dbo;

DO $$ DECLARE f regprocedure; BEGIN
    FOR f IN SELECT p.oid FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE n.nspname = 'dbo' LOOP
        EXECUTE 'DROP FUNCTION ' || f;
    END LOOP;
END $$;

-- Tables -----------------------------------------------------------------------------------------

CREATE TABLE IF NOT EXISTS dbo."tbl_MachineDetails" (
    "Id"           serial PRIMARY KEY,
    "Machine_Name" text NOT NULL,
    "Service_Url"  text NOT NULL,
    "PortNumber"   int,
    "Metadata_Url" text,
    "Remarks"      text,
    "CreatedBy"    text,
    "CreatedOn"    timestamp
);

CREATE TABLE IF NOT EXISTS dbo."tbl_AudioInputDevices" (
    "Id"                 serial PRIMARY KEY,
    "ProductGuid"        text NOT NULL,
    "FriendlyName"       text,
    "DeviceFriendlyName" text,
    "DeviceState"        text,
    "SampleRate"         text,
    "Channels"           int
);

-- Scheduled recording tasks of the admin console; read by the recording service.
CREATE TABLE IF NOT EXISTS dbo."tbl_RecordingDetails" (
    "Id"                serial PRIMARY KEY,
    "Task_Name"         text NOT NULL,
    "Audio_Device_Name" text,
    "Audio_Device_GUID" text NOT NULL,
    "OutputFilepath"    text,
    "Samplerate"        int,
    "Channel"           int,
    "Format"            text,
    "Limit_in_seconds"  int,
    "Start_Time"        text,
    "Machine_Id"        int REFERENCES dbo."tbl_MachineDetails"("Id"),
    "PortNumber"        int
);

CREATE TABLE IF NOT EXISTS dbo."tblEmployee" (
    "Id"       serial PRIMARY KEY,
    "UserName" text NOT NULL UNIQUE,
    "Password" text NOT NULL,
    "UserRole" text
);

CREATE TABLE IF NOT EXISTS dbo."tblServerSetting" (
    "Id"                serial PRIMARY KEY,
    "FriendlyName"      text NOT NULL UNIQUE,
    "Address"           text,
    "Port"              text,
    "ActiveMode"        boolean NOT NULL DEFAULT false,
    "Username"          text,
    "Password"          text,
    "StartingDirectory" text,
    "AllowRename"       boolean NOT NULL DEFAULT false,
    "LoginUser"         int
);

CREATE TABLE IF NOT EXISTS dbo."tbl_Audio" (
    "AudioId"   serial PRIMARY KEY,
    "Title"     text,
    "Artist"    text,
    "Album"     text,
    "Reference" text,
    "AudioFile" bytea,
    "CreatedOn" timestamp DEFAULT now()
);

CREATE TABLE IF NOT EXISTS dbo."tbl_AudioEvents" (
    "EventId"     serial PRIMARY KEY,
    "AudioId"     int REFERENCES dbo."tbl_Audio"("AudioId") ON DELETE CASCADE,
    "EventName"   text,
    "Startoffset" text,
    "Endoffset"   text
);

-- The web portal's first sign-in user (README: admin / Admin@123).
INSERT INTO dbo."tblEmployee" ("UserName", "Password", "UserRole")
SELECT 'admin', 'Admin@123', 'Admin'
WHERE NOT EXISTS (SELECT 1 FROM dbo."tblEmployee" WHERE "UserName" = 'admin');

-- Table types of the table-valued parameters (columns in the order the DataTable sends them).
DO $$ BEGIN
    CREATE TYPE dbo."tblUser" AS ("Id" int, "UserName" text, "Password" text, "UserRole" text);
EXCEPTION WHEN duplicate_object THEN NULL; END $$;
DO $$ BEGIN
    CREATE TYPE dbo."tblFTPServerSettings" AS ("Id" int, "FriendlyName" text, "Address" text, "Port" text,
        "ActiveMode" boolean, "Username" text, "Password" text, "StartingDirectory" text, "AllowRename" boolean, "LoginUser" int);
EXCEPTION WHEN duplicate_object THEN NULL; END $$;

-- Admin console (001): recording instances (machines) and audio devices ---------------------------

-- Column order matters: the grid hides columns 0, 4 and 6 and adds Edit/Delete at 8 and 9.
CREATE OR REPLACE FUNCTION dbo."Qry_MachineDetails"()
RETURNS SETOF dbo."tbl_MachineDetails"
LANGUAGE sql AS $$ SELECT * FROM dbo."tbl_MachineDetails" ORDER BY "Id"; $$;

CREATE OR REPLACE FUNCTION dbo."Qry_GetMachineDetailsById"("Id" int)
RETURNS SETOF dbo."tbl_MachineDetails"
LANGUAGE sql AS $$ SELECT * FROM dbo."tbl_MachineDetails" m WHERE m."Id" = $1; $$;

-- mode: Add, Update/Edit or Delete. Answers one row with Result = 'Success' or the reason it refused.
CREATE OR REPLACE FUNCTION dbo."SP_SaveMachineDetails"(
    "mode" text, "Id" int, "Machine_Name" text DEFAULT NULL, "Metadata_Url" text DEFAULT NULL,
    "Service_Url" text DEFAULT NULL, "PortNumber" int DEFAULT NULL, "Remarks" text DEFAULT NULL,
    "CreatedBy" text DEFAULT NULL, "CreatedOn" timestamp DEFAULT NULL)
RETURNS TABLE ("Result" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE p_id int := $2; p_name text := $3;
BEGIN
    IF "mode" = 'Delete' THEN
        IF EXISTS (SELECT 1 FROM dbo."tbl_RecordingDetails" WHERE "Machine_Id" = p_id) THEN
            RETURN QUERY SELECT 'This machine is used by recording tasks.'; RETURN;
        END IF;
        DELETE FROM dbo."tbl_MachineDetails" WHERE "Id" = p_id;
    ELSIF EXISTS (SELECT 1 FROM dbo."tbl_MachineDetails" WHERE lower("Machine_Name") = lower(p_name)
                  AND ("mode" = 'Add' OR "Id" <> p_id)) THEN
        RETURN QUERY SELECT 'Machine name already exists!'; RETURN;
    ELSIF "mode" = 'Add' THEN
        INSERT INTO dbo."tbl_MachineDetails" ("Machine_Name", "Service_Url", "PortNumber", "Metadata_Url", "Remarks", "CreatedBy", "CreatedOn")
        VALUES (p_name, $5, $6, $4, $7, $8, $9);
    ELSE
        UPDATE dbo."tbl_MachineDetails" SET "Machine_Name" = p_name, "Service_Url" = $5, "PortNumber" = $6,
            "Metadata_Url" = $4, "Remarks" = $7 WHERE "Id" = p_id;
    END IF;
    RETURN QUERY SELECT 'Success';
END $$;

CREATE OR REPLACE FUNCTION dbo."Qry_GetAudioInputDeviceDetails"()
RETURNS TABLE ("Id" int, "ProductGuid" text, "FriendlyName" text, "DeviceFriendlyName" text,
               "DeviceState" text, "SampleRate" text, "Channels" int)
LANGUAGE sql AS $$
    SELECT "Id", "ProductGuid", "FriendlyName", "DeviceFriendlyName", "DeviceState", "SampleRate", "Channels"
    FROM dbo."tbl_AudioInputDevices" ORDER BY "Id";
$$;

-- One page (1-based) of the task grid; Id, Audio_Device_GUID and Machine_Id load a task back for editing.
CREATE OR REPLACE FUNCTION dbo."Qry_GetAudioRecordingDetails"("PageIndex" int, "PageSize" int)
RETURNS TABLE ("Id" int, "Task_Name" text, "Audio_Device_Name" text, "Audio_Device_GUID" text, "OutputFilepath" text,
               "Samplerate" int, "Channel" int, "Format" text, "Limit_in_seconds" int, "Start_Time" text,
               "Machine_Id" int, "Machine_Name" text, "PortNumber" int)
LANGUAGE sql AS $$
    SELECT r."Id", r."Task_Name", r."Audio_Device_Name", r."Audio_Device_GUID", r."OutputFilepath", r."Samplerate",
           r."Channel", r."Format", r."Limit_in_seconds", r."Start_Time", r."Machine_Id", m."Machine_Name", r."PortNumber"
    FROM dbo."tbl_RecordingDetails" r LEFT JOIN dbo."tbl_MachineDetails" m ON m."Id" = r."Machine_Id"
    ORDER BY r."Id" OFFSET ($1 - 1) * $2 LIMIT $2;
$$;

-- mode: Add, Update or Delete (a delete sends only the Id). The numbers come as the form's texts.
CREATE OR REPLACE FUNCTION dbo."SP_SaveRecordingDetails"(
    "mode" text, "Id" int, "Task_Name" text, "Audio_Device_Name" text, "Audio_Device_GUID" text,
    "OutputFilepath" text, "Samplerate" text, "Channel" text, "Format" text, "Limit_in_seconds" text,
    "Start_Time" text, "Machine_Id" text, "PortNumber" text)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 = 'Delete' THEN
        DELETE FROM dbo."tbl_RecordingDetails" WHERE "Id" = $2;
    ELSIF $1 = 'Add' THEN
        INSERT INTO dbo."tbl_RecordingDetails" ("Task_Name", "Audio_Device_Name", "Audio_Device_GUID", "OutputFilepath",
            "Samplerate", "Channel", "Format", "Limit_in_seconds", "Start_Time", "Machine_Id", "PortNumber")
        VALUES ($3, $4, $5, $6, nullif($7, '')::int, nullif($8, '')::int, $9, nullif($10, '')::int, $11,
            nullif($12, '')::int, nullif($13, '')::int);
    ELSE
        UPDATE dbo."tbl_RecordingDetails" SET "Task_Name" = $3, "Audio_Device_Name" = $4, "Audio_Device_GUID" = $5,
            "OutputFilepath" = $6, "Samplerate" = nullif($7, '')::int, "Channel" = nullif($8, '')::int, "Format" = $9,
            "Limit_in_seconds" = nullif($10, '')::int, "Start_Time" = $11, "Machine_Id" = nullif($12, '')::int,
            "PortNumber" = nullif($13, '')::int
        WHERE "Id" = $2;
    END IF;
END $$;

-- Recording service (007) and business library (009/014) ------------------------------------------

CREATE OR REPLACE FUNCTION dbo."Qry_GetRecordingDetails"()
RETURNS TABLE ("Id" int, "Service_Url" text, "Samplerate" int, "Format" text, "Channel" int, "OutputFilepath" text,
               "Audio_Device_GUID" text, "Limit_in_seconds" int, "PortNumber" int, "Task_Name" text)
LANGUAGE sql AS $$
    SELECT r."Id", m."Service_Url", r."Samplerate", r."Format", r."Channel", r."OutputFilepath",
           r."Audio_Device_GUID", r."Limit_in_seconds", r."PortNumber", r."Task_Name"
    FROM dbo."tbl_RecordingDetails" r JOIN dbo."tbl_MachineDetails" m ON m."Id" = r."Machine_Id"
    ORDER BY r."Id";
$$;

CREATE OR REPLACE FUNCTION dbo."GetTasksByAudioDeviceId"("deviceID" text, OUT "tasksExist" boolean)
LANGUAGE sql AS $$
    SELECT EXISTS (SELECT 1 FROM dbo."tbl_RecordingDetails" WHERE "Audio_Device_GUID" = $1);
$$;

-- Web portal (004 through 002/005/006) -----------------------------------------------------------

-- BO.ValidateUser reads column 0 as a message ("Invalid..."/"Enter Correct...") or, on success, UserRole.
CREATE OR REPLACE FUNCTION dbo."Qry_ValidateUser"("UserName" text, "Password" text)
RETURNS TABLE ("Result" text, "UserRole" text)
LANGUAGE plpgsql AS $$
DECLARE u dbo."tblEmployee";
BEGIN
    IF coalesce($1, '') = '' THEN RETURN QUERY SELECT 'Enter Correct User Name', NULL::text; RETURN; END IF;
    SELECT * INTO u FROM dbo."tblEmployee" e WHERE lower(e."UserName") = lower($1);
    IF NOT FOUND THEN RETURN QUERY SELECT 'Invalid User Name', NULL::text; RETURN; END IF;
    IF u."Password" IS DISTINCT FROM $2 THEN RETURN QUERY SELECT 'Invalid Password', NULL::text; RETURN; END IF;
    RETURN QUERY SELECT 'Success', u."UserRole";
END $$;

-- AudioList reads column 0 as the id and column 5 as the MP3 bytes.
CREATE OR REPLACE FUNCTION dbo."Qry_GetAudio_WebList"()
RETURNS TABLE ("AudioId" int, "Title" text, "Artist" text, "Album" text, "Reference" text, "AudioFile" bytea, "CreatedOn" timestamp)
LANGUAGE sql AS $$
    SELECT "AudioId", "Title", "Artist", "Album", "Reference", coalesce("AudioFile", ''::bytea), "CreatedOn"
    FROM dbo."tbl_Audio" ORDER BY "AudioId";
$$;

-- Two result sets (the recording, then its events), written by the caller as one XML document.
CREATE OR REPLACE FUNCTION dbo."QRY_LoadAudioXml_ByAudioId"("AudioId" text)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE a refcursor := 'audio'; e refcursor := 'events';
BEGIN
    OPEN a FOR SELECT "AudioId", "Title", "Artist", "Album", "Reference", "CreatedOn"
               FROM dbo."tbl_Audio" WHERE "AudioId"::text = $1;
    RETURN NEXT a;
    OPEN e FOR SELECT "EventId", "EventName", "Startoffset", "Endoffset"
               FROM dbo."tbl_AudioEvents" WHERE "AudioId"::text = $1 ORDER BY "EventId";
    RETURN NEXT e;
END $$;

CREATE OR REPLACE FUNCTION dbo."Qry_Get_UserList"()
RETURNS TABLE ("Id" int, "UserName" text, "UserRole" text)
LANGUAGE sql AS $$
    SELECT "Id", "UserName", "UserRole" FROM dbo."tblEmployee" ORDER BY "Id";
$$;

CREATE OR REPLACE FUNCTION dbo."Qry_Get_UserEdit"("id" int)
RETURNS TABLE ("Id" int, "UserName" text, "Password" text, "UserRole" text)
LANGUAGE sql AS $$
    SELECT "Id", "UserName", "Password", "UserRole" FROM dbo."tblEmployee" WHERE "Id" = $1;
$$;

-- mode: Add/Insert/Save, Update/Edit or Delete. Answers one message, "text &^ Success|Error".
CREATE OR REPLACE FUNCTION dbo."Qry_Save_UserRegistration"("tblUser" dbo."tblUser"[], "mode" text)
RETURNS TABLE ("Result" text)
LANGUAGE plpgsql AS $$
DECLARE u dbo."tblUser";
BEGIN
    FOREACH u IN ARRAY coalesce($1, '{}') LOOP
        IF $2 = 'Delete' THEN
            DELETE FROM dbo."tblEmployee" e WHERE e."Id" = u."Id";
        ELSIF EXISTS (SELECT 1 FROM dbo."tblEmployee" e WHERE lower(e."UserName") = lower(u."UserName")
                      AND ($2 IN ('Add', 'Insert', 'Save') OR e."Id" <> u."Id")) THEN
            RETURN QUERY SELECT 'User Name already exists &^ Error'; RETURN;
        ELSIF $2 IN ('Add', 'Insert', 'Save') THEN
            INSERT INTO dbo."tblEmployee" ("UserName", "Password", "UserRole") VALUES (u."UserName", u."Password", u."UserRole");
        ELSE
            UPDATE dbo."tblEmployee" e SET "UserName" = u."UserName", "Password" = coalesce(u."Password", e."Password"),
                "UserRole" = u."UserRole" WHERE e."Id" = u."Id";
        END IF;
    END LOOP;
    RETURN QUERY SELECT CASE WHEN $2 = 'Delete' THEN 'Deleted Successfully! &^ Success' ELSE 'Saved Successfully! &^ Success' END;
END $$;

CREATE OR REPLACE FUNCTION dbo."Qry_FTP_ServerList"()
RETURNS SETOF dbo."tblServerSetting"
LANGUAGE sql AS $$ SELECT * FROM dbo."tblServerSetting" ORDER BY "Id"; $$;

CREATE OR REPLACE FUNCTION dbo."Qry_Get_FTPServer_Edit"("id" int)
RETURNS SETOF dbo."tblServerSetting"
LANGUAGE sql AS $$ SELECT * FROM dbo."tblServerSetting" WHERE "Id" = $1; $$;

-- The server settings chosen by friendly name when exporting (AllowRename, Address, credentials).
CREATE OR REPLACE FUNCTION dbo."Qry_Get_AllowReName"("FriendlyName" text)
RETURNS SETOF dbo."tblServerSetting"
LANGUAGE sql AS $$ SELECT * FROM dbo."tblServerSetting" s WHERE s."FriendlyName" = $1; $$;

CREATE OR REPLACE FUNCTION dbo."Qry_Get_FTPFriendlyName"()
RETURNS TABLE ("Id" int, "FriendlyName" text)
LANGUAGE sql AS $$ SELECT "Id", "FriendlyName" FROM dbo."tblServerSetting" ORDER BY "FriendlyName"; $$;

-- mode as for Qry_Save_UserRegistration.
CREATE OR REPLACE FUNCTION dbo."Qry_Save_FTPSettings"("tblFTPServerSettings" dbo."tblFTPServerSettings"[], "mode" text)
RETURNS TABLE ("Result" text)
LANGUAGE plpgsql AS $$
DECLARE s dbo."tblFTPServerSettings";
BEGIN
    FOREACH s IN ARRAY coalesce($1, '{}') LOOP
        IF $2 = 'Delete' THEN
            DELETE FROM dbo."tblServerSetting" t WHERE t."Id" = s."Id";
        ELSIF EXISTS (SELECT 1 FROM dbo."tblServerSetting" t WHERE lower(t."FriendlyName") = lower(s."FriendlyName")
                      AND ($2 IN ('Add', 'Insert', 'Save') OR t."Id" <> s."Id")) THEN
            RETURN QUERY SELECT 'Friendly Name already exists &^ Error'; RETURN;
        ELSIF $2 IN ('Add', 'Insert', 'Save') THEN
            INSERT INTO dbo."tblServerSetting" ("FriendlyName", "Address", "Port", "ActiveMode", "Username", "Password",
                "StartingDirectory", "AllowRename", "LoginUser")
            VALUES (s."FriendlyName", s."Address", s."Port", coalesce(s."ActiveMode", false), s."Username", s."Password",
                s."StartingDirectory", coalesce(s."AllowRename", false), s."LoginUser");
        ELSE
            UPDATE dbo."tblServerSetting" t SET "FriendlyName" = s."FriendlyName", "Address" = s."Address", "Port" = s."Port",
                "ActiveMode" = coalesce(s."ActiveMode", false), "Username" = s."Username", "Password" = s."Password",
                "StartingDirectory" = s."StartingDirectory", "AllowRename" = coalesce(s."AllowRename", false),
                "LoginUser" = s."LoginUser"
            WHERE t."Id" = s."Id";
        END IF;
    END LOOP;
    RETURN QUERY SELECT CASE WHEN $2 = 'Delete' THEN 'Deleted Successfully! &^ Success' ELSE 'Saved Successfully! &^ Success' END;
END $$;
