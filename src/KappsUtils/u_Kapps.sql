-- The warehouse program's own tables in the ERP database.
CREATE TABLE u_Kapps_Processes (ProcessId int PRIMARY KEY, TypeID varchar(50) NOT NULL);
CREATE TABLE u_Kapps_Serials (StampLin varchar(50) NOT NULL, Serial varchar(50) NOT NULL);
