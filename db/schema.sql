-- The tables, functions and procedure that the site's SQL reads, for PostgreSQL (a UTF8 database).
-- The SQL Server stand-in in stubs/SqlServer runs the site's SQL here.
create schema if not exists dbo;

create table channel (id int primary key, fatherId int not null default 0, Name text, path text, flag int not null default 0);
-- ChanNelId is a '|'-list of channel ids with a leading '|', such as '|3|4'.
create table userinfo (ChanNelId text, deptid int, roleid text, flag int not null default 0, RegionId text);
-- Top-level departments have fatherId 0.
create table department (id int primary key, fatherId int not null default 0, Name text, depth int);
create table document (id int primary key, template int, title text, times timestamp, pubtime timestamp, publisher text,
    keywords text, deptId int, chanid int, chanName text, Field6 text, RegionId text, statusid int);
create table Template01 (id int primary key, Field4 text, field5 text);
create table documentcodeex (id int primary key, code text);

-- The number of parts that text splits into on separator.
create function dbo.f_split(text text, separator text) returns int language sql immutable as
$$ select array_length(string_to_array(text, separator), 1) $$;

-- That department and every department below it.
create function dbo.getAllDepartment(departmentId int) returns table (id int) language sql stable as
$$ with recursive below(id) as (select departmentId union select d.id from department d join below b on d.fatherId = b.id)
   select id from below $$;

-- That channel and every channel below it.
create function dbo.getChannelFlags(channelId int) returns table (id int) language sql stable as
$$ with recursive below(id) as (select channelId union select c.id from channel c join below b on c.fatherId = b.id)
   select id from below $$;

-- Page nPageIndex (from 1) of strSql's rows: the first cursor holds strSql's columns with no rows,
-- the second the page's rows; nRecordCount receives the total row count.
create function sp_DivPageBySql(strSql text, nPageIndex int, nPageSize int, inout nRecordCount int,
    out columns refcursor, out page refcursor) language plpgsql as
$$ begin
    execute 'select count(*) from (' || strSql || ') t' into nRecordCount;
    open columns for execute 'select * from (' || strSql || ') t limit 0';
    open page for execute 'select * from (' || strSql || ') t offset $1 limit $2' using (nPageIndex - 1) * nPageSize, nPageSize;
end $$;
