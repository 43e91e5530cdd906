#!/bin/sh
# Creates RemoteGate's login and database on this machine's Firebird server, from schema.sql.
# Run it as root: it reads the SYSDBA password. The login is the one App.config holds
# (Cypher = REMOTEGATE, CypherData = Base64 of the UTF-8 password); an existing database is left as it is.
set -e
cd "$(dirname "$0")"
. /etc/firebird/3.0/SYSDBA.password
DATA=/var/lib/firebird/3.0/data
# the login may create its own databases (the tests make theirs); the grant needs a connection: a scratch database serves
isql-fb -b -q -user "$ISC_USER" -password "$ISC_PASSWORD" <<SQL
CREATE DATABASE 'localhost:$DATA/remotegate_setup.fdb';
CREATE OR ALTER USER REMOTEGATE PASSWORD 'Gate.2026';
GRANT CREATE DATABASE TO USER REMOTEGATE;
COMMIT;
DROP DATABASE;
SQL
[ -f $DATA/remotegate.fdb ] || isql-fb -b -q -user REMOTEGATE -password 'Gate.2026' <<SQL
CREATE DATABASE 'localhost:$DATA/remotegate.fdb';
INPUT 'schema.sql';
SQL
