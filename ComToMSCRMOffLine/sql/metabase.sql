-- Metabase of the offline store: the entities and attributes, columns named as the members of
-- SharedObjects.entity and SharedObjects.entityattributes.
CREATE TABLE entity (
  Name TEXT PRIMARY KEY,
  Displayname TEXT,
  DisplayCollectionName TEXT,
  IsCustomEntity TEXT,
  IsCustomizable TEXT,
  ReportViewName TEXT,
  PrimaryField TEXT,
  PrimaryKey TEXT,
  ObjectTypeCode TEXT
);
CREATE TABLE attribute (
  EntityName TEXT,
  Name TEXT,
  Type TEXT,
  DisplayName TEXT,
  Description TEXT,
  IsCustomField TEXT,
  RequiredLevel TEXT,
  ValidForCreate TEXT,
  ValidForRead TEXT,
  ValidForUpdate TEXT,
  DefaultValue TEXT,
  ReferencedAttribute TEXT,
  ReferencingAttribute TEXT,
  PRIMARY KEY (EntityName, Name)
);
