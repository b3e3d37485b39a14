-- The eRODS local database (schema ELD), in the SQLite dialect that the SQL Server stand-in
-- (stubs/SqlServer) runs: `dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll create ELD.sql ELD.mdf`
-- makes the ELD.mdf that the launcher deploys. The database file is attached as schema ELD.
-- A stored procedure is a row of ELD.SQL_PROCEDURES: its SQL runs with the call's parameters bound
-- by name (@NAME); a table-valued parameter becomes the temporary table of its name, whose columns
-- table_columns names in order.

CREATE TABLE ELD.SQL_PROCEDURES (
    name VARCHAR(128) PRIMARY KEY,
    body TEXT NOT NULL,
    table_columns VARCHAR(256)
);

-- Lookup sets and their values (the LookupSet enum gives the ids).
CREATE TABLE ELD.LOOKUP_SETS (
    lookup_set_id INT PRIMARY KEY,
    description VARCHAR(100) NOT NULL,
    active_flag VARCHAR(1) NOT NULL DEFAULT 'Y'
);

CREATE TABLE ELD.LOOKUP_SET_VALUES (
    value_id INTEGER PRIMARY KEY,
    lookup_set_id INT NOT NULL,
    lookup_key VARCHAR(50) NOT NULL,
    lookup_value VARCHAR(200) NOT NULL,
    lookup_value_short VARCHAR(100),
    attribute1 VARCHAR(100),
    active_flag VARCHAR(1) NOT NULL DEFAULT 'Y'
);

INSERT INTO ELD.LOOKUP_SETS (lookup_set_id, description) VALUES
(1, 'State'), (2, 'EventType'), (3, 'EventCode'), (4, 'EventRecordOrigin'), (5, 'EventRecordStatus'),
(9, 'AccountType'), (12, 'MultidayBasis'), (13, 'Country'), (14, 'ExemptDriverConfiguration'),
(15, 'SectionHeader'), (16, 'MalfunctionOrDiagnosticCode');

INSERT INTO ELD.LOOKUP_SET_VALUES (lookup_set_id, lookup_key, lookup_value, lookup_value_short, attribute1) VALUES
(13, 'US', 'United States', NULL, NULL),
(13, 'CA', 'Canada', NULL, NULL),
(13, 'MX', 'Mexico', NULL, NULL);

INSERT INTO ELD.LOOKUP_SET_VALUES (lookup_set_id, lookup_key, lookup_value, lookup_value_short, attribute1) VALUES
(1, 'AL', 'Alabama', NULL, 'US'),
(1, 'AK', 'Alaska', NULL, 'US'),
(1, 'AZ', 'Arizona', NULL, 'US'),
(1, 'AR', 'Arkansas', NULL, 'US'),
(1, 'CA', 'California', NULL, 'US'),
(1, 'CO', 'Colorado', NULL, 'US'),
(1, 'CT', 'Connecticut', NULL, 'US'),
(1, 'DE', 'Delaware', NULL, 'US'),
(1, 'DC', 'District of Columbia', NULL, 'US'),
(1, 'FL', 'Florida', NULL, 'US'),
(1, 'GA', 'Georgia', NULL, 'US'),
(1, 'HI', 'Hawaii', NULL, 'US'),
(1, 'ID', 'Idaho', NULL, 'US'),
(1, 'IL', 'Illinois', NULL, 'US'),
(1, 'IN', 'Indiana', NULL, 'US'),
(1, 'IA', 'Iowa', NULL, 'US'),
(1, 'KS', 'Kansas', NULL, 'US'),
(1, 'KY', 'Kentucky', NULL, 'US'),
(1, 'LA', 'Louisiana', NULL, 'US'),
(1, 'ME', 'Maine', NULL, 'US'),
(1, 'MD', 'Maryland', NULL, 'US'),
(1, 'MA', 'Massachusetts', NULL, 'US'),
(1, 'MI', 'Michigan', NULL, 'US'),
(1, 'MN', 'Minnesota', NULL, 'US'),
(1, 'MS', 'Mississippi', NULL, 'US'),
(1, 'MO', 'Missouri', NULL, 'US'),
(1, 'MT', 'Montana', NULL, 'US'),
(1, 'NE', 'Nebraska', NULL, 'US'),
(1, 'NV', 'Nevada', NULL, 'US'),
(1, 'NH', 'New Hampshire', NULL, 'US'),
(1, 'NJ', 'New Jersey', NULL, 'US'),
(1, 'NM', 'New Mexico', NULL, 'US'),
(1, 'NY', 'New York', NULL, 'US'),
(1, 'NC', 'North Carolina', NULL, 'US'),
(1, 'ND', 'North Dakota', NULL, 'US'),
(1, 'OH', 'Ohio', NULL, 'US'),
(1, 'OK', 'Oklahoma', NULL, 'US'),
(1, 'OR', 'Oregon', NULL, 'US'),
(1, 'PA', 'Pennsylvania', NULL, 'US'),
(1, 'RI', 'Rhode Island', NULL, 'US'),
(1, 'SC', 'South Carolina', NULL, 'US'),
(1, 'SD', 'South Dakota', NULL, 'US'),
(1, 'TN', 'Tennessee', NULL, 'US'),
(1, 'TX', 'Texas', NULL, 'US'),
(1, 'UT', 'Utah', NULL, 'US'),
(1, 'VT', 'Vermont', NULL, 'US'),
(1, 'VA', 'Virginia', NULL, 'US'),
(1, 'WA', 'Washington', NULL, 'US'),
(1, 'WV', 'West Virginia', NULL, 'US'),
(1, 'WI', 'Wisconsin', NULL, 'US'),
(1, 'WY', 'Wyoming', NULL, 'US'),
(1, 'AB', 'Alberta', NULL, 'CA'),
(1, 'BC', 'British Columbia', NULL, 'CA'),
(1, 'MB', 'Manitoba', NULL, 'CA'),
(1, 'NB', 'New Brunswick', NULL, 'CA'),
(1, 'NL', 'Newfoundland and Labrador', NULL, 'CA'),
(1, 'NS', 'Nova Scotia', NULL, 'CA'),
(1, 'NT', 'Northwest Territories', NULL, 'CA'),
(1, 'NU', 'Nunavut', NULL, 'CA'),
(1, 'ON', 'Ontario', NULL, 'CA'),
(1, 'PE', 'Prince Edward Island', NULL, 'CA'),
(1, 'QC', 'Quebec', NULL, 'CA'),
(1, 'SK', 'Saskatchewan', NULL, 'CA'),
(1, 'YT', 'Yukon', NULL, 'CA');

INSERT INTO ELD.SQL_PROCEDURES (name, body) VALUES
('VALIDATION_DATA_ACCESS_GET_LOOKUP_SET_VALUES',
 'SELECT value_id, lookup_set_id, lookup_key, lookup_value, lookup_value_short, attribute1, active_flag
  FROM ELD.LOOKUP_SET_VALUES
  WHERE lookup_set_id = @P_LOOKUP_SET_ID AND (active_flag = ''Y'' OR @P_INCLUDE_INACTIVE = ''Y'')
  ORDER BY value_id');
