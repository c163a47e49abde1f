-- Run on every start of RT (DatabaseManager.Initialize): creates what is missing, keeps the rest.
-- The daily "yyyyMMdd.DataPump" tables are made by the data collection.

-- One row per recipe run (ProcessRecorder); SusceptorId holds the lot id.
CREATE TABLE IF NOT EXISTS "RecipeRunHistory"
(
    "RecipeRunGuid" text,
    "UserDefinedId" text,
    "ProcessIn" text,
    "ProcessBeginTime" timestamp,
    "ProcessEndTime" timestamp,
    "Description" text,
    "RecipeName" text,
    "SusceptorStatus" text,
    "SusceptorId" text
);
CREATE INDEX IF NOT EXISTS "RecipeRunHistory_RecipeRunGuid" ON "RecipeRunHistory" ("RecipeRunGuid");
CREATE INDEX IF NOT EXISTS "RecipeRunHistory_ProcessBeginTime" ON "RecipeRunHistory" ("ProcessBeginTime");

-- Step records of a run; SusceptorId holds the run's RecipeRunGuid.
CREATE TABLE IF NOT EXISTS "SusceptorData"
(
    "Time" timestamp,
    "SusceptorId" text,
    "ItemType" text,
    "ItemData" text,
    "ItemRemark" text
);
CREATE INDEX IF NOT EXISTS "SusceptorData_SusceptorId" ON "SusceptorData" ("SusceptorId");

-- The event log (EventManager); read back by EV.QueryDBEvent. Type and Level are enum names.
CREATE TABLE IF NOT EXISTS "EventData"
(
    "OccuringTime" timestamp NOT NULL,
    "Id" integer,
    "EventEnum" text,
    "Type" text,
    "Level" text,
    "Source" text,
    "Description" text,
    "Explaination" text,
    "GlobalDescription_zh" text
);
CREATE INDEX IF NOT EXISTS "EventData_OccuringTime" ON "EventData" ("OccuringTime");
