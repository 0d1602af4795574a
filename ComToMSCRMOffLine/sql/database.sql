-- Database of the offline store: one table per entity (columns = attribute names) and the
-- system views.
CREATE TABLE systemuser (systemuserid TEXT PRIMARY KEY, fullname TEXT, domainname TEXT, internalemailaddress TEXT, businessunitid TEXT, isdisabled TEXT);
CREATE TABLE account (accountid TEXT PRIMARY KEY, name TEXT, accountnumber TEXT, telephone1 TEXT, address1_city TEXT, primarycontactid TEXT, ownerid TEXT, industrycode TEXT, statecode TEXT, statuscode TEXT);
CREATE TABLE contact (contactid TEXT PRIMARY KEY, fullname TEXT, firstname TEXT, lastname TEXT, emailaddress1 TEXT, parentcustomerid TEXT, accountid TEXT, ownerid TEXT, statecode TEXT, statuscode TEXT);
CREATE TABLE savedquery (savedqueryid TEXT PRIMARY KEY, name TEXT, layoutxml TEXT, fetchxml TEXT, returnedtypecode TEXT, querytype TEXT, isdefault TEXT);
