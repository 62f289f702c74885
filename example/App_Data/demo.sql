-- demo database of the example site
create table product (id integer primary key, name text, price real);
insert into product (id, name, price)
  with recursive n(i) as (select 1 union all select i + 1 from n where i < 25)
  select i, 'Product ' || i, i * 1.5 from n;

create table dept (id integer primary key, pid text, name text, sort integer, isleaf integer);
insert into dept values (1, 'root', 'Sales', 1, 0), (2, 'root', 'Research', 2, 0), (3, 'root', 'Office', 3, 1),
  (4, '1', 'North', 1, 1), (5, '1', 'South', 2, 1), (6, '2', 'Lab', 1, 1);

create table person (id integer primary key, name text not null, gender text, birthday datetime);
insert into person values (1, 'Li Lei', 'M', '1990-05-01');

create table attachment (id integer primary key, doc text, data blob);
insert into attachment values (1, null, null);
