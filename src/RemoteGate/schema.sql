/* RemoteGate: the Firebird tables that the program reads and writes */

CREATE TABLE loop (
  id INTEGER NOT NULL PRIMARY KEY,
  name VARCHAR(50),
  lastupdate TIMESTAMP
);

CREATE TABLE device (
  id INTEGER NOT NULL PRIMARY KEY,
  name VARCHAR(50),
  loop_id INTEGER,
  dir_ection SMALLINT,
  addr_ess INTEGER,
  online_flag SMALLINT,
  gate_up SMALLINT,
  perm_open SMALLINT,
  open_flag SMALLINT
);

CREATE TABLE card_type (
  id INTEGER NOT NULL PRIMARY KEY,
  name VARCHAR(50)
);

CREATE TABLE cards (
  type_id INTEGER,
  in_lot SMALLINT
);

CREATE TABLE settings (
  auto_now SMALLINT,
  auto_now_grp SMALLINT
);

INSERT INTO settings (auto_now, auto_now_grp) VALUES (0, 0);
COMMIT;
