create table logins (uname varchar(50) not null, upass varchar(50) not null)
go
insert into logins (uname, upass) values ('admin', 'admin')
go
create table packages (id int identity primary key, name varchar(150), pic varchar(50), abt ntext, sch ntext, inc ntext, dur ntext, ex ntext)
go
create procedure logincheck @u varchar(50), @p varchar(50) as
if exists (select * from logins where uname = @u and upass = @p) return 1
return 0
go
create procedure inspacka @name varchar(150) = null, @pic varchar(50) = null, @abt ntext = null, @sch ntext = null, @inc ntext = null, @dur ntext = null, @ex ntext = null as
insert into packages (name, pic, abt, sch, inc, dur, ex) values (@name, @pic, @abt, @sch, @inc, @dur, @ex)
return scope_identity()
go
create procedure updpac @id int, @name varchar(150) = null, @pic varchar(50) = null, @abt ntext = null, @sch ntext = null, @inc ntext = null, @dur ntext = null, @ex ntext = null as
update packages set name = @name, pic = @pic, abt = @abt, sch = @sch, inc = @inc, dur = @dur, ex = @ex where id = @id
go
create procedure delpac @id int as
delete from packages where id = @id
go
create procedure dispac as
select id, name, pic, abt, sch, inc, dur, ex from packages order by id
go
create procedure findpack @id int as
select id, name, pic, abt, sch, inc, dur, ex from packages where id = @id
go
