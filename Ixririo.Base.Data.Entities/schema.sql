-- The tables that the entities of Ixririo.Base.Data.Entities map, in a form that both SQL Server
-- and SQLite accept. UserAccount.Password holds the MD5 of the password's UTF-8 bytes as
-- lower-case hex text, as `printf %s "$password" | md5sum` prints it.
CREATE TABLE UserAccount (
    ID INT NOT NULL PRIMARY KEY,
    LoginName NVARCHAR(100) NOT NULL,
    Password NVARCHAR(32) NOT NULL
);

CREATE TABLE WebUserController (
    ID INT NOT NULL PRIMARY KEY,
    UserRole INT NOT NULL,
    Controller INT NOT NULL,
    IsLogicReplaced BIT NOT NULL,
    ReplacementLogic INT NOT NULL,
    IsActive BIT NOT NULL
);
