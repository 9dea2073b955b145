-- Stand-in for the ERP's own tables, only the columns the connector's queries read, on PostgreSQL.
-- The given queries write "FROM DocumentosVenda tdoc (NOLOCK)": PostgreSQL reads "(NOLOCK)" as a
-- new name for the table's first column, so each table starts with an id column no query reads.
CREATE TABLE DocumentosVenda (Id serial PRIMARY KEY, Documento varchar(5) NOT NULL, TipoDocumento smallint NOT NULL);
CREATE TABLE DocumentosCompra (Id serial PRIMARY KEY, Documento varchar(5) NOT NULL, TipoDocumento smallint NOT NULL);
CREATE TABLE DocumentosStk (Id serial PRIMARY KEY, Documento varchar(5) NOT NULL, TipoDocumento smallint NOT NULL);
CREATE TABLE DocumentosInternos (Id serial PRIMARY KEY, Documento varchar(5) NOT NULL, TipoDocumento smallint NOT NULL,
    Clientes smallint NOT NULL DEFAULT 0, Fornecedores smallint NOT NULL DEFAULT 0);

-- A few document types, as a fresh company has them.
INSERT INTO DocumentosVenda (Documento, TipoDocumento) VALUES ('ECL', 2), ('FA', 4);
INSERT INTO DocumentosCompra (Documento, TipoDocumento) VALUES ('VFA', 4);
INSERT INTO DocumentosStk (Documento, TipoDocumento) VALUES ('SS', 0);
INSERT INTO DocumentosInternos (Documento, TipoDocumento, Clientes, Fornecedores) VALUES ('DI', 0, 0, 0);
