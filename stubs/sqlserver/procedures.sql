-- Stand-in for the SQL Server side of this library: the stored procedures that the DTOs name
-- ([SpName]) and genstpGetDate, as PostgreSQL functions, with the CRM tables they read (left
-- empty). Npgsql calls them as SELECT * FROM name("SearchStr" => ..., "AccYear" => ...), so the
-- parameters keep Dapper's names. Loaded by start.sh into a database of its own; safe to rerun.

CREATE TABLE IF NOT EXISTS crmtblcontact (
    pkfcontact serial PRIMARY KEY,
    fullname text,
    code text,
    city text,
    groups text,
    address text,
    tels text
);

CREATE TABLE IF NOT EXISTS crmtblticket (
    pkfcrmticket serial PRIMARY KEY,
    fkfcontact int REFERENCES crmtblcontact,
    subject text,
    tel text,
    tickettypetitle text,
    statustitle text
);

-- Reads the T-SQL that FilterService builds as a WHERE clause: [Field] becomes "Field" and
-- N'...' becomes '...'; string literals are copied as they are.
CREATE OR REPLACE FUNCTION tsql_where(clause text) RETURNS text LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    result text := '';
    n int := length(clause);
    i int := 1;
    j int;
    c text;
    closer text;
BEGIN
    WHILE i <= n LOOP
        c := substr(clause, i, 1);
        IF c = 'N' AND substr(clause, i + 1, 1) = '''' AND substr(clause, i - 1, 1) !~ '[A-Za-z0-9_]' THEN
            i := i + 1;
        ELSIF c = '''' OR c = '[' THEN
            -- a literal ends at an unpaired quote, a bracketed name at an unpaired ]
            closer := translate(c, '[', ']');
            j := i + 1;
            WHILE j <= n LOOP
                IF substr(clause, j, 1) = closer THEN
                    EXIT WHEN substr(clause, j + 1, 1) <> closer;
                    j := j + 1;
                END IF;
                j := j + 1;
            END LOOP;
            IF c = '[' THEN
                result := result || quote_ident(replace(substr(clause, i + 1, j - i - 1), ']]', ']'));
            ELSE
                result := result || substr(clause, i, j - i + 1);
            END IF;
            i := j + 1;
        ELSE
            result := result || c;
            i := i + 1;
        END IF;
    END LOOP;
    RETURN result;
END $$;

CREATE OR REPLACE FUNCTION crmstpallcontactfordynamicgridv2("SearchStr" text, "AccYear" int)
RETURNS TABLE ("FullName" text, "Code" text, "City" text, "Groups" text, "Address" text, "Tels" text,
               "PKFContact" int)
LANGUAGE plpgsql AS $$
BEGIN
    RETURN QUERY EXECUTE
        'SELECT * FROM (SELECT fullname AS "FullName", code AS "Code", city AS "City", groups AS "Groups",
                address AS "Address", tels AS "Tels", pkfcontact AS "PKFContact" FROM crmtblcontact) AS c
         WHERE ' || tsql_where(coalesce("SearchStr", '1=1')) || ' ORDER BY "PKFContact"';
END $$;

CREATE OR REPLACE FUNCTION crmstpticketreport("SearchStr" text, "AccYear" int)
RETURNS TABLE ("PkfCrmTicket" int, "Subject" text, "Fullname" text, "Tel" text, "TicketTypeTitle" text,
               "StatusTitle" text)
LANGUAGE plpgsql AS $$
BEGIN
    RETURN QUERY EXECUTE
        'SELECT * FROM (SELECT t.pkfcrmticket AS "PkfCrmTicket", t.subject AS "Subject", c.fullname AS "Fullname",
                t.tel AS "Tel", t.tickettypetitle AS "TicketTypeTitle", t.statustitle AS "StatusTitle"
                FROM crmtblticket t LEFT JOIN crmtblcontact c ON c.pkfcontact = t.fkfcontact) AS t
         WHERE ' || tsql_where(coalesce("SearchStr", '1=1')) || ' ORDER BY "PkfCrmTicket"';
END $$;

-- The server's date for printed reports.
CREATE OR REPLACE FUNCTION genstpgetdate() RETURNS timestamp LANGUAGE sql AS 'SELECT localtimestamp';
